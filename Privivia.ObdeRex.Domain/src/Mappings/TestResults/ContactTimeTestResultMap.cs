/*
 * Maps a contact-time result to ContactTimeTestResult, with a sequence id, renamed time columns, a
 * validity flag and a link to its test, which nothing cascades to.
 */
using Privivia.ObdeRex.Domain.Entities.TestResults;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.TestResults
{
	public class ContactTimeTestResultMap : ClassMap<ContactTimeTestResult>
	{
		public ContactTimeTestResultMap()
		{
			Table("ContactTimeTestResult");
            Not.LazyLoad();
            Id(_ => _.ContactTimeTestResultId).GeneratedBy.Sequence("CONTACTTIMETESTRESULT_SEQ");
            Map(_ => _.Side).CustomType<int>();
            Map(_ => _.Taken);
            Map(_ => _.Start).Column("StartTime");
            Map(_ => _.End).Column("EndTime");
            Map(_ => _.UniversalId);
            // The "1" default applies only in generated schema, since inserts still write the
            // property value.
            Map(_ => _.Valid).Not.Nullable().Default("1");
            Map(_ => _.RunningNumber);
            Map(_ => _.Time).Column("ResultTime");
            Map(_ => _.ContactTime);
            References(_ => _.Test, "Test").Cascade.None();
        }
    }
}
