/*
 * Acts as the application's data gateway over one shared NHibernate session held in _session. It
 * reads test types, conditions and settings, answers whether tests exist for a template, protocol
 * or person, and runs one-off data repairs. ReinitializeSession and CloseAndClear clear the
 * in-memory collections and loaded flags. ReinitializeSession also closes the session and its
 * factory, opens a new session and reloads everything, with network enrollment blocked in between.
 * The repair methods work through the shared session, a separately opened session, or raw Firebird
 * commands on their own connections.
 */
using System.ComponentModel;
using System.Data;
using System.Reflection;
using NHibernate.Linq;

namespace Privivia.ObdeRex.Infrastructure.DataRepository
{
    using Caliburn.Micro;
    using Domain.Entities.Common;
    using Domain.Entities.Enums;
    using Domain.Entities.Messages;
    using Domain.Entities.Protocol;
    using Domain.Entities.Template;
    using Domain.Entities.Tests;
    using Domain.Entities.TestResults;
    using Domain.Entities.Units;
    using Domain.Entities.System;
    using Domain.Interfaces.Messages;
    using Domain.Interfaces.Person;
    using Domain.Interfaces.Protocol;
    using Domain.Interfaces.Repository;
    using Domain.Interfaces.Shared;
    using Domain.Interfaces.Template;
    using Domain.Interfaces.Tests;
    using Domain.Interfaces.Units;
    using Domain.Services.Tools;
    using FirebirdSql.Data.FirebirdClient;
    using NHibernate;
    using NHibernate.Criterion;
    using NHibernate.Proxy;
    using NHibernate.Util;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using ILogger = Castle.Core.Logging.ILogger;

    public partial class AppDataManager: IAppDataManager, INotifyPropertyChanged, IHandle<MessageForDataRepository>
    {
        #region Server Communication
        /// <summary>
        /// Get all testtype sets in Io.
        /// </summary>
        /// <returns>Returns list of TestTypes.</returns>
        public List<ITestType> GetAllTestTypes()
        {
            // Starts as an empty list so callers always get a non-null result, even when the table
            // holds no rows.
            List<ITestType> uRet = new List<ITestType>();

            // Reads every TestType row through the shared session, so _session must already be
            // open or this throws.
            var ttList = _session.QueryOver<TestType>().List();
            // The loaded rows are copied into a new list typed by the interface only when at least
            // one exists.
            if (ttList.Any()) uRet = new List<ITestType>(ttList);

            return uRet;
        }
        
        /// <summary>
        /// Get a specific testcondition from IO database.
        /// </summary>
        /// <param name="testConditionId">The unique ID of the testcondition.</param>
        /// <returns>Returns an TestCondition.</returns>
        public ITestCondition GetTestCondition(int testConditionId)
        {
            ITestCondition uRet = null;

            // Filters on Id; the method returns null when no condition matches and the first row
            // if several do.
            IList<TestCondition> testConditionList = _session.QueryOver<TestCondition>().Where(t => t.Id == testConditionId).List();
            if (testConditionList.Any())
            {
                uRet = testConditionList.FirstOrDefault();
            }

            return uRet;
        }
        #endregion

