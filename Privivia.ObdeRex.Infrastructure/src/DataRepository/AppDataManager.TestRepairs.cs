/*
 * Runs one-off repairs over stored tests and results. It recalculates poling, laser sprint and
 * legacy sprint tests, refreshes weight-based results after a biometrics change, renumbers and
 * keys the result tables, and rebuilds jump results with a recomputed HcIndex. Some routines open
 * their own short sessions from NHibernateHelper. UpdateTestsWeight and RecalcLaserSprintTests
 * work through the manager's shared _session, and UpdateLegacySprintTests saves through Persist
 * and keeps the cached _tests list in step. Both sprint routines clear their abort flag at the
 * start, check it before every test and publish a progress message carrying a running count after
 * each one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Tools;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Enums;
using NHibernate;
using NHibernate.Criterion;
using System.ComponentModel;

namespace Privivia.ObdeRex.Infrastructure.DataRepository
{
    public partial class AppDataManager : IAppDataManager,INotifyPropertyChanged, IHandle<MessageForDataRepository>
    {
        /// <summary>
        /// Recalculates every poling test with data and force normalization switched on, handling
        /// one test at a time, then tells the main view it is done.
        /// </summary>
        public void FixPolingTests()
        {
            // The type filter runs in memory over every loaded TestBase, and the session is closed
            // before any recalculation starts.
            List<PolingTest> polingTests;
            using (ISession session = NHibernateHelper.GetSession())
            {                
                polingTests = session.QueryOver<TestBase>().List().Where(t => t is PolingTest).Cast<PolingTest>().ToList();
            }
            // The count is taken before the loop because each pass removes one test from the list.
            // With 3 poling tests, j runs 0 to 2 and First() yields each test in turn.
            int tests = polingTests.Count;
            for (int j = 0; j < tests; j++)
            {
                PolingTest polingTest = polingTests.First();
                IoC.Get<ILogger>().InfoFormat("Starting test {0} ", polingTest.TestId);
                // Both flags are set on each test before Recalculate is called, so the
                // recalculation runs with them switched on.
                polingTest.GetMostOfData = true;
                polingTest.MustNormalizeForceData = true;
                polingTest.Recalculate();
                // Each test is removed from the list and has Destroy called right after its own
                // recalculation, before the next test starts.
                polingTests.Remove(polingTest);
                polingTest.Destroy();
                IoC.Get<ILogger>().InfoFormat("Completed test {0} of {1}", j + 1, tests);
            }
            // The message is published after the loop ends, including when no poling tests were
            // found.
            MessageForMainView generic = new MessageForMainView(MessageActions.Generic, "Poling test results recalculated.");
            _eventAggregator.PublishOnUIThreadAsync(generic);
        }


        /// <summary>
        /// Works in two passes: it first gives every result row a new key value, then marks each
        /// key column NOT NULL and adds a primary key over it.
        /// </summary>
        public void FixResultsPrimaryKey()
        {
            // Each key column is its table name with ID appended; for example, JUMPTESTRESULT gets
            // JUMPTESTRESULTID.
            string[] tableNames = new[] { "ADVANCEDTESTRESULT", "DYNAMICSTRENGTHTESTRESULT", "GAITPHASESTESTRESULT", "ISOMETRICSTRENGTHTESTRESULT",
                "JOINTFLEXIBILITYTESTRESULT", "JUMPTESTRESULT", "MANUALTESTRESULT", "POSTURALSWAYTESTRESULT", "POLINGTESTRESULT", 
                "RUNNINGECONOMYTESTRESULT", "SPEEDTESTRESULT", "TAPPINGTESTRESULT" };

            using (ISession session = NHibernateHelper.GetSession())
            {
                foreach (string tableName in tableNames)
                {
                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        string columnName = tableName + "ID";
                        // Every row receives a fresh value from HIBERNATE_SEQUENCE, so the column
                        // holds unique values before a primary key is added over it. Each table is
                        // committed on its own.
                        string sql1 = String.Format("UPDATE {0} SET {1}=GEN_ID(HIBERNATE_SEQUENCE,1);",tableName, columnName);
                        int affectedRows = session.CreateSQLQuery(sql1).ExecuteUpdate();
                        transaction.Commit();
                    }

                }

                session.Close();
            }

            // The schema changes run in a second session, after every table has been renumbered
            // and committed.
            using (ISession session = NHibernateHelper.GetSession())
            {
                foreach (string tableName in tableNames)
                {

                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        string columnName = tableName + "ID";
                        // Setting RDB$NULL_FLAG in the Firebird system table marks the column NOT
                        // NULL, which a primary key column needs. This change is committed before
                        // the ALTER TABLE that depends on it.
                        string sql1 = string.Format("UPDATE RDB$RELATION_FIELDS SET RDB$NULL_FLAG = 1 WHERE(RDB$FIELD_NAME = '{0}') AND (RDB$RELATION_NAME = '{1}');", columnName, tableName);
                        int affectedRows = session.CreateSQLQuery(sql1).ExecuteUpdate();
                        transaction.Commit();
                    }

                    using (ITransaction transaction = session.BeginTransaction())
                    {
                        string columnName = tableName + "ID";
                        // Adding the key succeeds only once the values are unique and the column
                        // is NOT NULL, which is why this step comes last for each table.
                        string sql1 = string.Format("ALTER TABLE {0} ADD PRIMARY KEY({1});", tableName, columnName);
                        int affectedRows = session.CreateSQLQuery(sql1).ExecuteUpdate();
                        transaction.Commit();
                    }
                }

                session.Close();
            }
        }


        /// <summary>
        /// Copies a biometrics record's weight and height onto the person's matching tests that
        /// fall in the time span the record covers, then recalculates them.
        /// </summary>
        public void UpdateTestsWeight(IBiometrics biometrics)
        {
            // The record covers tests from its own time up to the person's next later record. With
            // records at times T1 and T2, editing the first one affects tests taken at or after T1
            // and before T2.
            IPerson person = biometrics.Person;
            DateTime startDate = biometrics.DateAndTime;
            DateTime endDate = DateTime.MinValue;
            IBiometrics nextBiometrics = person.Biometrics
                .OrderBy(bio => bio.DateAndTime).FirstOrDefault(bio => bio.DateAndTime > startDate);
            if (nextBiometrics != null)
            {
                endDate = nextBiometrics.DateAndTime;
            }
            List<ITestBase> tests = new List<ITestBase>();
            // MinValue means no later record exists, so the window has no upper bound.
            if (endDate == DateTime.MinValue)
            {
                // Dynamic strength tests are filtered in memory from all tests loaded through the
                // shared _session. Both branches also require the template's
                // DynamicLoad flag.
                tests = _session.QueryOver<TestBase>().List<ITestBase>()
                            .Where(t => (t is DynamicStrengthTest) && t.Taken >= startDate && t.Person.PersonId == person.PersonId && t.ProtocolStep.Template.DynamicLoad).ToList();

                // Speed tests are kept only for the listed condition ids, within the time window
                // and for the same person.
                List<ITestBase> speedTests = _session.QueryOver<TestBase>().List<ITestBase>()
                            .Where(t =>
                            {
                                if (t is SpeedTest)
                                {
                                    if (t.ProtocolStep.Template.Condition.Id == (int)Condition.Sprint10M ||
                                        t.ProtocolStep.Template.Condition.Id == (int)Condition.Sprint35M ||
                                        t.ProtocolStep.Template.Condition.Id == (int)Condition.DynaspeedTest ||
                                        t.ProtocolStep.Template.Condition.Id == (int)Condition.DynaspeedDescentTest)
                                    {
                                        if (t.Taken >= startDate)
                                            return t.Person.PersonId == person.PersonId;
                                    }
                                }
                                return false;
                            }).ToList();
                tests.AddRange(speedTests);
            }
            else
            {
                tests = _session.QueryOver<TestBase>().List<ITestBase>()
                          .Where(t => (t is DynamicStrengthTest) && t.Taken >= startDate && t.Taken < endDate && t.Person.PersonId == person.PersonId && t.ProtocolStep.Template.DynamicLoad).ToList();

                List<ITestBase> speedTests = _session.QueryOver<TestBase>().List<ITestBase>()
                            .Where(t =>
                            {
                                if (t is SpeedTest)
                                {
                                    if (t.ProtocolStep.Template.Condition.Id == (int)Condition.Sprint10M ||
                                        t.ProtocolStep.Template.Condition.Id == (int)Condition.Sprint35M ||
                                        t.ProtocolStep.Template.Condition.Id == (int)Condition.DynaspeedTest ||
                                        t.ProtocolStep.Template.Condition.Id == (int)Condition.DynaspeedDescentTest)
                                    {
                                        if (t.Taken >= startDate && t.Taken < endDate)
                                            return t.Person.PersonId == person.PersonId;
                                    }
                                }
                                return false;
                            }).ToList();
                tests.AddRange(speedTests);
            }

            foreach (ITestBase test in tests)
            {
                // Tests are left untouched when the record has no weight. Otherwise weight, and
                // height when present, are copied before Recalculate, so the values derived from
                // them are recomputed.
                if (biometrics.Weight.HasValue)
                {
                    test.UsedWeight = (float) biometrics.Weight.Value;
                    if (biometrics.Height.HasValue)
                        test.UsedHeight = (float) biometrics.Height.Value;
                    test.Recalculate();
                }

            }
        }

        
        public void UpdateLegacySprintTests(bool invertData)
        {
            // The flag is cleared at the start. Setting it while the loop runs stops processing
            // before the next test, and tests already saved stay saved.
            _abortSprintLegUpdate = false;
            Version minVersion = new Version("10.5.68.4681");
            
            List<TestBase> speedTests;
            // With invertData, only tests whose AppVersionV is below minVersion are picked, on top
            // of the condition and LegacyPhotocells filter. Without it, every legacy photocell
            // speed test of that condition is picked.
            if (invertData)
            {
                using (ISession session = NHibernateHelper.GetSession())
                {
                    speedTests = session.QueryOver<TestBase>().List()
                        .Where(t => (t is SpeedTest) && t.ProtocolStep.Template.Condition.Id == (int)Condition.Sprint20M &&
                        t.ProtocolStep.Template.GetProperty("LegacyPhotocells").ToLower() == "true" &&
                        t.AppVersionV.CompareTo(minVersion) < 0).ToList();
                }
            }
            else
            {
                using (ISession session = NHibernateHelper.GetSession())
                {

                    speedTests = session.QueryOver<TestBase>().List()
                       .Where(t => (t is SpeedTest) && t.ProtocolStep.Template.Condition.Id == (int)Condition.Sprint20M &&
                       t.ProtocolStep.Template.GetProperty("LegacyPhotocells").ToLower() == "true").ToList();

                }
            }
            int counter = 0;
            foreach (TestBase testBase in speedTests)
            {
                if (_abortSprintLegUpdate)
                {
                    return;
                }
                bool shouldRecalculate = false;
                if (invertData)
                {
                    // InvertLegacyData decides for each test whether to go on. A false result
                    // skips recalculating and saving, but the test still counts toward progress.
                    shouldRecalculate = testBase.InvertLegacyData();
                }
                else
                {
                    shouldRecalculate = true;
                }
                if (shouldRecalculate)
                {
                    testBase.Recalculate();
                    ITestBase test = _tests.FirstOrDefault(t => t.TestId == testBase.TestId);
                    // The test is stamped with the running application's version. A later run with
                    // invertData therefore skips it whenever that version is not below minVersion.
                    testBase.AppVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
                    Persist(testBase);
                    // Any cached copy in _tests is replaced by the updated instance, so the cache
                    // no longer holds the old object.
                    if (test != null)
                    {
                        _tests.Remove(test);
                        _tests.Add(testBase);
                    }
                }
                counter++;
                IoC.Get<ILogger>().InfoFormat("Completed test: {0}, for person:{1}, taken at:{2}", testBase.Description,
                    testBase.Person.FirstName + " " + testBase.Person.LastName, testBase.Taken);
                // One message per processed test carries the running count; for example, 5 after
                // the fifth test, whether or not that test was changed.
                GenericMessage message = new GenericMessage(MessageActions.WrongLegSprintPhotocelData, counter);
                _eventAggregator.PublishOnUIThreadAsync(message);
            }
        }

        /// <summary>
        /// Repeats the query of UpdateLegacySprintTests, so the total equals the number of progress
        /// messages a full, unaborted run publishes for the same invertData.
        /// </summary>
        public int CountLegacySprintToUpdate(bool invertData)
        {

            Version minVersion = new Version("10.5.68.4681");
            List<TestBase> speedTests;
            if (invertData)
            {
                using (ISession session = NHibernateHelper.GetSession())
                {                    
                    speedTests = session.QueryOver<TestBase>().List()
                        .Where(t => (t is SpeedTest) && t.ProtocolStep.Template.Condition.Id == (int)Condition.Sprint20M &&
                        t.ProtocolStep.Template.GetProperty("LegacyPhotocells").ToLower() == "true" &&
                        t.AppVersionV.CompareTo(minVersion) < 0).ToList();
                }
            }
            else
            {
                using (ISession session = NHibernateHelper.GetSession())
                {
                    speedTests = session.QueryOver<TestBase>().List()
                       .Where(t => (t is SpeedTest) && t.ProtocolStep.Template.Condition.Id == (int)Condition.Sprint20M &&
                       t.ProtocolStep.Template.GetProperty("LegacyPhotocells").ToLower() == "true").ToList();
                }
            }

            return speedTests.Count;
        }

        /// <summary>
        /// Counts every speed test whose condition id is the one RecalcLaserSprintTests filters on.
        /// </summary>
        public int CountLaserSprintToUpdate()
        {
            List<TestBase> speedTests;

            using (ISession session = NHibernateHelper.GetSession())
            {
                speedTests = session.QueryOver<TestBase>().List()
                    .Where(t => (t is SpeedTest) && t.ProtocolStep.Template.Condition.Id == (int)Condition.Sprint10M).ToList();
            }

            return speedTests.Count;
        }

        public void RecalcLaserSprintTests()
        {
            _abortLaserSprintRecalc = false;
            // GetAllTests supplies the candidate tests, and only those with condition id 37 are
            // recalculated.
            List<ITestBase> tests = GetAllTests<int>(RepAccessOptions.InclView, new List<int>(){9});
            List<TestBase> speedTests =
                tests.Where(t => t.ProtocolStep.Template.Condition.Id == (int)Condition.Sprint10M).Cast<TestBase>().ToList();
            int counter = 0;
            // All recalculations share one transaction on _session, so their changes are written
            // together by the Flush and Commit after the loop.
            using (ITransaction transaction = _session.BeginTransaction())
            {
                foreach (TestBase testBase in speedTests)
                {
                    // Returning here leaves the using block without Commit, so the transaction is
                    // disposed uncommitted.
                    if (_abortLaserSprintRecalc)
                    {
                        return;
                    }
                    
                    // A test that fails to recalculate is logged and skipped, so it does not stop
                    // the rest. It is still counted in the progress value.
                    try
                    {
                        testBase.Recalculate();
                        testBase.AppVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
                    }
                    catch (Exception ex)
                    {
                        IoC.Get<ILogger>().Warn(ex.Message);
                        IoC.Get<ILogger>().Warn("Was not able recalculate " + testBase.Description);
                    }
                    counter++;
                    IoC.Get<ILogger>().Info($"Completed test: {testBase.Description}, for person:{testBase.Person.FirstName} {testBase.Person.LastName}, taken at:{testBase.Taken}");
                    GenericMessage message = new GenericMessage(MessageActions.LaserSprintRecalcProgress, counter);
                    _eventAggregator.PublishOnUIThreadAsync(message);
                }
                _session.Flush();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Rebuilds the JUMPTESTRESULT table from an in-memory copy of all jump results,
        /// recomputing HcIndex as height over contact time for three jump conditions.
        /// </summary>
        public void RsiValueCorrection()
        {
            // All jump results are read into memory before anything is deleted, because the rows
            // are about to be removed and re-inserted from these objects.
            List<ITestResult> jumpTestResults;
            using (IStatelessSession session = NHibernateHelper.GetStatelessSession())
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    jumpTestResults = session.QueryOver<TestBase>().JoinQueryOver(t => t.ProtocolStep)
                        .JoinQueryOver(p => p.Template).JoinQueryOver(templ => (TestType)templ.TestType)
                        .Where(tt => tt.Id == (int)TypeOfTest.JumpTest).List<ITestBase>().ToList()
                        .SelectMany(t => t.Results).ToList();
                    transaction.Commit();
                }
                session.Close();
            }


            // With no jump results the method stops before the DELETE, so the table is never
            // emptied when there is nothing to restore.
            if (!jumpTestResults.Any())
            {
                return;
            }

            using (IStatelessSession session = NHibernateHelper.GetStatelessSession())
            {
                using (ITransaction transaction = session.BeginTransaction())
                {
                    // The whole table is cleared so every result can be written back with Insert.
                    // A stateless session does not track changes, so edited objects are not saved
                    // unless they are written explicitly.
                    string sql = "DELETE FROM JUMPTESTRESULT";
                    int affectedRows = session.CreateSQLQuery(sql).ExecuteUpdate();
                    foreach (JumpTestResult jumpTestResult in jumpTestResults.Cast<JumpTestResult>())
                    {
                        // Only these three jump conditions get a new HcIndex. Results of other
                        // conditions are inserted back with their values unchanged.
                        if (jumpTestResult.Test.ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.JumpKJ ||
                            jumpTestResult.Test.ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.JumpKSK ||
                            jumpTestResult.Test.ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.Cmj)
                        {
                            float heightm = jumpTestResult.Height;
                            // Example: Height 0.30 and ContactTime 200 give 200 / 1000 = 0.2, and
                            // an index of 0.30 / 0.2 = 1.5. A ContactTime of zero gives an
                            // infinite value rather than an exception, because this is float
                            // division.
                            float contactTimes = jumpTestResult.ContactTime / 1000f;
                            float rsi = heightm / contactTimes;
                            jumpTestResult.HcIndex = rsi;
                        }
                        // Every result is inserted, changed or not, and all inserts are committed
                        // together after the loop.
                        session.Insert(jumpTestResult);
                    }
                    transaction.Commit();
                }
                session.Close();
            }

        }
        
    }
}
