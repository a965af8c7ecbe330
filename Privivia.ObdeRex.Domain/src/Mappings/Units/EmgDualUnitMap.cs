/*
 * Maps EmgDualUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 5.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class EmgDualUnitMap : SubclassMap<EmgDualUnit>
    {
        public EmgDualUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_EMG_01_S);
        }
    }
}
