/*
 * A country record whose equality is decided by CountryId alone.
 */
using Privivia.ObdeRex.Domain.Interfaces.Common;

namespace Privivia.ObdeRex.Domain.Entities.Common;

public class Country : ICountry
{
    #region Public Properties

    public int CountryId { get; set; }

    public string Name { get; set; }

    #endregion Public Properties

    #region Public Methods

    public override int GetHashCode()
    {
        return CountryId.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        // Two instances with the same CountryId are equal even when their Names differ. An object
        // of any other type is unequal.
        if (ReferenceEquals(this, obj)) return true;

        if (obj is not Country other) return false;

        return other.CountryId == CountryId;
    }

    #endregion Public Methods
}
