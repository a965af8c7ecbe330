/*
 * Maps PosturalSwayTestResult to its table with the shared sequence key, integer side, timing
 * columns and parent test link. It adds sway measures, namely centre-of-pressure distance, area,
 * path lengths, velocities, ranges and FFT values, kept as separate AP and ML columns where both
 * are measured.
 */
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.TestResults;

namespace Privivia.ObdeRex.Domain.Mappings.TestResults;
public class PosturalSwayTestResultMap : ClassMap<PosturalSwayTestResult>
{
    public PosturalSwayTestResultMap()
    {
        Table("PosturalSwayTestResult");

        Not.LazyLoad();

        // Each result type draws from its own sequence, so ids are unique only within this table.
        Id(_ => _.PosturalSwayTestResultId).GeneratedBy.Sequence("POSTURALSWAYTESTRESULT_SEQ");

        Map(_ => _.UniversalId);
        Map(_ => _.Side).CustomType<int>();
        Map(_ => _.Taken);
        Map(_ => _.Start).Column("StartTime");
        Map(_ => _.End).Column("EndTime");
        Map(_ => _.MeanCopDistance);
        Map(_ => _.StdCopDistance);
        Map(_ => _.Area);
        Map(_ => _.Alignment);
        Map(_ => _.PathLength);
        Map(_ => _.PathAp);
        Map(_ => _.PathMl);
        Map(_ => _.MeanPathVelocityAp);
        Map(_ => _.MeanPathVelocityMl);
        Map(_ => _.MeanPathVelocity);
        Map(_ => _.RangeAp);
        Map(_ => _.RangeMl);
        Map(_ => _.FftPathAp);
        Map(_ => _.FftPathMl);

        // With Cascade.None, saving a result never saves its test.
        References(_ => _.Test, "Test").Cascade.None();
    }
}
