/*
 * Maps EgmDualUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 6.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class EgmDualUnitMap : SubclassMap<EgmDualUnit>
    {
        public EgmDualUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_EGM_01_S);
        }
    }
}
