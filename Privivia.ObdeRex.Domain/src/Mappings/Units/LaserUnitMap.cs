/*
 * Maps LaserUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 12.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class LaserUnitMap : SubclassMap<LaserUnit>
    {
        public LaserUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_LAZ_01_S);
        }
    }
}
