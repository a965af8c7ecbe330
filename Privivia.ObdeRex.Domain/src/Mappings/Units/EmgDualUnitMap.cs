/*
 * Maps EmgDualUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 5.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class EmgDualUnitMap : SubclassMap<EmgDualUnit>
    {
        public EmgDualUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue("5");
        }
    }
}
