/*
 * Maps DynaSpeedUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 11.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class DynaSpeedUnitMap : SubclassMap<DynaSpeedUnit>
    {
        public DynaSpeedUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_DFG_01_S);
        }
    }
}
