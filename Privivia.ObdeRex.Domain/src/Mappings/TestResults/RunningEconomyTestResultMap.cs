/*
 * Maps running-gait stride results to the RunningEconomyTestResult table, loaded eagerly and
 * linked to their owning test through the Test column.
 */
using Privivia.ObdeRex.Domain.Entities.TestResults;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.TestResults
{
	public class RunningEconomyTestResultMap : ClassMap<RunningEconomyTestResult>
{
	public RunningEconomyTestResultMap()
	{
		Table("RunningEconomyTestResult");
		Not.LazyLoad();
		// Keys come from a database sequence, which the target database must support.
		Id(_ => _.RunningEconomyTestResultId).GeneratedBy.Sequence("RUNNINGECONOMYTESTRESULT_SEQ");
		Map(_ => _.UniversalId);
		// Side and the later StrideSide are persisted as integer values.
		Map(_ => _.Side).CustomType<int>();
		Map(_ => _.Taken);
		Map(_ => _.Start).Column("StartTime");
		Map(_ => _.End).Column("EndTime");
		Map(_ => _.StrideSide).CustomType<int>();
		Map(_ => _.Stride);
		Map(_ => _.StrideLength);
		Map(_ => _.ContactTime);
		Map(_ => _.FlightTime);
		Map(_ => _.Velocity);
		Map(_ => _.Incline);
		Map(_ => _.LegStiffness);
		Map(_ => _.VerticalStiffness);
		Map(_ => _.StrideAngle);
		Map(_ => _.VerticalOscillation);
		Map(_ => _.StepLength);
		Map(_ => _.StepFreq);
		Map(_ => _.Imbalance);
		Map(_ => _.Distance);
		// The default of 1 shapes only the generated schema; inserts still write the property's
		// own value.
		Map(_ => _.IsSelected).Column("Valid").Not.Nullable().Default("1");
		References(_ => _.Test, "Test").ForeignKey("FKE85C405ADC2F79C9").Cascade.None();
	}
}

}
