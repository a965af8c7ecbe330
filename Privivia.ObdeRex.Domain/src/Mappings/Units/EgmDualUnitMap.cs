/*
 * Maps EgmDualUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 6.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class EgmDualUnitMap : SubclassMap<EgmDualUnit>
    {
        public EgmDualUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue("6");
        }
    }
}
