/*
 * Maps sprint results to the SpeedTestResult table, one column per measured value, with each row
 * linked to its test through the Test column. Rows load eagerly, and column names match property
 * names except where renamed.
 */
using Privivia.ObdeRex.Domain.Entities.TestResults;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.TestResults
{
	public class SpeedTestResultMap : ClassMap<SpeedTestResult>
{
			public SpeedTestResultMap()
{
    Table("SpeedTestResult");
    // Not.LazyLoad means a reference to a result loads the row itself rather than a proxy.
    Not.LazyLoad();
    // Keys are drawn from a database sequence rather than assigned by the application.
    Id(_ => _.SpeedTestResultId).GeneratedBy.Sequence("SPEEDTESTRESULT_SEQ");
    Map(_ => _.UniversalId);
    // Side is persisted as an integer value.
    Map(_ => _.Side).CustomType<int>();
    Map(_ => _.Taken);
    // Start and End live in StartTime and EndTime, so SQL written against this table must use
    // those column names.
    Map(_ => _.Start).Column("StartTime");
    Map(_ => _.End).Column("EndTime");
    Map(_ => _.Distance);
    Map(_ => _.IntervalTime);
    Map(_ => _.RunTime);
    Map(_ => _.CycleTime);
    Map(_ => _.AverageVelocity);
    Map(_ => _.IntervalVelocity);
    Map(_ => _.Basic);
    Map(_ => _.IntervalResult);
    Map(_ => _.ExternalLoad);
    Map(_ => _.RestTime);
    Map(_ => _.TimestampOffset);
    Map(_ => _.PeakVelocity);
    Map(_ => _.DistToPeakVel);
    Map(_ => _.TimeToPeakVel);
    Map(_ => _.Tau);
    Map(_ => _.Time95);
    Map(_ => _.Distance95);
    Map(_ => _.PeakPower);
    Map(_ => _.TimeToPeakPower);
    Map(_ => _.StrengthSpeedFactor);
    Map(_ => _.PeakKinEnergy);
    Map(_ => _.PeakForcePrKgBw);
    Map(_ => _.PeakPowerPrKgBw);
    Map(_ => _.AvgPowerPrKgBw);
    Map(_ => _.AvgForceNPrKgBw);
    Map(_ => _.VelocityAtMinus15M);
    Map(_ => _.VelocityAtMinus10M);
    Map(_ => _.VelocityAtMinus5M);
    Map(_ => _.VelocityAtTakeOff);
    Map(_ => _.RunNumber);
    Map(_ => _.Stride);
    Map(_ => _.ContactTime);
    Map(_ => _.FlightTime);
    Map(_ => _.AngVelTc);
    Map(_ => _.AngVelTf);
    Map(_ => _.Velocity);
    Map(_ => _.StepLength);
    Map(_ => _.StepFreq);
    Map(_ => _.Imbalance);
    Map(_ => _.Power);
    Map(_ => _.Force);
    Map(_ => _.ContactLength);
    Map(_ => _.FlightLength);
    Map(_ => _.AccPowerPrKgBw);
    Map(_ => _.DecPowerPrKgBw);
    Map(_ => _.DecAccIndex);
    Map(_ => _.DecForcePrKgBw);
    Map(_ => _.DecImpulsePrKgBw);
    Map(_ => _.GlideTime);
    Map(_ => _.GlideLength);
    Map(_ => _.DoubleSupportTime);
    Map(_ => _.DoubleSupportLength);
    Map(_ => _.LegStiffness);
    Map(_ => _.VerticalStiffness);
    Map(_ => _.StepAngle);
    Map(_ => _.VerticalOscillation);
    Map(_ => _.MaxForce);
    Map(_ => _.IndexLcLl);
    Map(_ => _.IndexLgLl);
    // Unlike the other columns, IsSelected is stored under the name Selected.
    Map(_ => _.IsSelected).Column("Selected");
    Map(_ => _.ReactionTime);
    Map(_ => _.AvgDeceleration);
    Map(_ => _.EarlyDeceleration);
    Map(_ => _.LateDeceleration);
    Map(_ => _.DecelerationRatio);
    Map(_ => _.DecelAccelRatio);
    Map(_ => _.DistanceToStop);
    Map(_ => _.TimeToStop);
    Map(_ => _.TestNumber);
    Map(_ => _.Fatigue);
    // With no cascade, saving a result never saves its test, so the test must already be
    // persistent when the result is flushed.
    References(_ => _.Test, "Test").Cascade.None();
	}
}

}
