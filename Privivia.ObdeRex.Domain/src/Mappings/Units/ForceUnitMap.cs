/*
 * Maps ForceUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 2.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class ForceUnitMap : SubclassMap<ForceUnit>
    {
        public ForceUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_FCS_01_S);
        }
    }
}
