/*
 * Maps every recorded test to the single Test table, eagerly loaded and given an id from TEST_SEQ.
 * A row holds the test's metadata and subject figures and links to a Person and a ProtocolStep.
 * Its Type column picks the subclass, and the subclass maps each supply their own value.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class TestBaseMap : ClassMap<TestBase>
    {
        public TestBaseMap()
        {
            // The backticks make NHibernate quote the table name in the SQL it generates.
            Table("`Test`");

            Not.LazyLoad();

            Id(_ => _.TestId).GeneratedBy.Sequence("TEST_SEQ");

            Map(_ => _.UniversalId);
            Map(_ => _.TimestampOffset);
            Map(_ => _.StartTimeMark);
            Map(_ => _.Taken);
            Map(_ => _.ExternalLoad);
            Map(_ => _.ExternalLoadEcc);
            Map(_ => _.CollectionId);
            Map(_ => _.TestSide).CustomType<int>();
            Map(_ => _.TurnLeg).CustomType<int>();
            Map(_ => _.Comment).Length(1500);
            Map(_ => _.AppVersion);
            Map(_ => _.Segmented);
            Map(_ => _.UsedWeight);
            Map(_ => _.UsedHeight);
            Map(_ => _.PersonAge);
            Map(_ => _.PersonVelOn20M);

            // Length 1500 sizes these text columns in the generated schema.
            Map(_ => _.Properties).Length(1500);
            Map(_ => _.ManualInput);
            Map(_ => _.MlStandardTest);
            Map(_ => _.ShouldRecalculate);

            // Neither reference cascades, so the Person and ProtocolStep must be saved before the
            // test.
            References(_ => _.Person, "Person").ForeignKey("FKCC127866BAD20CE6").Cascade.None();
            References(_ => _.ProtocolStep, "ProtocolStep").ForeignKey("FKCC1278661E3733DF").Cascade.None();

            // Base TestBase rows carry Type 0, while a JumpTest row, for example, carries 6 from
            // its own map.
            DiscriminateSubClassesOnColumn<int>("Type", 0);
        }
    }
}
