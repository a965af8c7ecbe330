/*
 * Maps ForcePlateUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 3.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class ForcePlateUnitMap : SubclassMap<ForcePlateUnit>
    {
        public ForcePlateUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue("3");
        }
    }
}
