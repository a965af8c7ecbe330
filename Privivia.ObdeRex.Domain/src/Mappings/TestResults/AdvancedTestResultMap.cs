/*
 * Maps an advanced test result to AdvancedTestResult with sequence-generated ids, loaded without
 * proxies, and tied to its test.
 */
using Privivia.ObdeRex.Domain.Entities.TestResults;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.TestResults
{
    public class AdvancedTestResultMap : ClassMap<AdvancedTestResult>
	{
		public AdvancedTestResultMap()
		{
			Table("AdvancedTestResult");
            Not.LazyLoad();
            Id(_ => _.AdvancedTestResultId).GeneratedBy.Sequence("ADVANCEDTESTRESULT_SEQ");
            Map(_ => _.UniversalId);
            Map(_ => _.Side).CustomType<int>();
            Map(_ => _.Taken);
            // These are the same StartTime and EndTime column names the other result tables use.
            Map(_ => _.Start).Column("StartTime");
            Map(_ => _.End).Column("EndTime");
            References(_ => _.Test, "Test").Cascade.None();
        }
    }
}
