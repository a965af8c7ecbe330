/*
 * Maps DsuLite as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 259 (no older value exists; the next free one after RfHost's 258).
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class DsuLiteMap : SubclassMap<DsuLite>
    {
        public DsuLiteMap()
        {
            Not.LazyLoad();

            DiscriminatorValue("259");
        }
    }
}
