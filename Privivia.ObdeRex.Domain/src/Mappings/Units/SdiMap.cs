/*
 * Maps Sdi as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 254.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class SdiMap : SubclassMap<Sdi>
    {
        public SdiMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_BASIC_SDI_S);
        }
    }
}
