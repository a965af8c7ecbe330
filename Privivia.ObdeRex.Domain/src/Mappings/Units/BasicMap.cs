/*
 * Maps Basic as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 253.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class BasicMap : SubclassMap<Basic>
    {
        public BasicMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_BASIC_S);
        }
    }
}