        #region Public Methods
        public async Task ReinitializeSession()
        {
            // The whole sequence runs on a thread-pool thread, and the returned task completes
            // only after every step below, including the reload and the unblock.
            await Task.Run(async () =>
            {
                // Communication is blocked before anything is cleared and unblocked only at the
                // end, so enrollment stays switched off while collections are empty and the
                // session is being replaced.
                await BlockCommunication();
                ClearAllCollections();
                ResetAppManagerStates();

                // The old session is cleared and closed before the factory is closed, so no open
                // session outlives the factory that made it; a null session is skipped.
                if (_session != null)
                {
                    _session.Clear();
                    _session.Close();
                    _session = null;
                }
                NHibernateHelper.CloseSessionFactory();
                // Awaited, so the group reload events and retrieval calls below run only after the
                // new session is open.
                await OpenNewSession(true);
                ReloadPeopleGroups?.Invoke(this, EventArgs.Empty);
                ReloadProtocolGroups?.Invoke(this, EventArgs.Empty);
                ReloadTemplateGroups?.Invoke(this, EventArgs.Empty);
                RetrieveAllPeople();
                RetrieveAllTests();
                RetrieveAllProtocols();
                UpdateProtocols();
                // The main view is told to refresh only after people, tests and protocols have
                // been retrieved and protocols updated.
                IMessage message = new MessageForMainView(MessageActions.SendPropertyChanged);
                await EventAggregatorExtensions.PublishOnUIThreadAsync(_eventAggregator, message);
                await UnblockCommunication();
                IoC.Get<INetProxy>().WhoAreYou(-1);

                return;
            });
        }
        /// <summary>
        /// Opens a session without the reset steps of ReinitializeSession, leaving collections and
        /// loaded flags as they are.
        /// </summary>
        public async Task OpenSession()
        {
            await OpenNewSession(true);

            return;
        }
        public void FlushTheSession()
        {
            // Does nothing when no session is open.
            _session?.Flush();
        }

        public void Unload<T>(T objectToUnload)
        {
            // Detaches the object from the shared session so later flushes no longer track it. Any
            // exception, including one from a null _session, is swallowed and the call simply
            // returns.
            try
            {
                _session.Evict(objectToUnload);
            }
            catch (Exception)
            {

            }
        }
        public void CloseSession()
        {
            // Logs at warning level on entry and again on the outcome; a second call finds
            // _session null and only logs that.
            IoC.Get<ILogger>().Warn("[AppDataManager] - Closing session.");
            if (_session != null)
            {
                IoC.Get<ILogger>().Warn("[AppDataManager] - Session closed.");
                // Clear drops every tracked entity without flushing, so unsaved changes are
                // discarded before the session closes.
                _session.Clear();
                _session.Close();
                _session = null;
                return;
            }

            IoC.Get<ILogger>().Warn("[AppDataManager] - Session is NULL.");
        }

        public void CheckCollection(AppSections collection)
        {
            // Re-raises the loaded event only for a section whose data is already loaded. A
            // section still loading gets nothing here, and other AppSections values are ignored.
            switch (collection)
            {
                case AppSections.People:
                    if (_peopleLoaded)
                    {
                        this.OnPeopleListLoaded();
                    }
                    break;
                case AppSections.Protocols:
                    if (_protocolsLoaded)
                    {
                        this.OnProtocolsListLoaded();
                    }
                    break;
                case AppSections.Tests:
                    if (_testsLoaded)
                    {
                        this.OnTestsListLoaded();
                    }
                    break;
            }
        }
        public MlSettings GetSettings()
        {
            MlSettings uSettings = null;
            // Returns null when no session is open.
            if (_session != null)
            {
                // Load returns a proxy for Id 1 without querying at once; if that row is missing,
                // NHibernate throws only when the proxy is first used.
                uSettings = _session.Load<MlSettings>(1);
            }

            return uSettings;
        }

