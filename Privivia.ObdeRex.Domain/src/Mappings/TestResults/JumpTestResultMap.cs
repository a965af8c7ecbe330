/*
 * Maps JumpTestResult to the JumpTestResult table for NHibernate, one row per result, with its
 * timing, side, a long list of scalar measurements and a many-to-one link to its parent test.
 * Results load as real instances rather than proxies. Keys come from a database sequence. Column
 * names follow property names unless set otherwise.
 */
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.TestResults;

namespace Privivia.ObdeRex.Domain.Mappings.TestResults;
public class JumpTestResultMap : ClassMap<JumpTestResult>
{
    public JumpTestResultMap()
    {
      Table("JumpTestResult");

      // Not.LazyLoad turns off proxying for this class, so a fetched JumpTestResult is always a
      // real instance.
      Not.LazyLoad();

      // NHibernate takes the key from the JUMPTESTRESULT_SEQ sequence at insert, so the target
      // database must support sequences.
      Id(_ => _.JumpTestResultId).GeneratedBy.Sequence("JUMPTESTRESULT_SEQ");

      Map(_ => _.UniversalId);
      // Side is stored as a plain integer column, so renumbering Side values would change how
      // existing rows read back.
      Map(_ => _.Side).CustomType<int>();
      Map(_ => _.Taken);
      // Start and End use the StartTime and EndTime columns, while every other property uses a
      // column of its own name.
      Map(_ => _.Start).Column("StartTime");
      Map(_ => _.End).Column("EndTime");
      Map(_ => _.Height);
      Map(_ => _.TrueHeight);
      Map(_ => _.DropHeight);
      Map(_ => _.ContactTime);
      Map(_ => _.FlightTime);
      Map(_ => _.PowerPerKgBw);
      Map(_ => _.Power);
      Map(_ => _.AverageHeight);
      Map(_ => _.AveragePowerPerBw);
      Map(_ => _.Stiffness);
      Map(_ => _.StiffnessLeft);
      Map(_ => _.StiffnessRight);
      Map(_ => _.EffortLevel);
      Map(_ => _.HcIndex);
      Map(_ => _.Dri);
      Map(_ => _.SpeedEndurance15S);
      Map(_ => _.SpeedEndurance30S);
      Map(_ => _.SpeedEndurance45S);
      Map(_ => _.SpeedEndurance60S);
      Map(_ => _.PeakForcePerKgBw);
      Map(_ => _.PeakForceLeftPerKgBw);
      Map(_ => _.PeakForceRightPerKgBw);
      Map(_ => _.PeakForce);
      Map(_ => _.PeakForceLeft);
      Map(_ => _.PeakForceRight);
      Map(_ => _.ForceAtOnsetConBothPerKgBw);
      Map(_ => _.ForceAtOnsetConLeftPerKgBw);
      Map(_ => _.ForceAtOnsetConRightPerKgBw);
      Map(_ => _.AvgEccForceBothPerBw);
      Map(_ => _.AvgConForceBothPerBw);
      Map(_ => _.AvgEccForceLeftPerBw);
      Map(_ => _.AvgConForceLeftPerBw);
      Map(_ => _.AvgEccForceRightPerBw);
      Map(_ => _.AvgConForceRightPerBw);
      Map(_ => _.NIEcc);
      Map(_ => _.NICon);
      Map(_ => _.NIEccLeft);
      Map(_ => _.NIConLeft);
      Map(_ => _.NIEccRight);
      Map(_ => _.NIConRight);
      Map(_ => _.RfdBoth);
      Map(_ => _.RfdLeft);
      Map(_ => _.RfdRight);
      Map(_ => _.MovementTime);
      Map(_ => _.EccentricTime);
      Map(_ => _.ConcentricTime);
      Map(_ => _.PeakLandingForcePerBwBoth);
      Map(_ => _.PeakLandingForcePerBwLeft);
      Map(_ => _.PeakLandingForcePerBwRight);
      Map(_ => _.MaxVel);
      Map(_ => _.MinVel);
      Map(_ => _.Duration);
      Map(_ => _.NumOfJumps);
      Map(_ => _.ExternalLoad);
      Map(_ => _.UserWeight);
      Map(_ => _.Valid);
      Map(_ => _.ForceZeroOffset);
      Map(_ => _.TimeStampAtTakeoff);
      Map(_ => _.Imbalance);
      Map(_ => _.CalculatedDropHeight);

      // The many-to-one link goes through the Test column. Because of Cascade.None, saving or
      // deleting a result never touches its test, so the test must already be persisted. The
      // constraint name only matters when NHibernate generates the schema.
      References(_ => _.Test, "Test").Cascade.None().ForeignKey("FK854A6CB1DC2F79C9");
    }
}
