/*
 * Maps Dsu as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 257.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class DsuMap : SubclassMap<Dsu>
    {
        public DsuMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_BASIC_DSU_S);
        }
    }
}
