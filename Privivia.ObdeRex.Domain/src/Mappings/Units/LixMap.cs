/*
 * Maps Lix as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 315.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class LixMap : SubclassMap<Lix>
    {
        public LixMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_BASIC_LIX_S);
        }
    }
}
