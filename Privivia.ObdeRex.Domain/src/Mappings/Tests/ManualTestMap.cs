/*
 * Maps ManualTest as an eagerly loaded test subtype whose rows hold 7 in the Type column.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class ManualTestMap : SubclassMap<ManualTest>
    {
        public ManualTestMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.ManualTest);
        }
    }
}
