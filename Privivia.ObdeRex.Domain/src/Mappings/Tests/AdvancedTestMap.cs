/*
 * Maps AdvancedTest as an eagerly loaded test subtype whose rows hold 1 in the Test table's Type
 * column.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class AdvancedTestMap : SubclassMap<AdvancedTest>
    {
        public AdvancedTestMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.AdvancedTest);
        }
    }
}
