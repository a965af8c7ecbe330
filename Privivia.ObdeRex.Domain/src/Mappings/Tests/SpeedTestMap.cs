/*
 * Maps SpeedTest as an eagerly loaded test subtype whose rows hold 9 in the Type column.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class SpeedTestMap : SubclassMap<SpeedTest>
    {
        public SpeedTestMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.SpeedTest);
        }
    }
}
