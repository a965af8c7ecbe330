/*
 * Maps PolingTestResult to its table for NHibernate with the shared layout of sequence key,
 * integer side, start and end times, and a parent test link. It adds paired left and right columns
 * for load, cycle end time, force, forward force, peak, time to peak and push-off duration, along
 * with settings such as velocity, pole length and incline.
 */
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.TestResults;

namespace Privivia.ObdeRex.Domain.Mappings.TestResults;
public class PolingTestResultMap : ClassMap<PolingTestResult>
{
    public PolingTestResultMap()
    {
        Table("PolingTestResult");

        Not.LazyLoad();

        Id(_ => _.PolingTestResultId).GeneratedBy.Sequence("POLINGTESTRESULT_SEQ");

        Map(_ => _.UniversalId);
        Map(_ => _.Side).CustomType<int>();
        Map(_ => _.Taken);
        Map(_ => _.Start).Column("StartTime");
        Map(_ => _.End).Column("EndTime");
        Map(_ => _.LoadStartLeft);
        Map(_ => _.LoadStartRight);
        Map(_ => _.LoadEndLeft);
        Map(_ => _.LoadEndRight);
        Map(_ => _.CycleEndTimeLeft);
        Map(_ => _.CycleEndTimeRight);
        Map(_ => _.ForceLeft);
        Map(_ => _.ForwardForceLeft);
        Map(_ => _.FfIndexLeft);
        Map(_ => _.ForceLeftAvg);
        Map(_ => _.ForceLeftPeak);
        Map(_ => _.ForceLeftTimeToPeak);
        Map(_ => _.PushOffDurationLeft);
        Map(_ => _.ForceRight);
        Map(_ => _.ForwardForceRight);
        Map(_ => _.FfIndexRight);
        Map(_ => _.ForceRightAvg);
        Map(_ => _.ForceRightPeak);
        Map(_ => _.ForceRightTimeToPeak);
        Map(_ => _.PushOffDurationRight);
        Map(_ => _.Type);
        Map(_ => _.Number);
        Map(_ => _.Velocity);
        Map(_ => _.PoleLength);
        // Each property here is stored in a column of the same name, so renaming a property also
        // renames its expected column.
        Map(_ => _.Incline);

        // No foreign key name is given, so a generated schema gets a name chosen by NHibernate.
        // Cascade.None still requires the test to be saved first.
        References(_ => _.Test, "Test").Cascade.None();
    }
}
