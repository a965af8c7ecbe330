/*
 * Maps TestCondition, keyed by the TestConditionId column. It has two lazy many-to-many links: to
 * test types through TestType_TestCondition and to qualifications through
 * Qualification_TestCondition.
 */
using Privivia.ObdeRex.Domain.Entities.Qualifications;
using Privivia.ObdeRex.Domain.Entities.Tests;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class TestConditionMap : ClassMap<TestCondition>
    {
        public TestConditionMap()
        {
            Table("TestCondition");

            Id(_ => _.Id, "TestConditionId");
            Map(_ => _.Name);
            Map(_ => _.Code);
            Map(_ => _.CloudId);

            // This side owns the link, so changes to TestTypes insert or delete rows in
            // TestType_TestCondition.
            HasManyToMany(_ => _.TestTypes).Table("TestType_TestCondition")
                .ParentKeyColumn("TestCondition")
                .ChildKeyColumn("TestType").LazyLoad();
            // Inverse means join rows are written only from the qualification side, while
            // SaveUpdate still saves new qualifications that are reachable from here.
            HasManyToMany(_ => _.Qualifications).Table("Qualification_TestCondition")
                .Cascade.SaveUpdate()
                .Inverse()
                .ParentKeyColumn("TestCondition")
                .ChildKeyColumn("Qualification").LazyLoad();

        }
    }
}
