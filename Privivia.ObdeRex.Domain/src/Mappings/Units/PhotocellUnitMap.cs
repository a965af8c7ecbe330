/*
 * Maps PhotocellUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 13.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class PhotocellUnitMap : SubclassMap<PhotocellUnit>
    {
        public PhotocellUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue("13");
        }
    }
}