        public bool HasAnyTests(Selections selection, int id = 0, int personId = 0)
        {
            // Stays false for any selection not handled below.
            bool uRet = false;

            switch (selection)
            {
                case Selections.Template:
                    // Counts tests whose protocol step belongs to the template with TemplateId
                    // equal to id; personId plays no part in this branch.
                    var templ = _session.QueryOver<TestBase>()
                        .JoinQueryOver<TemplateProtocolStep>(t => t.ProtocolStep)
                        .JoinQueryOver<ITemplate>(p => p.Template).Where(templ => templ.TemplateId == id).RowCount();
                    if (templ > 0) uRet = true;
                    break;
                case Selections.Protocol:
                    // Protocols is searched in memory, so id must match a loaded protocol because
                    // First throws otherwise. Each step is counted separately, and the loop stops
                    // at the first step that has tests.
                    foreach (IProtocolStep step in (Protocols.First(t=>t.ProtocolId == id).Steps))
                    {
                        var proto = _session.QueryOver<TestBase>().Where(tb => tb.ProtocolStep.ProtocolStepId == step.ProtocolStepId).RowCount();
                        if (proto > 0)
                        {
                            uRet = true;
                            break;
                        }
                    }
                    break;
                case Selections.Person:
                    // The count is retried once if it fails with a message containing the
                    // shared-collection text. Any other exception, or a second failure, is
                    // not caught.
                    int perRes;
                    try
                    {
                        // Tests with no person are excluded before their PersonId is compared.
                        perRes = _session.QueryOver<TestBase>().Where(t => t.Person != null && t.Person.PersonId == personId).RowCount();
                    }
                    catch (Exception e) when (e.Message.Contains("Found shared references to a collection"))
                    {
                        perRes = _session.QueryOver<TestBase>().Where(t => t.Person != null && t.Person.PersonId == personId).RowCount();
                    }
                    if (perRes > 0) uRet = true;
                    break;
            }

            return uRet;
        }

        #endregion

        #region Private methods
        private async Task BlockCommunication()
        {
            // The flag is cleared first, then the network proxy is disconnected and the socket is
            // told enrollment is off. UnblockCommunication restores only the flag and the message,
            // not the connection.
            _canEnroll = false;
            IoC.Get<INetProxy>().Disconnect(true, null, true);

            IMessage message = new MessageForMlSocket(MessageActions.ServerCanEnroll, false);
            await EventAggregatorExtensions.PublishOnUIThreadAsync(_eventAggregator, message);
        }

        private async Task UnblockCommunication()
        {
            _canEnroll = true;

            // Publishes the flag itself, which is always true at this point.
            IMessage message = new MessageForMlSocket(MessageActions.ServerCanEnroll, _canEnroll);
            await EventAggregatorExtensions.PublishOnUIThreadAsync(_eventAggregator, message);
        }
       
        #endregion

