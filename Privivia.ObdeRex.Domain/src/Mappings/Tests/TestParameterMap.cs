/*
 * Maps TestParameter, eagerly loaded with ids from TESTPARAMETER_SEQ, storing TestVar as an
 * integer and linking each parameter to a protocol step.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class TestParameterMap : ClassMap<TestParameter>
    {
        public TestParameterMap()
        {
            Table("TestParameter");

            Not.LazyLoad();

            Id(_ => _.TestParameterId).GeneratedBy.Sequence("TESTPARAMETER_SEQ");

            Map(_ => _.TestVar).CustomType<int>();
            Map(_ => _.Properties);
            // No column is named here, so the foreign key column name comes from
            // FluentNHibernate's conventions.
            References(_ => _.ProtocolStep);
        }
    }
}
