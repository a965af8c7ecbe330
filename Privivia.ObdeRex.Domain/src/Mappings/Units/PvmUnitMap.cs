/*
 * Maps PvmUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 248.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class PvmUnitMap : SubclassMap<PvmUnit>
    {
        public PvmUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_PVM_01_S);
        }
    }
}
