/*
 * Tells NHibernate how to load and save one gait phase result as a row of the GaitPhasesTestResult
 * table, with a sequence-generated key and a many-to-one link to its test. Each Map call binds one
 * property to one column, and an explicit Column name keeps the stored name fixed even if the
 * property is renamed. The timing figures come in groups: overall means, their standard
 * deviations, left and right foot means, those deviations, and asymmetry values.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;

namespace Privivia.ObdeRex.Domain.Mappings.TestResults
{
    #region Using Directives

    using FluentNHibernate.Mapping;

    #endregion

    public class GaitPhasesTestResultMap : ClassMap<GaitPhasesTestResult>
    {
        #region Constructors

        public GaitPhasesTestResultMap()
        {
            Table("GaitPhasesTestResult");

            // Results are loaded as real objects rather than lazy proxies, so anything that
            // references one gets the filled row at once.
            Not.LazyLoad();
            
            // The key is drawn from this database sequence on insert, so the schema must define
            // it.
            Id(_ => _.GaitPhasesTestResultId).GeneratedBy.Sequence("GAITPHASESTESTRESULT_SEQ");
            Map(_ => _.UniversalId);
            // Side is written and read through NHibernate's int type, so the column holds a
            // number.
            Map(_ => _.Side).CustomType<int>();
            Map(_ => _.Taken);
            Map(_ => _.Start).Column("StartTime");
            Map(_ => _.End).Column("EndTime");
            Map(_ => _.Steps);
            Map(_ => _.Velocity);
            Map(_ => _.Cadence);
            Map(_ => _.GaitCycleTime).Column("Gct");
            Map(_ => _.DoubleSupportTime).Column("DoubleSupport");
            Map(_ => _.FlatFootTime).Column("FlatFoot");
            Map(_ => _.PreSwingTime).Column("PreSwing");
            Map(_ => _.SwingTime).Column("Swing");
            Map(_ => _.LoadResponseTime).Column("LoadResponse");
            Map(_ => _.StanceTime).Column("Stance");
            Map(_ => _.VelocityStdDev).Column("VelocitySd");
            Map(_ => _.CadenceStdDev).Column("CadenceSd");
            Map(_ => _.GaitCycleTimeStdDev).Column("GctSd");
            Map(_ => _.DoubleSupportTimeStdDev).Column("DoubleSupportSd");
            Map(_ => _.FlatFootTimeStdDev).Column("FlatFootSd");
            Map(_ => _.PreSwingTimeStdDev).Column("PreSwingSd");
            Map(_ => _.SwingTimeStdDev).Column("SwingSd");
            Map(_ => _.LoadResponseTimeStdDev).Column("LoadResponseSd");
            Map(_ => _.StanceTimeStdDev).Column("StanceSd");

            // Each abbreviated column prefix must stay paired with its phase, because a swapped
            // name would load one phase's figure into another without any error.
            Map(_ => _.SwingLeftTime).Column("SwMeanLeft");
            Map(_ => _.SwingRightTime).Column("SwMeanRight");
            Map(_ => _.StanceLeftTime).Column("StMeanLeft");
            Map(_ => _.StanceRightTime).Column("StMeanRight");
            Map(_ => _.PreSwingLeftTime).Column("PsMeanLeft");
            Map(_ => _.PreSwingRightTime).Column("PsMeanRight");
            Map(_ => _.FlatFootLeftTime).Column("FfMeanLeft");
            Map(_ => _.FlatFootRightTime).Column("FfMeanRight");
            Map(_ => _.LoadResponseLeftTime).Column("LrMeanLeft");
            Map(_ => _.LoadResponseRightTime).Column("LrMeanRight");

            Map(_ => _.SwingLeftTimeSd).Column("SwMeanLeftSd");
            Map(_ => _.SwingRightTimeSd).Column("SwMeanRightSd");
            Map(_ => _.StanceLeftTimeSd).Column("StMeanLeftSd");
            Map(_ => _.StanceRightTimeSd).Column("StMeanRightSd");
            Map(_ => _.PreSwingLeftTimeSd).Column("PsMeanLeftSd");
            Map(_ => _.PreSwingRightTimeSd).Column("PsMeanRightSd");
            Map(_ => _.FlatFootLeftTimeSd).Column("FfMeanLeftSd");
            Map(_ => _.FlatFootRightTimeSd).Column("FfMeanRightSd");
            Map(_ => _.LoadResponseLeftTimeSd).Column("LrMeanLeftSd");
            Map(_ => _.LoadResponseRightTimeSd).Column("LrMeanRightSd");

            Map(_ => _.SwingGa).Column("SwingAsymmetry");
            Map(_ => _.StanceGa).Column("StanceAsymmetry");
            Map(_ => _.PreSwingGa).Column("PreSwingAsymmetry");
            Map(_ => _.FlatFootGa).Column("FlatFootAsymmetry");
            Map(_ => _.LoadResponseGa).Column("LoadResponseAsymmetry");

            // There is no cascade, so saving or deleting a result never touches the Test, which
            // has to be persisted before the result is flushed.
            References(_ => _.Test, "Test").Cascade.None();
        }

        #endregion
    }
}
