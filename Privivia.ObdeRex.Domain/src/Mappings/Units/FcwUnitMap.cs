/*
 * Maps FcwUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 14.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class FcwUnitMap : SubclassMap<FcwUnit>
    {
        public FcwUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_FCW_01_S);
        }
    }
}
