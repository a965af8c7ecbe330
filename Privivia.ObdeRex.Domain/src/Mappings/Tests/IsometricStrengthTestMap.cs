/*
 * Maps IsometricStrengthTest as an eagerly loaded test subtype whose rows hold 3 in the Test
 * table's Type column.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class IsometricStrengthTestMap : SubclassMap<IsometricStrengthTest>
    {
        public IsometricStrengthTestMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.IsometricStrengthTest);
        }
    }
}
