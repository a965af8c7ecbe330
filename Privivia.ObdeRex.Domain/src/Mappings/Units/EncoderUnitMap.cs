/*
 * Maps EncoderUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 1.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class EncoderUnitMap : SubclassMap<EncoderUnit>
    {
        public EncoderUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_ENC_01_S);
        }
    }
}
