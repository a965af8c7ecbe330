/*
 * Maps TappingTest as an eagerly loaded test subtype whose rows hold 5 in the Test table's Type
 * column.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class TappingTestMap : SubclassMap<TappingTest>
    {
        public TappingTestMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.TappingTest);
        }
    }
}
