/*
 * Country contract with an id and a name; it redeclares GetHashCode and Equals, which every object
 * already has.
 */
namespace Privivia.ObdeRex.Domain.Interfaces.Common
{
    public interface ICountry
    {
        int CountryId { get; set; }
        string Name { get; set; }

        int GetHashCode();
        bool Equals(object obj);
    }
}
