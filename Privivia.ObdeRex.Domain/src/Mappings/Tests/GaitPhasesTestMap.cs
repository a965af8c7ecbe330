/*
 * Maps GaitPhasesTest as an eagerly loaded test subtype whose rows hold 12 in the Test table's
 * Type column.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class GaitPhasesTestMap : SubclassMap<GaitPhasesTest>
    {
        public GaitPhasesTestMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.GaitPhasesTest);
        }
    }
}
