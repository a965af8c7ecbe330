/*
 * Error codes returned when a test cannot start because the person's biometrics are missing.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum ExceptionErrorCodes
    {
        WeightNotExist = 1,
        HeightNotExist,
        BiometricsNotExist
    }
}
