/*
 * Maps IrMatUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 7.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class IrMatUnitMap : SubclassMap<IrMatUnit>
    {
        public IrMatUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_TJP_01_S);
        }
    }
}
