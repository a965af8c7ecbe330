/*
 * Maps one joint flexibility result to a row of JointFlexibilityTestResult, storing the angle
 * range and primary result, keyed by its own sequence and linked to its test without cascade.
 */
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;

namespace Privivia.ObdeRex.Domain.Mappings.TestResults
{
    #region Using Directives

    using FluentNHibernate.Mapping;

    #endregion

    public class JointFlexibilityTestResultMap : ClassMap<JointFlexibilityTestResult>
    {
        #region Constructors

        public JointFlexibilityTestResultMap()
        {
            Table("JointFlexibilityTestResult");

            Not.LazyLoad();

            Id(_ => _.JointFlexibilityTestResultId).GeneratedBy.Sequence("JOINTFLEXIBILITYTESTRESULT_SEQ");
            Map(_ => _.UniversalId);
            Map(_ => _.Side).CustomType<int>();
            Map(_ => _.Taken);
            // These are the same StartTime and EndTime column names the other result tables use.
            Map(_ => _.Start).Column("StartTime");
            Map(_ => _.End).Column("EndTime");
            Map(_ => _.AttachmentPoint);
            Map(_ => _.MinAngle);
            Map(_ => _.MaxAngle);
            Map(_ => _.PrimaryResult);

            References(_ => _.Test, "Test").Cascade.None();
        }

        #endregion
    }
}
