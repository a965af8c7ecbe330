/*
 * Whether a property belongs to nothing, a test or a test result.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum PropertyAffiliation
    {
        None,
        Test,
        TestResult
    }
}
