/*
 * Maps each tapping-test cycle to an eagerly loaded TappingTestResult row, keyed from a sequence
 * and linked to its test.
 */
using Privivia.ObdeRex.Domain.Entities.TestResults;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.TestResults
{
	public class TappingTestResultMap : ClassMap<TappingTestResult>
{
	public TappingTestResultMap()
	{
		Table("TappingTestResult");
		Not.LazyLoad();
		Id(_ => _.TappingTestResultId).GeneratedBy.Sequence("TAPPINGTESTRESULT_SEQ");
		Map(_ => _.UniversalId);
		Map(_ => _.Side).CustomType<int>();
		Map(_ => _.Taken);
		Map(_ => _.Cycle);
		Map(_ => _.PositionX);
		Map(_ => _.PositionY);
		Map(_ => _.Size);
		Map(_ => _.Amplitude);
		Map(_ => _.LevelOfDifficulty);
		Map(_ => _.FlightTime);
		Map(_ => _.TotalTime);
		// IsSelected is stored in IsValid; the default of 1 applies only to generated schema, and
		// inserts still write the property value.
		Map(_ => _.IsSelected).Column("IsValid").Not.Nullable().Default("1");
		References(_ => _.Test, "Test").Cascade.None();
	}
}

}
