/*
 * Maps PhotocellUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 13.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class PhotocellUnitMap : SubclassMap<PhotocellUnit>
    {
        public PhotocellUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_TPC_02_S);
        }
    }
}
