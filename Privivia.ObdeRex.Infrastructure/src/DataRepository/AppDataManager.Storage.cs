/*
 * Reads and writes the application's stored data through NHibernate. Raw SQL loads a test's
 * samples and its per-type result rows, saved templates are kept as steps of protocol 1, and
 * deletion sends tests, persons, templates and units through their related-object helpers before
 * removing them. Most methods work on the shared _session; the two loaders fall back to a
 * short-lived stateless session when it is null, while DbaseCleanUp opens its own session and
 * deletes tables in dependency order across several transactions. Bulk operations such as cleanup,
 * the step-detection conversion and recalculation end by publishing a reload message so the main
 * view refreshes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.Protocol;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Tools;
using FirebirdSql.Data.FirebirdClient;
using MoreLinq;
using NHibernate;
using Privivia.ObdeRex.Domain;


namespace Privivia.ObdeRex.Infrastructure.DataRepository
{
    public partial class AppDataManager : INotifyPropertyChanged, IAppDataManager, IHandle<MessageForDataRepository>
    {
        // Metod för att hämta testdata
        public List<ITestData> GetTestData(ITestBase test)
        {
            var testData = new List<ITestData>(); // För att undvika null

            // The test id is formatted straight into the SQL text, so for TestId 42 the query
            // reads SELECT * FROM TESTDATA WHERE TEST=42.
            string sql = $"SELECT * FROM TESTDATA WHERE TEST={test.TestId}";

            // The shared session is used when it exists; otherwise a stateless session is opened
            // just for this read and disposed afterwards, so the returned entities are not
            // attached to any session.
            if (_session != null)
            {
                var query = _session.CreateSQLQuery(sql);
                // AddEntity maps each returned row onto the TestData entity, which is what lets
                // List<TestData> hand back typed objects.
                query.AddEntity("TestData", typeof(TestData));

                // Använd IQuery<TestData>.List som returnerar en lista av TestData
                testData = query.List<TestData>().Cast<ITestData>().ToList();
            }
            else
            {
                using (var session = NHibernateHelper.GetStatelessSession())
                {
                    var query = session.CreateSQLQuery(sql);
                    query.AddEntity("TestData", typeof(TestData));

                    // Använd IQuery<TestData>.List som returnerar en lista av TestData
                    testData = query.List<TestData>().Cast<ITestData>().ToList();
                }
            }

            return testData;
        }


        // Metod för att hämta testresultat
        public List<ITestResult> GetTestResults(ITestBase test)
        {
            var testResults = new List<ITestResult>(); // För att undvika null

            // Kör alla Caliburn Micro-anrop och hämta data i UI-tråden
            Execute.OnUIThread(() =>
            {
                // The lock and the flag mark that a result read is in progress; the flag is set
                // inside the try and always cleared in finally, even when the read fails.
                lock (_gettingTestResults)
                {
                    try
                    {
                        _gettingTestResults = true; // Sätt flaggan till true

                        // A null test is rejected inside the outer try, so it is logged and turned
                        // into an empty list instead of reaching the caller.
                        if (test == null)
                        {
                            throw new ArgumentNullException(nameof(test));
                        }

                        // Förbered SQL-frågor baserat på test
                        var testType = test.GetType();
                        // The result entity is found by naming convention: a test class named
                        // JumpTest resolves to
                        // Privivia.ObdeRex.Domain.Entities.TestResults.JumpTestResult in the
                        // Privivia.ObdeRex.Domain assembly.
                        var testResultTypeName = $"Privivia.ObdeRex.Domain.Entities.TestResults.{testType.Name}Result, Privivia.ObdeRex.Domain";
                        var testResultType = Type.GetType(testResultTypeName);

                        // A test class without a matching result class stops here; the outer catch
                        // logs it and the method returns an empty list.
                        if (testResultType == null)
                        {
                            throw new InvalidOperationException($"Could not resolve result type: {testResultTypeName}");
                        }

                        // The table name follows the same convention in upper case, so JumpTest
                        // reads from JUMPTESTRESULT; only the test id goes in as a bound
                        // parameter.
                        var tableName = testType.Name.ToUpper() + "RESULT";
                        var sql = $"SELECT * FROM {tableName} WHERE TEST = :testId";

                        // Utför databasfrågan
                        try
                        {
                            if (_session != null)
                            {
                                var query = _session.CreateSQLQuery(sql);
                                // Registering the resolved type lets NHibernate build the right
                                // result class, and OfType keeps only rows that implement
                                // ITestResult.
                                query.AddEntity(testResultType);
                                query.SetParameter("testId", test.TestId);

                                // Använd query.List() utan typparameter och kasta resultatet manuellt
                                testResults = query.List().OfType<ITestResult>().ToList();
                            }
                            else
                            {
                                using (var session = NHibernateHelper.GetStatelessSession())
                                {
                                    var query = session.CreateSQLQuery(sql);
                                    query.AddEntity(testResultType);
                                    query.SetParameter("testId", test.TestId);

                                    // Använd query.List() utan typparameter och kasta resultatet manuellt
                                    testResults = query.List().OfType<ITestResult>().ToList();
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // Query failures are logged with the test id and rethrown, so the
                            // outer handler logs them a second time and replaces the result with
                            // an empty list.
                            var logger = IoC.Get<ILogger>(); // Använd Caliburn för att få loggern
                            logger.Error($"Error getting test results for test {test.TestId}", ex);
                            throw; // Kasta om undantaget efter loggning
                        }
                    }
                    catch (Exception ex)
                    {
                        var logger = IoC.Get<ILogger>(); // Använd Caliburn för att få loggern
                        logger.Error($"Error in GetTestResults method for test {test?.TestId}", ex);
                        testResults = new List<ITestResult>(); // Säkerställ att metoden alltid returnerar ett värde
                    }
                    finally
                    {
                        _gettingTestResults = false; // Återställ flaggan
                    }
                }
            });

            // The list is read after the Execute.OnUIThread call returns, so the caller gets
            // whatever the UI-thread action assigned, which is an empty list after any failure.
            return testResults;
        }


        /// <summary>
        /// Saves a template and makes sure protocol 1 holds a step that points to it. A new
        /// template (TemplateId 0) is persisted first so it has an id before the step references
        /// it; an existing one is persisted after the protocol. Nothing happens when protocols are
        /// not loaded.
        /// </summary>
        public void TemplateSave(ITemplate newTemplate)
        {
            if (_protocols == null) return;

            bool t1MustBePersisted = false;
            if (newTemplate.TemplateId == 0)
            {
                Persist(newTemplate);
                t1MustBePersisted = true;
            }
            IProtocol p = null;
            p = _protocols.FirstOrDefault(t => t.ProtocolId == 1);

            // A step is added only when no step of protocol 1 already references this template, so
            // saving twice does not create a second step. Steps that are not template steps
            // reference no template and are passed over.
            if (p.Steps.OfType<TemplateProtocolStep>().All(t => t.Template != newTemplate))
            {
                // The step class is created by reflection from the TypeName stored on step type 1,
                // through its constructor that takes a ProtocolStepType.
                var st = GetProtocolStepType(1); var pds = (ProtocolStep)Type.GetType 
                       (st.TypeName).GetConstructor(new[] { typeof(ProtocolStepType) }).Invoke
                         (new object[] { st });

                pds.Protocol = p;
                // The new step goes after the highest position: with positions 1, 2 and 5 it gets
                // 6, and the first step of an empty protocol gets 1.
                pds.Position = p.Steps.Count == 0 ? 1 : p.Steps.Select(s => s.Position).Max() + 1;
                // Fake a template protocol step
                (pds as TemplateProtocolStep).Template = newTemplate;
                // The protocol step should contain name and stuff
                pds.Name = newTemplate.Name;
                pds.SubName = newTemplate.SubName;
                pds.Description = newTemplate.Description;

                p.Steps.Add(pds);
            }
            // Every step in any protocol that already references the template gets its name,
            // sub-name and description refreshed, so a rename also reaches existing steps.
            foreach (var tpds in _protocols.SelectMany(t => t.Steps).OfType<TemplateProtocolStep>().
                     Where(t => t.Template != null && t.Template == newTemplate))
            {
                tpds.Name = newTemplate.Name;
                tpds.SubName = newTemplate.SubName;
                tpds.Description = newTemplate.Description;
            }
            // The protocol is persisted on every call, even when no step was added.
            Persist(p);

            // t1MustBePersisted is true only for a template that started with id 0 and was already
            // persisted above, so this branch saves only templates that existed before the call.
            if (newTemplate.TemplateId != 0 & !t1MustBePersisted)
            {
                Persist(newTemplate);
            }

        }

        /// <summary>
        /// Only raises the flag that the legacy sprint update checks; it neither waits for nor
        /// undoes work already done.
        /// </summary>
        public void AbortSprintLegacyUpdate()
        {
            _abortSprintLegUpdate = true;
        }

        /// <summary>
        /// Same pattern for the laser sprint recalculation: only the abort flag is set.
        /// </summary>
        public void AbortLaserSprintRecalc()
        {
            _abortLaserSprintRecalc = true;
        }

        /// <summary>
        /// Wipes user data with raw DELETE statements, dependent rows first: results and samples,
        /// then tests, then graphs and units, then templates and media, then protocols. Each group
        /// commits in its own transaction, so a failure in a later group leaves earlier groups
        /// already deleted. Rows with SYSTEM = 1 and template group 1 are kept.
        /// </summary>
        public void DbaseCleanUp()
        {
            var tablesToClean = new[] {
                "ADVANCEDTESTRESULT",
                "DYNAMICSTRENGTHTESTRESULT",
                "GAITPHASESTESTRESULT",
                "ISOMETRICSTRENGTHTESTRESULT",
                "JOINTFLEXIBILITYTESTRESULT",
                "JUMPTESTRESULT",
                "MANUALTESTRESULT",
                "POLINGTESTRESULT",
                "POSTURALSWAYTESTRESULT",
                "RUNNINGECONOMYTESTRESULT",
                "SPEEDTESTRESULT",
                "TAPPINGTESTRESULT",
                "TESTDATA"
            };

            // A separate full session is opened here instead of the shared _session, and it is
            // closed before the reload message goes out.
            using (var session = NHibernateHelper.GetSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    foreach (var table in tablesToClean)
                    {
                        var sql = string.Format("DELETE FROM {0};", table);
                        session.CreateSQLQuery(sql).ExecuteUpdate();
                    }
                    transaction.Commit();
                }

                // Test is quoted because its name is stored case-sensitive; tests go only after
                // all their result and sample rows are gone.
                using (var transaction = session.BeginTransaction())
                {
                    var sql = string.Format("DELETE FROM \"Test\";");
                    session.CreateSQLQuery(sql).ExecuteUpdate();
                    transaction.Commit();
                }

                tablesToClean = new[] {
                    "DATAGRAPH",
                    "EMGNORMALIZATION",
                    "UNITPROPERTY",
                    "TEMPLATEUNIT"
                };

                using (var transaction = session.BeginTransaction())
                {
                    foreach (var table in tablesToClean)
                    {
                        string sql;
                        // Template units are removed in two statements: first those whose template
                        // is not a system template, then those with no template at all, so units
                        // of system templates remain.
                        if (table == "TEMPLATEUNIT")
                        {
                            sql = string.Format("DELETE FROM {0} T1 WHERE EXISTS(SELECT TEMPLATEID FROM TEMPLATE WHERE TEMPLATEID = T1.\"Template\" AND SYSTEM != 1);", table);
                            session.CreateSQLQuery(sql).ExecuteUpdate();
                            sql = string.Format("DELETE FROM {0} T1 WHERE T1.\"Template\" IS NULL;", table);
                        }
                        else
                            sql = string.Format("DELETE FROM {0};", table);

                        session.CreateSQLQuery(sql).ExecuteUpdate();

                   }
                    transaction.Commit();
                }

                tablesToClean = new[] {
                    "COMBINEDTEMPLATEUNIT",
                    "DSTPOSITION",
                    "MANUALTESTPROPERTY",
                    "\"Media\"",
                    "\"NoiseLevel\"",
                    "TEMPLATE_TEMPLATEGROUP",
                    "\"TemplateProtocolStep\"",
                    "TEMPLATE",
                    "TEMPLATEGROUP",
                    "UNIT"
                };

                using (var transaction = session.BeginTransaction())
                {
                    foreach (var table in tablesToClean)
                    {
                        string sql;
                        // Template group 1 and its template links are kept, as are system
                        // templates, so the built-in setup survives the cleanup.
                        if (table == "TEMPLATEGROUP")
                        {
                            sql = string.Format("DELETE FROM {0} WHERE TEMPLATEGROUPID != 1;", table);
                        }
                        else if (table == "TEMPLATE_TEMPLATEGROUP")
                        {
                            sql = string.Format("DELETE FROM {0} WHERE TEMPLATEGROUP != 1;", table);
                        }
                        else if (table == "TEMPLATE")
                        {
                            sql = string.Format("DELETE FROM {0} WHERE SYSTEM != 1;", table);
                        }
                        else
                            sql = string.Format("DELETE FROM {0};", table);
                        session.CreateSQLQuery(sql).ExecuteUpdate();
                   }
                    transaction.Commit();
                }

                tablesToClean = new[] {
                    "TESTPARAMETER",
                    "\"ProtocolStep\"",
                    "PERSONPROTOCOL",
                    "PROTOCOL_PROTOCOLGROUP",
                    "PROTOCOLGROUP",
                    "PROTOCOL"
                };

                using (var transaction = session.BeginTransaction())
                {
                    foreach (var table in tablesToClean)
                    {
                        string sql;
                        // Only non-system protocols are deleted; parameters, steps, person links
                        // and groups were already cleared in full earlier in this loop.
                        if (table == "PROTOCOL")
                        {
                            sql = string.Format("DELETE FROM {0} WHERE SYSTEM != 1;", table);
                        }
                        else
                        {
                            sql = string.Format("DELETE FROM {0};", table);
                        }
                        session.CreateSQLQuery(sql).ExecuteUpdate();
                    }
                    transaction.Commit();
                }

                session.Close();
            }

            // The main view is told to reload because the data it shows was just deleted.
            var msg = new MessageForMainView(MessageActions.reload);
            IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(msg);
        }

        /// <summary>
        /// Converts templates with condition 37 to a two-foot setup: when a template has at least
        /// two non-primary units of MSE type 4 whose names contain Left and Right, they become the
        /// primary system units Left foot and Right foot, the contact grid is switched off, and the
        /// template's tests are recalculated.
        /// </summary>
        public void ConvertToStepDetectionSprint()
        {
            foreach (var t in _templates.Where(t => t.Condition.Id == (int)Condition.Sprint10M).ToList())
            {
                var umus = t.UnitTypes.Where(ut => ut is TemplateUnit).Cast<TemplateUnit>().ToList();
                var modified = false;

                TemplateUnit left = null;
                TemplateUnit right = null;

                // At least two candidates are required; a template with only one, or without both
                // a Left and a Right name, is left unchanged.
                var imus = umus.Where(ut => !ut.IsPrimary && ut.UnitTypeMseId == (int)UnitTypes.ImuSensor).ToList();

                if (imus.Any() && imus.Count >= 2)
                {
                    if (imus.Select(imu => imu.Name).Any(name => name.Contains("Left")))
                    {
                        // The first matching name in list order wins, so of units named Left shank
                        // and Left foot, whichever comes first becomes the left foot.
                        left = imus.First(imu => imu.Name.Contains("Left"));
                        if (imus.Select(imu => imu.Name).Any(name => name.Contains("Right")))
                        {
                            right = imus.First(imu => imu.Name.Contains("Right"));
                            modified = true;
                        }
                    }
                }
                
                if (modified)
                {
                    left.Name = "Left foot";
                    left.IsPrimary = true;
                    left.System = true;
                    left.Side = BodySide.Left;
                    right.Name = "Right foot";
                    right.IsPrimary = true;
                    right.System = true;
                    right.Side = BodySide.Right;
                    t.SetProperty("ContactGridInUse", "false");
                    Persist(t);

                    // Only tests of this one template are read, and each is recalculated once with
                    // a null argument.
                    var repAccessControlOptions = RepAccessOptions.ReadTests;
                    var ts = new List<ITemplate> { t };
                    var testsToRecalcifNeeded = GetAllTests<ITemplate>(repAccessControlOptions, ts);
                    foreach (var test in testsToRecalcifNeeded)
                    {
                        test.Recalculate(null);
                    }
                }
            }

            var msg = new MessageForMainView(MessageActions.reload);
            IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(msg);
        }

        /// <summary>
        /// Recalculates every stored result of tests whose template condition is 1 or 2. Any
        /// exception ends the whole run and is logged as a warning, and the reload message is sent
        /// either way.
        /// </summary>
        public void RecalcDsTests()
        {
            var templates = _templates.Where(t => t.Condition.Id == 2 ||
                                                  t.Condition.Id == 1)
                .ToList();
            try
            {
                foreach (var t in templates)
                {
                    var repAccessControlOptions = RepAccessOptions.ReadTests;
                    var ts = new List<ITemplate> { t };
                    var testsToRecalcifNeeded = GetAllTests<ITemplate>(repAccessControlOptions, ts);
                    foreach (var test in testsToRecalcifNeeded)
                    {
                        // Each result is recalculated on its own, so a test with three results
                        // gets three Recalculate calls.
                        foreach (var testResult in test.Results)
                        {
                            test.Recalculate(testResult);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                IoC.Get<ILogger>().Warn(e.Message ?? "");
            }
            var msg = new MessageForMainView(MessageActions.reload);
            IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(msg);
        }

        /// <summary>
        /// Reports whether any stored test uses the given protocol step, by counting matching tests
        /// on the shared session inside a short transaction.
        /// </summary>
        public bool ProtocolUsed(IProtocolStep protocolStep)
        {
            bool result = false;
            using (ITransaction existingFilesTransaction = _session.BeginTransaction())
            {
                result = _session.QueryOver<TestBase>().Where(t => t.ProtocolStep.ProtocolStepId == protocolStep.ProtocolStepId).RowCount() > 0;
                existingFilesTransaction.Commit();
            }
            return result;
        }

        /// <summary>
        /// Objects the session already tracks go through SaveOrUpdate; untracked ones are passed to
        /// Save, which NHibernate treats as a new insert.
        /// </summary>
        public void SaveOrUpdate<T>(T saveObject)
        {
            if (_session.Contains(saveObject))
                _session.SaveOrUpdate(saveObject);
            else
                _session.Save(saveObject);
        }

        // Used by TestData with CacheNone
        public void Restore<T>(T restoreObject)
        {
            // Reloads the object's state from the database, dropping unsaved changes, but only
            // when the shared session tracks it; otherwise nothing happens.
            if (_session.Contains(restoreObject))
            {
                _session.Refresh(restoreObject);
            }
        }

        public void Merge<T>(T objectToMerge)
        {
            // The argument is cast with as, so only an MlSettings instance reaches Merge as
            // itself; any other type is passed on as null.
            _session.Merge(objectToMerge as MlSettings);
        }

        /// <summary>
        /// Deletes an object according to its kind: tests, persons, templates and units first have
        /// their related records handled by dedicated helpers, anything else is deleted directly.
        /// On an exception the transaction is rolled back as its using block ends and the message is logged as fatal;
        /// the same object is returned whether or not the delete succeeded.
        /// </summary>
        public T Delete<T>(T objectToDelete)
        {
            ITransaction transaction = null;

            try
            {
                if (objectToDelete is ITestBase)
                {
                    var testToDelete = (ITestBase)(object)objectToDelete;

                    using (transaction = _session.BeginTransaction())
                    {
                        // Related records go in the same transaction as the test, so both commit
                        // or neither does; related objects are updated only after the commit.
                        DeleteTestRelatedObjects(testToDelete);
                        _session.Delete(objectToDelete);
                        transaction.Commit();
                    }

                    UpdateTestRelatedObjects(testToDelete);
                }
                else if (objectToDelete is IPerson)
                {
                    var personToDelete = (IPerson)(object)objectToDelete;
                    // For a person the related-object cleanup runs before, and outside, the delete
                    // transaction.
                    DeletePersonRelatedObjects(personToDelete);

                    using (transaction = _session.BeginTransaction())
                    {
                        _session.Delete(objectToDelete);
                        
                        transaction.Commit();
                    }
                }
                else if (objectToDelete is ITemplate)
                {
                    var template = (ITemplate)(object)objectToDelete;
                    DeleteTemplateRelatedObjects(template);

                    using (transaction = _session.BeginTransaction())
                    {
                        _session.Delete(objectToDelete);
                        transaction.Commit();
                    }

                    // A deleted template is also dropped from the in-memory template list and
                    // marked Removed, so holders of the reference can see it is gone.
                    if (_templates.Contains(template))
                    {
                        _templates.Remove(template);
                        template.Removed = true;
                    }
                }
                else if (objectToDelete is IUnit)
                {
                    // Enrollment is blocked while the unit's related objects are removed and the
                    // unit is unloaded, and released after both have run.
                    BlockUnblockEnroll(true);
                    var unit = (IUnit)(object)objectToDelete;
                    DeleteUnitRelatedObjects(unit);
                    Unload(objectToDelete);
                    BlockUnblockEnroll(false);
                }
                else
                {
                    using (transaction = _session.BeginTransaction())
                    {
                        _session.Delete(objectToDelete);
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // The using block has already disposed (and so rolled back) the transaction.
                // Log exception
                IoC.Get<ILogger>().Fatal(ex.Message);
            }

            return objectToDelete; // Return the deleted object
        }


        /// <summary>
        /// Deletes all given objects in one transaction so they commit together; an empty list just
        /// commits an empty transaction.
        /// </summary>
        public void DeleteMany<T>(List<T> objectsToDelete)
        {
            using (ITransaction transaction = _session.BeginTransaction())
            {
                foreach (T obj in objectsToDelete)
                {
                    _session.Delete(obj);
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Reads all test type groups on the shared session inside a transaction and copies them
        /// into a new list.
        /// </summary>
        public List<ITestTypeGroup> GetTestTypeGroups()
        {
            List<ITestTypeGroup> ttgroups = new List<ITestTypeGroup>();
            using (ITransaction transaction = _session.BeginTransaction())
            {
                ttgroups = new List<ITestTypeGroup>(_session.QueryOver<TestTypeGroup>().List<ITestTypeGroup>());
                transaction.Commit();
            }
            return ttgroups;
        }

        /// <summary>
        /// Returns the first test type with the given id, or null when none exists.
        /// </summary>
        public ITestType GetTestType(int testTypeId)
        {
            ITestType tt = null;
            var tts = _session.QueryOver<TestType>().Where(t => t.Id == testTypeId).List();
            if (tts.Any())
            {
                tt = tts.FirstOrDefault();
            }
            return tt;
        }
    }
}