        #region Search and Replace
        public void CloseAndClear()
        {
            // Resets the same collections, states and group events as ReinitializeSession, but
            // keeps the current session open and reloads no data.
            this.ClearAllCollections();
            this.ResetAppManagerStates();
            ReloadPeopleGroups?.Invoke(this, new EventArgs());
            ReloadProtocolGroups?.Invoke(this, new EventArgs());
            ReloadTemplateGroups?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Tries to 'unproxy' the nhibernate proxy.
        /// </summary>
        /// <typeparam name="T">T in this case should always be a Template.</typeparam>
        /// <param name="obj">The Template as a 'proxy'.</param>
        /// <remarks>Used when trying to save changed template.</remarks>
        /// <returns>A real T instance.</returns>
        public T UnProxy<T>(object obj)
        {
            // Only proxies are replaced; any other object is returned unchanged, cast to T.
            if (obj is INHibernateProxy)
            {
                // The cast assumes the proxy is for a Template and throws for any other entity.
                var templ = (Domain.Entities.Template.Template) obj;

                // Fetched by TemplateId, then Initialize forces the load and Evict detaches the
                // result, so the returned Template is loaded and no longer tracked by the shared
                // session.
                var result = _session.Get<Domain.Entities.Template.Template>(templ.TemplateId);
                NHibernateUtil.Initialize(result);
                _session.Evict(result);

                obj = result;
            }

            return (T)obj;
        }

        /// <summary>
        /// This method is used to fix the Sprint test which has ContactGrid in use (and thus the recorder uses the Contact Grid as measurement)
        /// </summary>
        public void UpdateSprintStepDetectionUnits()
        {
            // The in-memory collections are cleared and the current session is closed and disposed
            // before a separate session is opened for the repair.
            this.ClearAllCollections();
            if (_session != null)
            {
                _session.Close();
                _session.Dispose();
                _session = null;
            }

            // .Result blocks the calling thread until the new session is open. This session and
            // its transaction are disposed when the block ends, so every change below is written
            // by the single Commit.
            using (var session = OpenNewSession(false).Result)
            using (var transaction = session.BeginTransaction())
            {
                IList<Domain.Entities.Template.Template> templates = session.QueryOver<Domain.Entities.Template.Template>().List();
                // Nothing is changed unless at least one template has the Sprint condition code;
                // otherwise the empty transaction is still committed.
                if (templates.Any(a => a.Condition.TestConditionId == TestConditionCode.Sprint))
                {
                    // Candidates are picked by a fixed set of condition Ids, not by the Sprint
                    // code tested above; leading zeros are plain decimal in C#, so 027 is 27.
                    var templatesToFix = templates.Where(a => a.Condition.Id == 027 || a.Condition.Id == 037 || a.Condition.Id == 040 || a.Condition.Id == 041 || a.Condition.Id == 042 || a.Condition.Id == 043).ToList();
                    foreach (var template in templatesToFix)
                    {
                        // The start-mode step below is nested inside this parse. A template whose
                        // ContactGridInUse is missing or not a bool gets no changes, but it is
                        // still passed to SaveOrUpdate.
                        if (bool.TryParse(template.GetProperty("ContactGridInUse"), out bool gridInuse))
                        {
                            if (gridInuse)
                            {
                                // This runs before the start-mode switch, so a unit marked here as
                                // step detection is excluded from the start-trigger searches,
                                // which require !IsStepDetection. For example, in
                                // StartDetectionMode with the grid in use, the primary MseId 7
                                // unit becomes step detection and a new MseId 7 start-trigger unit
                                // is created.
                                ITemplateUnit tempUnit = template.UnitTypes.FirstOrDefault(a => a.IsPrimary && a.UnitType.MseId == 7);
                                if (tempUnit != null)
                                {
                                    tempUnit.Name = "Step Detection";
                                    tempUnit.IsStepDetection = true;
                                    tempUnit.CanBeIgnored = true;
                                }
                            }
                            if (Enum.TryParse(template.GetProperty("StartMode"), out StartModes mode))
                            {
                                // Each mode group looks for a primary, non-step-detection unit of
                                // one MseId and makes it the start trigger. If none exists, a
                                // hidden primary start-trigger unit of that type is created and
                                // added. Modes not listed leave the template's units unchanged.
                                switch (mode)
                                {
                                    case StartModes.ContactGridMode:
                                    case StartModes.ContactGridVoiceMode:
                                        ITemplateUnit touch1 = template.UnitTypes.FirstOrDefault(a => a.IsPrimary && !a.IsStepDetection && a.UnitType.MseId == 13);
                                        if (touch1 != null)
                                        {
                                            touch1.Name = "Start trigger";
                                            touch1.IsStartTrigger = true;
                                        }
                                        else
                                        {
                                            // The unit type is looked up by MseId through
                                            // NHibernateHelper.FindFirst, with the value passed as
                                            // a byte.
                                            var touch1Exp = Restrictions.Eq("MseId", (byte)13);
                                            var touch1UnitType = NHibernateHelper.FindFirst<UnitType>(null, touch1Exp);
                                            var newStartUnit = new TemplateUnit()
                                            {
                                                Name = "Start trigger",
                                                IsPrimary = true,
                                                Template = template,
                                                UnitType = touch1UnitType,
                                                IsVisible = false,
                                                IsStartTrigger = true,
                                            };
                                            // The new unit's settings are stored as string
                                            // properties: index 1, zero cell distance, and neither
                                            // adjustable nor removable.
                                            newStartUnit.SetProperty("Index", "1");
                                            newStartUnit.SetProperty("CellDistance", "0");
                                            newStartUnit.SetProperty("IsAdjustable", "false");
                                            newStartUnit.SetProperty("IsRemovable", "false");
                                            int newColor = -16737769;
                                            // Every start-trigger unit created in this method gets
                                            // this same color value.
                                            newStartUnit.UpdateColor(newColor);
                                            template.AddTemplateUnit(newStartUnit);
                                        }
                                        break;
                                    case StartModes.StartDetectionMode:
                                    case StartModes.StartDetectionVoiceMode:
                                        // Same handling as the grid branch, but it searches for
                                        // and creates a unit with MseId 7.
                                        ITemplateUnit rfid = template.UnitTypes.FirstOrDefault(a => a.IsPrimary && !a.IsStepDetection && a.UnitType.MseId == 7);
                                        if (rfid != null)
                                        {
                                            rfid.Name = "Start trigger";
                                            rfid.IsStartTrigger = true;
                                        }
                                        else
                                        {
                                            var rfidExp = Restrictions.Eq("MseId", (byte)7);
                                            var rfidUnitType = NHibernateHelper.FindFirst<UnitType>(null, rfidExp);
                                            var newStartUnit = new TemplateUnit()
                                            {
                                                Name = "Start trigger",
                                                IsPrimary = true,
                                                Template = template,
                                                UnitType = rfidUnitType,
                                                IsVisible = false,
                                                IsStartTrigger = true,
                                            };
                                            newStartUnit.SetProperty("Index", "1");
                                            newStartUnit.SetProperty("CellDistance", "0");
                                            newStartUnit.SetProperty("IsAdjustable", "false");
                                            newStartUnit.SetProperty("IsRemovable", "false");
                                            int newColor = -16737769;
                                            newStartUnit.UpdateColor(newColor);
                                            template.AddTemplateUnit(newStartUnit);
                                        }
                                        break;
                                    case StartModes.ExternalSwitchMode:
                                    case StartModes.ExternalSwitchVoiceMode:
                                    case StartModes.StartByLapMode:
                                        // The external-switch and lap modes use MseId 15 instead.
                                        ITemplateUnit contactGrid = template.UnitTypes.FirstOrDefault(a => a.IsPrimary && !a.IsStepDetection && a.UnitType.MseId == 15);
                                        if (contactGrid != null)
                                        {
                                            contactGrid.Name = "Start trigger";
                                            contactGrid.IsStartTrigger = true;
                                        }
                                        else
                                        {
                                            var contactGridExp = Restrictions.Eq("MseId", (byte)15);
                                            var contactGridUnitType = NHibernateHelper.FindFirst<UnitType>(null, contactGridExp);
                                            var newStartUnit = new TemplateUnit()
                                            {
                                                Name = "Start trigger",
                                                IsPrimary = true,
                                                Template = template,
                                                UnitType = contactGridUnitType,
                                                IsVisible = false,
                                                IsStartTrigger = true,
                                            };
                                            // Unlike the other two branches, this unit gets
                                            // StarterMode and StarterVolume properties instead of
                                            // Index, CellDistance and the adjustable and removable
                                            // flags.
                                            newStartUnit.SetProperty("StarterMode", "1");
                                            newStartUnit.SetProperty("StarterVolume", "15");
                                            int newColor = -16737769;
                                            newStartUnit.UpdateColor(newColor);
                                            template.AddTemplateUnit(newStartUnit);
                                        }
                                        break;
                                }

                            }
                        }
                        // Every candidate template is saved, whether changed or not; nothing
                        // reaches the database before the Commit below.
                        session.SaveOrUpdate(template);
                    }
                }
                transaction.Commit();
            }
        }

        public void UpdateShuttleTestResults()
        {
            // Falls back to a session from NHibernateHelper when none is open, and keeps it as the
            // shared session.
            if (_session == null) _session = NHibernateHelper.GetSession();
            // Selects every test whose protocol step's template has Condition.Id 29.
            IList<ITestBase> list = _session.QueryOver<TestBase>()
                .JoinQueryOver<TemplateProtocolStep>(t => t.ProtocolStep)
                .JoinQueryOver<ITemplate>(p => p.Template)
                .Where(templ => templ.Condition.Id == 29).List<ITestBase>();

            if (list != null && list.Any())
            {
                foreach(ITestBase test in list)
                {
                    // Cast throws if any result of these tests is not a SpeedTestResult; the
                    // results are then taken in order of their Start value.
                    var results = test.Results.Cast<SpeedTestResult>().OrderBy(t => t.Start).ToList();
                    int runNumber = 1;
                    foreach (SpeedTestResult item in results)
                    {
                        // A run number that is already set is kept, and only zeros are filled from
                        // the position counter, which advances for every result. For example,
                        // stored numbers 0, 5, 0 become 1, 5, 3.
                        item.RunNumber = item.RunNumber == 0 ? runNumber : item.RunNumber;
                        // CycleTime is filled from IntervalTime only when it is null.
                        item.CycleTime = item.CycleTime ?? item.IntervalTime;
                        // Each result is passed to Persist separately, inside the loop.
                        this.Persist(item);
                        runNumber++;
                    }
                }
            }
        }

        public void DropAllConstraints()
        {
            var conn = GetDbConnectionString();
            try
            {
                // Reads Firebird's rdb$relation_constraints system table for every FOREIGN KEY
                // constraint and builds one 'alter table ... drop constraint ...;' line per row,
                // returned as the single column read below.
                string selectCommandText = "select 'alter table '||c.rdb$relation_name||' drop constraint '||c.rdb$constraint_name||';' script_lines from rdb$relation_constraints c where c.rdb$constraint_type = 'FOREIGN KEY'; ";

                FbDataAdapter fbDataAdapter = new FbDataAdapter(selectCommandText, conn);
                System.Data.DataTable remarks_table = new System.Data.DataTable();
                fbDataAdapter.Fill(remarks_table);
                if (remarks_table.Rows.Count > 0)
                {
                    foreach (DataRow row in remarks_table.Rows)
                    {
                        selectCommandText = (string)row[0];
                        // Splitting on single spaces yields empty tokens wherever names carry
                        // extra spaces; these are removed only if the line is rebuilt below.
                        var result = selectCommandText.Split(' ');
                        //Drop constraint "rdb$1"
                        var sKey = result[2];
                        // Index 2 is the token after 'alter table', which is the relation name. It
                        // is wrapped in double quotes only when it contains a lowercase letter, so
                        // Firebird keeps its exact case.
                        if (sKey.Any(char.IsLower))
                        {
                            sKey = "\"" + sKey + "\"";
                            result[2] = sKey;
                            selectCommandText = string.Join(" ", result.Where(t => !string.IsNullOrEmpty(t)));
                        }

                        IoC.Get<ILogger>().Info("Executing --->  " + selectCommandText);
                        // Each statement runs on its own new FbConnection, which the finally block
                        // disposes whether the drop succeeds or fails.
                        FbCommand tCommand = new FbCommand(selectCommandText) {CommandType = CommandType.Text,};
                        var connection = tCommand.Connection = new FbConnection(conn);
                        try
                        {
                            tCommand.Connection.Open();
                            tCommand.ExecuteNonQuery();
                        }
                        finally
                        {
                            connection?.Dispose();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // A failure in the query or in any single drop ends the loop here and is only
                // logged. Constraints dropped before it stay dropped, and the remaining ones are
                // not attempted.
                IoC.Get<ILogger>().Warn(ex.Message);
            }
        }

        public void AddBiometrics()
        {
            IoC.Get<ILogger>().InfoFormat("Starting adding biometrics");
            // Iterates _people as currently loaded, so people not yet retrieved get nothing.
            foreach (IPerson person in _people)
            {
                // Every person gets a new record with the current time, height 180 and weight 70,
                // regardless of any biometrics already present; each further call adds another
                // record.
                Biometrics biom = new Biometrics()
                {
                    Person = person,
                    DateAndTime = DateTime.Now,
                    Height = 180,
                    Weight = 70,
                };
                person.Biometrics.Add(biom);
                // The new record is persisted before the person whose Biometrics collection now
                // holds it.
                Persist(biom);
                Persist(person);
            }
            IoC.Get<ILogger>().InfoFormat("Finished adding biometrics");
        }

        #endregion
    }
}
