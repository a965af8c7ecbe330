/*
 * Maps RunningEconomyTest as an eagerly loaded test subtype whose rows hold 11 in the Test table's
 * Type column.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class RunningEconomyTestMap : SubclassMap<RunningEconomyTest>
    {
        public RunningEconomyTestMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.RunningEconomyTest);
        }
    }
}
