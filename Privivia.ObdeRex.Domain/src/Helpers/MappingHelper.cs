/*
 * Realigns each of the database's ID generators with the largest key already stored in its table,
 * so sequence-generated IDs continue after existing rows instead of colliding with them. Every
 * step reads MAX of the key through the given session, with COALESCE turning an empty table into
 * 0. It then writes that number into the generator with the Firebird SET GENERATOR statement. The
 * steps are independent and share only the nextValue variable, which each read overwrites before
 * its set uses it.
 */
using NHibernate;

namespace Privivia.ObdeRex.Domain.Helpers
{
  /// <summary>
  /// Holds no state; its single method is static and needs only an open session.
  /// </summary>
  public class MappingHelper
  {
    /// <summary>
    /// The session's connection must reach a database that has every listed table and generator,
    /// because a missing one makes its query throw and the remaining steps never run. Rows inserted
    /// through another connection between a read and its set are not counted.
    /// </summary>
    public static void UpdateSequenceGenerators(ISession session)
    {
      // UniqueResult<int> takes the single scalar the aggregate returns; COALESCE supplies 0 when
      // the table has no rows, where MAX alone would give NULL.
      int nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(TestTriggerId), 0) FROM TestTrigger").UniqueResult<int>();
      // A generator set to n hands out n + 1 next. For example, if the highest TestTriggerId is
      // 57, TESTTRIGGER_SEQ becomes 57 and the next new trigger gets 58; on an empty table it
      // becomes 0 and the first ID is 1. nextValue is an int, so the interpolated text holds only
      // digits and a possible minus sign.
      session.CreateSQLQuery($"SET GENERATOR TESTTRIGGER_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(TemplateUnitId), 0) FROM TemplateUnit").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR TEMPLATEUNIT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(TemplateId), 0) FROM Template").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR TEMPLATE_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(BiofeedbackId), 0) FROM Biofeedback").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR BIOFEEDBACK_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(BiometricsId), 0) FROM Biometrics").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR BIOMETRICS_SEQ TO {nextValue}").ExecuteUpdate();
      // Group is quoted because GROUP is an SQL reserved word; a quoted name is matched with its
      // exact case, so the table must be stored as Group.
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(GroupId), 0) FROM \"Group\"").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR GROUP_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(InjuryId), 0) FROM Injury").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR INJURY_SEQ TO {nextValue}").ExecuteUpdate();
      // Media is quoted as well, so it too is matched case-sensitively.
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(MediaId), 0) FROM \"Media\"").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR MEDIA_SEQ TO {nextValue}").ExecuteUpdate();
      // MUSCLE_SEQ is the generator MuscleMap names for new Muscle IDs, so this step keeps
      // inserted muscles from reusing an existing MuscleId.
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(MuscleId), 0) FROM Muscle").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR MUSCLE_SEQ TO {nextValue}").ExecuteUpdate();
      // Here and for PropertyOfInterest the key column is named Id rather than after its table;
      // the generator name still follows the entity.
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(Id), 0) FROM InstructionComponents").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR INSTRUCTIONCOMPONENT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(PersonId), 0) FROM Person").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR PERSON_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(PersonProtocolId), 0) FROM PersonProtocol").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR PERSONPROTOCOL_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(ProtocolId), 0) FROM Protocol").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR PROTOCOL_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(ProtocolGroupId), 0) FROM ProtocolGroup").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR PROTOCOLGROUP_SEQ TO {nextValue}").ExecuteUpdate();
      // ProtocolStep is quoted, so its stored table name must match this exact case.
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(ProtocolStepId), 0) FROM \"ProtocolStep\"").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR PROTOCOLSTEP_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(QualificationId), 0) FROM Qualification").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR QUALIFICATION_SEQ TO {nextValue}").ExecuteUpdate();
      // The generator is named after the MiscService table, while its key column is ServiceId.
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(ServiceId), 0) FROM MiscService").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR MISCSERVICE_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(CombinedTemplateUnitId), 0) FROM CombinedTemplateUnit").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR COMBINEDTEMPLATEUNIT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(DataGraphId), 0) FROM DataGraph").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR DATAGRAPH_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(DstPositionId), 0) FROM DstPosition").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR DSTPOSITION_SEQ TO {nextValue}").ExecuteUpdate();
      // EmgNormalization rows are the children that Muscle maps with delete-orphan cascade; their
      // generator is realigned separately from MUSCLE_SEQ.
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(EmgNormalizationId), 0) FROM EmgNormalization").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR EMGNORMALIZATION_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(ManualTestPropertyId), 0) FROM ManualTestProperty").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR MANUALTESTPROPERTY_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(Id), 0) FROM PropertyOfInterest").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR PROPERTYOFINTEREST_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(TemplateGroupId), 0) FROM TemplateGroup").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR TEMPLATEGROUP_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(TemplateId), 0) FROM Template").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR TEMPLATE_SEQ TO {nextValue}").ExecuteUpdate();
      // From here on, each test result kind has its own table, key column and generator, and each
      // is handled the same way as above. No step depends on another, so the order does not change
      // the outcome.
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(AdvancedTestResultId), 0) FROM AdvancedTestResult").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR ADVANCEDTESTRESULT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(ContactTimeTestResultId), 0) FROM ContactTimeTestResult").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR CONTACTTIMETESTRESULT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(DynamicStrengthTestResultId), 0) FROM DynamicStrengthTestResult").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR DYNAMICSTRENGTHTESTRESULT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(GaitPhasesTestResultId), 0) FROM GaitPhasesTestResult").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR GAITPHASESTESTRESULT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(IsometricStrengthTestResultId), 0) FROM IsometricStrengthTestResult").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR ISOMETRICSTRENGTHTESTRESULT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(JointFlexibilityTestResultId), 0) FROM JointFlexibilityTestResult").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR JOINTFLEXIBILITYTESTRESULT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(JumpTestResultId), 0) FROM JumpTestResult").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR JUMPTESTRESULT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(ManualTestResultId), 0) FROM ManualTestResult").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR MANUALTESTRESULT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(PolingTestResultId), 0) FROM PolingTestResult").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR POLINGTESTRESULT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(PosturalSwayTestResultId), 0) FROM PosturalSwayTestResult").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR POSTURALSWAYTESTRESULT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(RunningEconomyTestResultId), 0) FROM RunningEconomyTestResult").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR RUNNINGECONOMYTESTRESULT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(SpeedTestResultId), 0) FROM SpeedTestResult").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR SPEEDTESTRESULT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(TappingTestResultId), 0) FROM TappingTestResult").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR TAPPINGTESTRESULT_SEQ TO {nextValue}").ExecuteUpdate();
      // Test is quoted, so it is matched with its exact case.
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(TestId), 0) FROM \"Test\"").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR TEST_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(TestDataId), 0) FROM TestData").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR TESTDATA_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(TestParameterId), 0) FROM TestParameter").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR TESTPARAMETER_SEQ TO {nextValue}").ExecuteUpdate();
      // The last two steps cover units and their properties; once they finish, every listed
      // generator matches its table's largest key at the time it was read.
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(UnitId), 0) FROM Unit").UniqueResult<int>();
      session.CreateSQLQuery($"SET GENERATOR UNIT_SEQ TO {nextValue}").ExecuteUpdate();
      nextValue = session.CreateSQLQuery("SELECT COALESCE(MAX(UnitPropertyId), 0) FROM UnitProperty").UniqueResult<int>();
      // The affected-row count from ExecuteUpdate is not used; a set either succeeds or throws.
      session.CreateSQLQuery($"SET GENERATOR UNITPROPERTY_SEQ TO {nextValue}").ExecuteUpdate();
    }
  }
}
