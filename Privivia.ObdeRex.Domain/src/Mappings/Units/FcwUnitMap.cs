/*
 * Maps FcwUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 14.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class FcwUnitMap : SubclassMap<FcwUnit>
    {
        public FcwUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue("14");
        }
    }
}
