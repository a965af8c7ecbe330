/*
 * Maps TriggerUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 9.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class TriggerUnitMap : SubclassMap<TriggerUnit>
    {
        public TriggerUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_TTG_01_S);
        }
    }
}
