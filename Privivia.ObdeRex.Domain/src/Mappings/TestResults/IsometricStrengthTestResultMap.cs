/*
 * Maps one isometric strength result to a row of IsometricStrengthTestResult, with force and
 * timing figures stored under their property names and a sequence-generated key.
 */
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;

namespace Privivia.ObdeRex.Domain.Mappings.TestResults
{
    #region Using Directives

    using FluentNHibernate.Mapping;

    #endregion

    public class IsometricStrengthTestResultMap : ClassMap<IsometricStrengthTestResult>
    {
        #region Constructors

        public IsometricStrengthTestResultMap()
        {
            Table("IsometricStrengthTestResult");

            Not.LazyLoad();

            Id(_ => _.IsometricStrengthTestResultId).GeneratedBy.Sequence("ISOMETRICSTRENGTHTESTRESULT_SEQ");
            Map(_ => _.UniversalId);
            Map(_ => _.Side).CustomType<int>();
            Map(_ => _.Taken);
            Map(_ => _.Start).Column("StartTime");
            Map(_ => _.End).Column("EndTime");
            Map(_ => _.TestNumber);
            Map(_ => _.TimestampOffset);
            Map(_ => _.MaximumForce);
            Map(_ => _.TimeToMaximumForce);
            Map(_ => _.Rfd);
            Map(_ => _.TimeToDrop);
            Map(_ => _.TimeToFailure);
            Map(_ => _.SoftSensor);

            // ForeignKey fixes the constraint name that NHibernate uses when it generates the
            // schema, and with no cascade the test must be saved on its own.
            References(_ => _.Test, "Test").ForeignKey("FK41D4448FDC2F79C9").Cascade.None();
        }

        #endregion
    }
}
