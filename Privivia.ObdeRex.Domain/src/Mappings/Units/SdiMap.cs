/*
 * Maps Sdi as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 254.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class SdiMap : SubclassMap<Sdi>
    {
        public SdiMap()
        {
            Not.LazyLoad();

            DiscriminatorValue("254");
        }
    }
}
