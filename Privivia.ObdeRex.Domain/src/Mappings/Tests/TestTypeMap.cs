/*
 * Maps a test type to the TestType table with a link to its group and three many-to-many sets held
 * in join tables: unit types, combined unit types and test conditions.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class TestTypeMap : ClassMap<TestType>
    {
        public TestTypeMap()
        {
            Table("TestType");
            Id( _ => _.Id ).Column("TestTypeId");
            Map( _ => _.Name);
            Map( _ => _.TypeName );
            Map( _ => _.ViewModelName );
            Map( _ => _.System );
            // The foreign-key column is TestTypeGroup; the constraint name only matters when
            // schema is generated.
            References(_ => _.TestTypeGroup, "TestTypeGroup").ForeignKey("FK18FC6E6EFAFA53BA");
            // With no cascade, saving a test type writes only join-table rows. Lazy loading reads
            // each set on first access.
            HasManyToMany(_ => _.UnitTypes)
                .Table("TestType_UnitType")
                .ParentKeyColumn("TestType")
                .ChildKeyColumn("UnitType")
                .Cascade
                .None()
                .LazyLoad();
            HasManyToMany(_ => _.CombinedUnitTypes)
                .Table("TestType_CombinedUnitType")
                .ParentKeyColumn("TestType")
                .ChildKeyColumn("CombinedUnitType")
                .Cascade
                .None()
                .LazyLoad();
            HasManyToMany(_ => _.TestConditions)
                .Table("TestType_TestCondition")
                .ParentKeyColumn("TestType")
                .ChildKeyColumn("TestCondition")
                .Cascade
                .None()
                .LazyLoad();
        }
    }
}
