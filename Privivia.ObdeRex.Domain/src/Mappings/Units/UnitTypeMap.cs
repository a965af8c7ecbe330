/*
 * Maps the eagerly loaded UnitType table, one row per kind of unit. A row holds the unit kind's
 * names, its data description and unit strings, its default transfer and recording settings, its
 * group, and its MseId and MainboardId.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using FluentNHibernate;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class UnitTypeMap : ClassMap<UnitType>
    {
        public UnitTypeMap()
        {
            Table("UnitType");

            Not.LazyLoad();
            
            // No generator is set, so ids do not come from a sequence the way they do for Unit.
            Id(_ => _.UnitTypeId);
            
            Map(_ => _.Name);
            Map(_ => _.DisplayName);
            Map(_ => _.TypeName);
            Map(_ => _.DataViewTypeName, "`DataViewTypeName`");
            // Both strings are reached by name through Reveal, so renaming either member breaks
            // the mapping when the session factory is built.
            Map(Reveal.Member<UnitType>("DataDescriptionString")).Column("`DataDescription`");
            Map(Reveal.Member<UnitType>("DataUnitString")).Column("DataUnit");
            // CustomType<int> stores these values as integers rather than as names.
            Map(_ => _.DefaultTransferRate).CustomType<int>();
            Map(_ => _.DefaultRecording).CustomType<int>();
            Map(_ => _.ListUnit);
            Map(_ => _.UnitTypeGroup).CustomType<int>();
            
            Map(_ => _.MseId);
            Map(_ => _.MainboardId);
        }
    }
}
