/*
 * Maps the eagerly loaded CombinedUnitType table, one row per kind of combined unit: its name, the
 * soft-sensor class name, the data view and the data description text.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using FluentNHibernate;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class CombinedUnitTypeMap : ClassMap<CombinedUnitType>
    {
        public CombinedUnitTypeMap()
        {
            Table("CombinedUnitType");

            Not.LazyLoad();

            Id(_ => _.CombinedUnitTypeId);

            Map(_ => _.Name);
            Map(_ => _.TypeName);
            Map(_ => _.DataViewTypeName, "`DataViewTypeName`");
            Map(Reveal.Member<CombinedUnitType>("DataDescriptionString")).Column("`DataDescription`");
        }
    }
}
