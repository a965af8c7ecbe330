/*
 * Maps the Unit table, where one row is one connected unit. The row links to its UnitType and
 * Person and owns its UnitProperty rows, and its MseId column selects which subtype class
 * NHibernate creates.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using FluentNHibernate;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class UnitMap : ClassMap<Unit>
    {
        public UnitMap()
        {
            Table("Unit");

            Id(_ => _.UnitId).GeneratedBy.Sequence("UNIT_SEQ");

            // Cascade.None means the UnitType must already be saved, and saving a Unit never
            // writes UnitType rows.
            References(_ => _.UnitType).Column("UnitType").ForeignKey("FK7EC2F9141EBA706A").Cascade.None();

            References(_ => _.Person).Column(@"Person").LazyLoad().Cascade.None();

            // Inverse means the foreign key is written from UnitProperty.Unit, so each property
            // must have Unit set; AllDeleteOrphan deletes a property's row once it leaves the
            // list.
            HasMany(_ => _.Properties).Table("UnitProperty").KeyColumn("Unit").LazyLoad().Inverse().Cascade.AllDeleteOrphan();

            Map(_ => _.Channel);
            Map(_ => _.Address);
            // Reveal maps these non-public members by name, so renaming either one breaks the
            // mapping when the session factory is built.
            Map(Reveal.Member<Unit>("_serialNumber")).Column("SerialNumber");
            Map(Reveal.Member<Unit>("_isAutoNamed")).Column("IsAutoNamed");
            Map(_ => _.Name);
            Map(_ => _.LinkedToSide).CustomType<int>();
            Map(_ => _.DefaultTransferRate).CustomType<int>();
            Map(_ => _.DefaultRecording).CustomType<int>();
            Map(_ => _.SetupProperties).Length(1500);

            // Each subclass map supplies its own MseId string, and the column defaults to 0.
            DiscriminateSubClassesOnColumn("MseId").Default("0");
        }
    }
}
