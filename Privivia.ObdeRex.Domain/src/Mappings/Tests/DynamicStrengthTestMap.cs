/*
 * Maps DynamicStrengthTest as an eagerly loaded test subtype whose rows hold 2 in the Test table's
 * Type column.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class DynamicStrengthTestMap : SubclassMap<DynamicStrengthTest>
    {
        public DynamicStrengthTestMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.DynamicStrengthTest);
        }
    }
}
