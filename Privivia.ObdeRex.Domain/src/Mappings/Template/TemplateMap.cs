/*
 * Maps the test template as the root whose saves and deletes cascade to its trigger, instruction,
 * unit types, combined unit types, noise levels, manual properties, properties of interest and
 * position values. Condition and test type are shared and are never cascaded, and the group links
 * belong to TemplateGroup. Collections load lazily through separate selects.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Instructions;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using FluentNHibernate;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Template;

public class TemplateMap : ClassMap<Entities.Template.Template>
{
  public TemplateMap()
  {
    Table("Template");
    Id(_ => _.TemplateId).GeneratedBy.Sequence("TEMPLATE_SEQ");
    Map(_ => _.Name);
    Map(_ => _.SubName);
    Map(_ => _.Description);
    Map(_ => _.System, "System");
    Map(_ => _.Obsolete);
    Map(_ => _.HasTests);
    Map(_ => _.Side).CustomType<int>();
    Map(_ => _.AppVersion);
    Map(_ => _.Created);
    Map(_ => _.LastUsed);
    // The column is not null and has a default of 0 in the generated schema.
    Map(_ => _.SideSelected).Not.Nullable().Default("0");
    Map(_ => _.LoadType).CustomType<int>();
    Map(_ => _.ExternalLoad);
    Map(_ => _.BodyWeightPercentage);
    Map(_ => _.BodyWeightIncluded);
    // The column holds at most 1500 characters.
    Map(_ => _.Properties).Length(1500);
    Map(_ => _.Rfd);
    Map(_ => _.ExtraSensorsMandatory);
    Map(_ => _.SoM).CustomType<int>();
    Map(_ => _.LengthMeasurement).CustomType<int>();
    Map(_ => _.StandardId);
    References(_ => _.Condition, "Condition").Cascade.None().ForeignKey("FKF06CFD4843D8AFA").Fetch.Select();
    References(_ => _.TestType, "TestType").Cascade.None().ForeignKey("FKF06CFD48DE65DEC8");
    References(_ => _.Trigger, "`Trigger`").Cascade.AllDeleteOrphan().ForeignKey("FKF06CFD48CCF1F8E0");
    HasOne(_ => _.Instruction).Cascade.AllDeleteOrphan().LazyLoad(); //instruction should be deleted if the template is deleted
    // Maps the private _unitTypes field; because the collection is inverse, each TemplateUnit's
    // own template reference writes the key.
    HasMany<TemplateUnit>(Reveal.Member<Entities.Template.Template>("_unitTypes")).Cascade.AllDeleteOrphan().Table("TemplateUnit")
      .KeyColumn("`Template`").Inverse().LazyLoad().Fetch.Select();
    HasMany<CombinedTemplateUnit>(_ => _.CombinedUnitTypes).Cascade.AllDeleteOrphan().KeyColumn("Template").LazyLoad().Fetch.Select();
    // Because of orphan delete, an item removed from these collections is deleted from its table.
    HasMany(_ => _.NoiseLevels).Cascade.AllDeleteOrphan().Table("`Noiselevel`").KeyColumn("`Template`")
      .ForeignKeyConstraintName("FKF381EF927B224369").LazyLoad().Fetch.Select();
    HasMany(_ => _.ManualProperties).Cascade.AllDeleteOrphan().KeyColumn("`Template`").Inverse().LazyLoad().Fetch
      .Select();
    HasMany(_ => _.PropertiesOfInterest).Cascade.AllDeleteOrphan().LazyLoad().Fetch.Select();
    HasMany(_ => _.DstPositions).Cascade.AllDeleteOrphan().LazyLoad().KeyColumn("Template");
    // Because this side is inverse, link rows are written only from TemplateGroup.Templates, so
    // changes made only here are not saved.
    HasManyToMany(_ => _.TemplateGroups).Table("Template_TemplateGroup").ParentKeyColumn("Template")
      .ChildKeyColumn("TemplateGroup").LazyLoad().Inverse();
  }
}
