/*
 * Maps RfHost as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 258.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class RfHostMap : SubclassMap<RfHost>
    {
        public RfHostMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_BASIC_RF_S);
        }
    }
}
