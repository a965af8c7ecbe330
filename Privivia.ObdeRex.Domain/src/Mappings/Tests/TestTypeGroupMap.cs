/*
 * Maps TestTypeGroup with its name and CloudId, plus the test types whose TestTypeGroup column
 * points to it.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class TestTypeGroupMap : ClassMap<TestTypeGroup>
    {
        public TestTypeGroupMap()
        {
            Table("TestTypeGroup");

            Id(_ => _.TestTypeGroupId);

            Map(_ => _.Name);
            Map(_ => _.CloudId);

            // The collection is not inverse, so NHibernate also updates the TestTypeGroup column
            // of test type rows from this side.
            HasMany(_ => _.TestTypes)
                .KeyColumn("TestTypeGroup").LazyLoad();
        }
    }
}
