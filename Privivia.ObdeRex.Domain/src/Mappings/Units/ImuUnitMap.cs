/*
 * Maps ImuUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 4.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class ImuUnitMap : SubclassMap<ImuUnit>
    {
        public ImuUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_IMU_01_S);
        }
    }
}
