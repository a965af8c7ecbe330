/*
 * Maps PvmTest as an eagerly loaded test subtype whose rows hold 8 in the Type column.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class PvmTestMap : SubclassMap<PvmTest>
    {
        public PvmTestMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.PvmTest);
        }
    }
}
