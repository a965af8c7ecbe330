/*
 * Maps ForcePlateUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 3.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class ForcePlateUnitMap : SubclassMap<ForcePlateUnit>
    {
        public ForcePlateUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_FPL_01_S);
        }
    }
}
