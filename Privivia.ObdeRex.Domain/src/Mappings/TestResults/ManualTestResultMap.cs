/*
 * Maps ManualTestResult to its own table, keyed from its own sequence, with the same side and
 * timing columns as the other result maps. It adds distance, duration and cycles, plus a
 * non-cascading link to the parent test.
 */
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.TestResults;

namespace Privivia.ObdeRex.Domain.Mappings.TestResults;
public class ManualTestResultMap : ClassMap<ManualTestResult>
{
    public ManualTestResultMap()
    {
        Table("ManualTestResult");

        Not.LazyLoad();

        Id(_ => _.ManualTestResultId).GeneratedBy.Sequence("MANUALTESTRESULT_SEQ");

        Map(_ => _.UniversalId);
        Map(_ => _.Side).CustomType<int>();
        Map(_ => _.Taken);
        Map(_ => _.Start).Column("StartTime");
        Map(_ => _.End).Column("EndTime");
        Map(_ => _.Distance);
        Map(_ => _.Duration);
        Map(_ => _.Cycles);

        References(_ => _.Test, "Test").Cascade.None();
    }
}
