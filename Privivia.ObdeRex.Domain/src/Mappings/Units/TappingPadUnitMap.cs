/*
 * Maps TappingPadUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds
 * 10.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class TappingPadUnitMap : SubclassMap<TappingPadUnit>
    {
        public TappingPadUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_TAP_01_S);
        }
    }
}
