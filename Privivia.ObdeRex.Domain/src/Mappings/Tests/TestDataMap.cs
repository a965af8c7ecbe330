/*
 * Maps the eagerly loaded TestData table, with ids from TESTDATA_SEQ. Each row holds one sensor's
 * sampling, side, norm and MVC values, a non-public data collection, and references to its test
 * and template unit; the Type column picks the subclass.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using FluentNHibernate;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class TestDataMap : ClassMap<TestData>
    {
        public TestDataMap()
        {
            Table("TestData");

            Not.LazyLoad();

            Id(_ => _.TestDataId).GeneratedBy.Sequence("TESTDATA_SEQ");

            Map(_ => _.SensorName);
            Map(_ => _.SampleRate);
            Map(_ => _.TestSide).CustomType<int>();
            Map(_ => _.NormValue);
            Map(_ => _.NormSide).CustomType<int>();
            Map(_ => _.Mvc);
            Map(_ => _.Properties).Length(1500);
            Map(_ => _.DataStructure);

            // Reveal maps the non-public dataCollection member by name, so renaming it breaks the
            // mapping.
            Map(Reveal.Member<TestData>("dataCollection")).Column("DataCollection");

            References(_ => _.TemplateUnit, "TemplateUnit").Cascade.None();
            // Neither reference cascades, so saving TestData never saves its Test or TemplateUnit.
            References(_ => _.Test, "Test").Cascade.None();

            // Base TestData rows carry Type 0.
            DiscriminateSubClassesOnColumn<int>("Type", 0);
        }
    }
}
