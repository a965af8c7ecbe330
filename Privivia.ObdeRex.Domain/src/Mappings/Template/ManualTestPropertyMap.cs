/*
 * Maps a template's manual test properties, each with a value, a unit and a condition flag.
 */
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.Template;

namespace Privivia.ObdeRex.Domain.Mappings.Template;

public class ManualTestPropertyMap : ClassMap<ManualTestProperty>
{
  public ManualTestPropertyMap()
  {
    Table("ManualTestProperty");
    Not.LazyLoad();
    Id(_ => _.ManualTestPropertyId).GeneratedBy.Sequence("MANUALTESTPROPERTY_SEQ");
    Map(_ => _.ManualProperty).CustomType<int>();
    Map(_ => _.PropValue);
    Map(_ => _.UnitOfMeasurement).CustomType<int>();
    Map(_ => _.IsCondition);
    // This reference writes the key column, since Template's ManualProperties collection is
    // inverse.
    References(_ => _.Template, "`Template`").Cascade.None();
  }
}
