/*
 * Maps a template's combined measurement unit and its child template units and data graphs to
 * sequence-keyed CombinedTemplateUnit rows.
 */
using Privivia.ObdeRex.Domain.Entities.Template;
using FluentNHibernate;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Template
{
	public class CombinedTemplateUnitMap : ClassMap<CombinedTemplateUnit>
{
	public CombinedTemplateUnitMap()
	{
		Table("CombinedTemplateUnit");
		Id(_ => _.CombinedTemplateUnitId).GeneratedBy.Sequence("COMBINEDTEMPLATEUNIT_SEQ");
		Map(_ => _.IsPrimary);
		Map(_ => _.CanBeIgnored);
		Map(_ => _.IsVisible);
		Map(_ => _.PrimaryIsHidden);
		Map(_ => _.Name);
		Map(_ => _.OptionalName);
		Map(_ => _.Side).CustomType<int>();
		Map(_ => _.CombinedUnit);
		// The private _color field is mapped by name, so renaming it fails only when the mapping
		// is configured.
		Map(Reveal.Member<CombinedTemplateUnit>("_color")).Column("Color");
		References(_ => _.Template, "Template").Cascade.None().ForeignKey("FKB92B9A877B16E649");
		References(_ => _.CombinedUnitType, "CombinedUnitType").ForeignKey("FKB92B9A87C37A94FE");
		// Because the collection is inverse, each TemplateUnit's own reference writes the key, and
		// removing a unit from this collection deletes its row.
		HasMany(_ => _.TemplateUnits).Inverse().Cascade.AllDeleteOrphan().Table("TemplateUnit").KeyColumn("CombinedTemplateUnit").LazyLoad();
		// Removing a panel only clears its key column, since orphans here are not deleted.
		HasMany(_ => _.VisiblePanels).Cascade.All().Table("DataGraph").KeyColumn("CombinedTemplateUnit").LazyLoad();
	}
}

}
