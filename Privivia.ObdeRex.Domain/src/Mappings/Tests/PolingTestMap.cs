/*
 * Maps PolingTest as an eagerly loaded test subtype whose rows hold 15 in the Test table's Type
 * column.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class PolingTestMap : SubclassMap<PolingTest>
    {
        public PolingTestMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.PolingTest);
        }
    }
}
