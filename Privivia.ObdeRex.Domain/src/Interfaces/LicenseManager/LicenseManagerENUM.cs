/*
 * Slots of the information a licence carries, as ILicenseChecker.GetInfo and RegisterInfo number
 * them: the company (organization) name is slot 3, where LicenseChecker.Company registers it.
 */
namespace Privivia.ObdeRex.Domain.Interfaces.LicenseManager
{
    public static class LicenseManagerENUM
    {
        public const int Organization = 3;
        public const int PhoneNumber = 4;
    }
}
