/*
 * Maps TestTrigger, eagerly loaded with ids from TESTTRIGGER_SEQ. Each trigger holds an integer
 * trigger type and variable, a threshold and a comparator, and is tied to one UnitType.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class TestTriggerMap : ClassMap<TestTrigger>
    {
        public TestTriggerMap()
        {
            Table("TestTrigger");

            Not.LazyLoad();

            Id(_ => _.TestTriggerId).GeneratedBy.Sequence("TESTTRIGGER_SEQ");

            Map(_ => _.TriggerType).CustomType<int>();
            // Variable is stored as an integer under a quoted column name.
            Map(_ => _.Variable, "`Variable`").CustomType<int>();
            Map(_ => _.Treshold);
            Map(_ => _.Comparator);

            References(_ => _.UnitType, "UnitType");
        }
    }
}
