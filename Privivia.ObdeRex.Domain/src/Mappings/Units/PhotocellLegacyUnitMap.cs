/*
 * Maps PhotocellLegacyUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 8.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class PhotocellLegacyUnitMap : SubclassMap<PhotocellLegacyUnit>
    {
        public PhotocellLegacyUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue("8");
        }
    }
}
