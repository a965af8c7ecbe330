/*
 * Maps FingerStrengthUnit as an eagerly loaded Unit subtype, stored in rows whose MseId column holds 16 (the MseId IsometricStrengthTest reads as the finger strength unit).
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class FingerStrengthUnitMap : SubclassMap<FingerStrengthUnit>
    {
        public FingerStrengthUnitMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.MSE_CFM_01_S);
        }
    }
}
