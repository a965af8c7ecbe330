/*
 * Maps a template measurement unit to the TemplateUnit table, with ids drawn from
 * TEMPLATEUNIT_SEQ. It stores the unit's flags, names, position and settings, and links the unit
 * to its template, muscle, unit type, preferred unit and an optional combined unit. The unit's
 * visible panels are saved with it.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Units;
using FluentNHibernate;
using FluentNHibernate.Mapping;
using NHibernate.Persister.Entity;
using NHibernate.SqlCommand;

namespace Privivia.ObdeRex.Domain.Mappings.Template
{
    public class TemplateUnitMap : ClassMap<TemplateUnit>
    {
        public TemplateUnitMap()
        {
            Table("TemplateUnit");
            Id(_ => _.TemplateUnitId).GeneratedBy.Sequence("TEMPLATEUNIT_SEQ");
            Map(_ => _.IsPrimary);
            Map(_ => _.CanBeIgnored);
            Map(_ => _.IsVisible);
            Map(_ => _.PrimaryIsHidden);
            // The Position property is stored in the PhysicalPosition column, which is read and
            // written as an integer.
            Map(_ => _.Position, "PhysicalPosition").CustomType<int>();
            Map(_ => _.Name);
            Map(_ => _.OptionalName);
            Map(_ => _.CustomName);
            Map(_ => _.PreferredChannel);
            // Reveal.Member lets NHibernate map Properties by name even though the lambda form
            // cannot reach it.
            Map(Reveal.Member<TemplateUnit>("Properties"));
            Map(_ => _.Side).CustomType<int>();
            Map(_ => _.System);
            Map(Reveal.Member<TemplateUnit>("_color")).Column("Color");
            Map(_ => _.PartialUnit);
            Map(_ => _.CombinedUnit);
            Map(_ => _.CalculationId).CustomType<int>();
            Map(_ => _.IsStepDetection);
            Map(_ => _.IsStartTrigger);
            // Default("0") only sets the column default in a generated schema; loaded rows still
            // take whatever value the column holds.
            Map(_ => _.TestCondition).CustomType<int>().Default("0");

            References<CombinedTemplateUnit>(_ => _.CombinedTempUnit, "CombinedTemplateUnit").ForeignKey("FK64C51E7E4EB422C9").Cascade.None();
            // The backticks make NHibernate quote the Template column name with the dialect's
            // quoting characters.
            References(_ => _.Template).ForeignKey("FK_TEMPLATEUNIT_TEMPLATE").Column("`Template`").Cascade.None();
            References(_ => _.Muscle, "Muscle").ForeignKey("FK64C51E7E79E3E804");
            References(_ => _.UnitType, "UnitType").ForeignKey("FK_TEMPLATEUNIT_UNITTYPE").Cascade.None();
            // With NotFound.Ignore, a PreferredUnit id that matches no row loads as null instead
            // of throwing.
            References(_ => _.PreferredUnit, "PreferredUnit").ForeignKey("FK_TEMPLATEUNIT_UNIT").Nullable().NotFound.Ignore().Cascade.None();
            
            // Cascade.All saves and deletes DataGraph rows along with the unit, and since the
            // collection is not inverse, NHibernate writes their TemplateUnit key from this side.
            HasMany(_ => _.VisiblePanels).Cascade.All().Table("DataGraph").KeyColumn("TemplateUnit").LazyLoad();
        }
    }
}
