/*
 * Maps PhotocellLegacyUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 8.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class PhotocellLegacyUnitMap : SubclassMap<PhotocellLegacyUnit>
    {
        public PhotocellLegacyUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_TPC_01_S);
        }
    }
}
