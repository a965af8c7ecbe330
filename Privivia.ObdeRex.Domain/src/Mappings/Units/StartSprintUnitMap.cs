/*
 * Maps StartSprintUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds
 * 15.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class StartSprintUnitMap : SubclassMap<StartSprintUnit>
    {
        public StartSprintUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_SST_01_S);
        }
    }
}
