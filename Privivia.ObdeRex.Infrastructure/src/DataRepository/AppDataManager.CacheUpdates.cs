/*
 * Keeps the in-memory lists of people, protocols, templates and tests in step with the database,
 * using the shared `_session` or a fresh session from `NHibernateHelper`. Deletion helpers remove
 * the rows that point at an entity: tests, step links, group links and unit properties. Update
 * helpers recompute `HasTests` and `LastUsed` on the cached owners, persist them and publish
 * "Notify" messages so the list view models refresh. Background tasks add new tests and people to
 * the caches, and `AddNewTest` takes turns through the `_addingTest` lock.
 * `FixTestConditionsNorDist` works out a template's "TotalDistance" from its test-condition
 * settings, with 1 m as the fallback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Internal;
using JetBrains.Annotations;
using Privivia.ObdeRex.Domain.Entities;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.Protocol;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Data;
using Privivia.ObdeRex.Domain.Interfaces.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Properties;
using Privivia.ObdeRex.Domain.Services.Tools;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using NHibernate.Transform;
using NHibernate.Util;

namespace Privivia.ObdeRex.Infrastructure.DataRepository
{
    public partial class AppDataManager : IAppDataManager, INotifyPropertyChanged, IHandle<MessageForDataRepository>
    {
        private static readonly object Locker = new object();

        /// <summary>
        /// Runs only once both tests and people are loaded, since `HasAnyTests` needs both. It
        /// calls `Persist` only when a person's flag actually changes, so people whose flag is
        /// unchanged are not written back.
        /// </summary>
        private void UpdatePeople()
        {
            if (!_testsLoaded || !_peopleLoaded)
                return;

            foreach (var person in _people)
            {
                var previous = person.HasTests;

                person.HasTests = HasAnyTests(Selections.Person, 0, person.PersonId);

                if (previous != person.HasTests)
                    Persist(person);
            }
        }

        private void AddNewTest(ITestBase newTest)
        {
            // Runs in the background. It waits until no other update holds `_addingTest`, then
            // takes the lock, pauses 500 ms and adds the test to the cache. The test is reloaded through
            // its own session, and only when no cached test already has the same `TestId`.
            var task = Task.Factory.StartNew(() =>
            {
                lock (_addingTest)
                {
                    Thread.Sleep(500);

                    if (_tests != null)
                    {
                        if (_tests.All(t => t.TestId != newTest.TestId))
                        {
                            using (var s = NHibernateHelper.GetSession())
                            {
                                var test = s.Get<TestBase>(newTest.TestId);
                                _tests.Add(test);
                            }
                        }
                    }
                }
            });
        }

        private void AddNewPerson(IPerson newPerson)
        {
            var task = Task.Factory.StartNew(() =>
            {
                // Both operands are interface-typed, so `!=` compares references: an equal but
                // separate instance of an already cached person is still added. The person gets
                // the current `NamingConvention` before it joins the list.
                if (_people.All(t => t != newPerson))
                {
                    newPerson.NamingConvention = NamingConvention;
                    _people.Add(newPerson);
                }
            });
        }

        /// <summary>
        /// Called after a test is deleted. It recomputes `HasTests` for the test's template,
        /// protocol and person. A template or protocol left with no tests gets `LastUsed` reset to
        /// `DateTime.MinValue` and is persisted. The person's flag is only changed in memory.
        /// </summary>
        private void UpdateTestRelatedObjects(ITestBase deletedTest)
        {
            var template = _templates.FirstOrDefault(t => t.TemplateId == deletedTest.ProtocolStep.Template.TemplateId);
            if (template != null)
            {
                template.HasTests = HasAnyTests(Selections.Template, template.TemplateId, 0);
                if(!template.HasTests)
                    template.LastUsed = DateTime.MinValue;
                Persist(template);
            }

            // The cast assumes the step is a concrete `ProtocolStep`; any other `IProtocolStep`
            // implementation throws `InvalidCastException` here.
            var protocol = _protocols.FirstOrDefault(t => t.ProtocolId == deletedTest.ProtocolStep.Protocol.ProtocolId);
            var person = _people.FirstOrDefault(t => t.PersonId == deletedTest.Person.PersonId);

            if (protocol != null)
            {
                protocol.HasTests = HasAnyTests(Selections.Protocol, protocol.ProtocolId, 0);
                if (!protocol.HasTests)
                    protocol.LastUsed = DateTime.MinValue;
                Persist(protocol);
            }

            if (person != null)
            {
                person.HasTests = HasAnyTests(Selections.Person, 0, person.PersonId);
            }

            // Both list view models get a "Notify" request so they redraw the changed flags.
            IMessage newMessage = new MessageForTemplateList(MessageActions.RequestedEntities, "Notify");
            _eventAggregator.PublishOnUIThreadAsync(newMessage);

            newMessage = new MessageForPersonListViewModel(MessageActions.RequestedEntities, "Notify");
            _eventAggregator.PublishOnUIThreadAsync(newMessage);
        }

        /// <summary>
        /// Takes a snapshot of `Data` and `Results` with `ToList` before deleting each item on the
        /// shared session. Nothing is flushed or committed here, so the caller's transaction
        /// decides when the deletes reach the database.
        /// </summary>
        private void DeleteTestRelatedObjects(ITestBase testToDelete)
        {
            foreach (var testData in testToDelete.Data.ToList())
                _session.Delete(testData);
            foreach (var result in testToDelete.Results.ToList())
                _session.Delete(result);
        }

        /// <summary>
        /// The template argument is not read; the method only asks the template list to refresh.
        /// </summary>
        private void AddOrUpdateTemplate(ITemplate newTemplate)
        {
            var newMessage = new MessageForTemplateList(MessageActions.RequestedEntities, "Notify");
            _eventAggregator.PublishOnUIThreadAsync(newMessage);
        }

        private void DeleteProtocol(IProtocol deletedProtocol)
        {
            // Checks by `ProtocolId`, but `Remove` works on the passed instance and uses the
            // list's equality.
            if (_protocols.Any(t => t.ProtocolId == deletedProtocol.ProtocolId))
                _protocols.Remove(deletedProtocol);
        }

        /// <summary>
        /// Adds a protocol to the cache only for `Selections.Tests`, only once the cache exists and
        /// only when no cached protocol has the same `ProtocolId`.
        /// </summary>
        private void AddOrUpdateProtocol(Selections selection, IProtocol newProtocol)
        {
            if (_protocols == null)
                return;

            if (selection != Selections.Tests)
                return;

            if (_protocols.Any(t => t.ProtocolId == newProtocol.ProtocolId))
                return;

            _protocols.Add(newProtocol);
        }

        private void PersistAwaitingObjects()
        {
            // Sets the flag before draining the queue.
            _canPersistAwaitingObjs = true;
            if (_awaitingPersistanceList.Any())
            {
                foreach (var grrObject in _awaitingPersistanceList)
                {
                    // Every queued object is treated as a `Unit`. A queued object of another type
                    // makes the `as` cast yield null, and reading `Properties` then throws. Each
                    // property is unloaded before the unit itself is persisted.
                    foreach (var property in (grrObject as Unit).Properties)
                        Unload(property);

                    Persist(grrObject);
                }

                // The queue is emptied only after every queued object was persisted.
                _awaitingPersistanceList.Clear();
            }
        }

        /// <summary>
        /// Deletes dependents in this order: the person's tests through `Delete`, the person's
        /// offset records, then the protocol and group link rows, and last the cached entry. Each
        /// raw SQL statement commits in its own transaction on the shared session.
        /// </summary>
        private void DeletePersonRelatedObjects(IPerson person)
        {
            var tests = _session.CreateCriteria<TestBase>()
                .Add(Restrictions.Eq("Person", person))
                .List<TestBase>();

            foreach (var test in tests)
                Delete(test);

            string cmdText;

            // Remove all DPOs
            var dpos = GetDstPosOffset(person, null);
            foreach (var dpo in dpos)
                Delete(dpo);

            using (var t = _session.BeginTransaction())
            {
                cmdText = "DELETE FROM PERSONPROTOCOL WHERE PERSON=:person;";
                _session.CreateSQLQuery(cmdText).SetParameter("person", person.PersonId).ExecuteUpdate();
                t.Commit();
            }

            using (var t = _session.BeginTransaction())
            {
                cmdText = "DELETE FROM \"Person_Group\" WHERE \"Person\"=:person;";
                // The identifiers are quoted, so the database matches them case-sensitively. The
                // id is bound as a string here, while the PERSONPROTOCOL delete binds it as a
                // number.
                _session.CreateSQLQuery(cmdText).SetParameter("person", person.PersonId.ToString()).ExecuteUpdate();
                t.Commit();
            }

            if (_people.Contains(person))
                _people.Remove(person);
        }

        private void DeleteTemplateRelatedObjects(ITemplate template)
        {
            int templateId = template.TemplateId;
            // Finds every test whose step is a `TemplateProtocolStep` using this template and
            // deletes it through `Delete`.
            var runs = _session.QueryOver<TestBase>()
                .JoinQueryOver<TemplateProtocolStep>(t => t.ProtocolStep)
                .Where(a => a.Template.TemplateId == templateId)
                .List().Cast<ITestBase>().ToList();

            foreach (var r in runs)
                Delete(r);

            // Only protocols already in the `_protocols` cache are searched, so steps held by
            // protocols not loaded there are left untouched.
            var protocolSteps = _protocols.SelectMany(t => t.Steps).Where(sx => (sx as TemplateProtocolStep)?.Template.TemplateId == templateId).ToList();

            var protocolsAffected =
                protocolSteps.Select(t => t.Protocol).DistinctBy(x => x.ProtocolId).ToList();

            foreach (var protocol in protocolsAffected)
            {
                var invalidSteps = protocolSteps.Where(st => st.Protocol.ProtocolId == protocol.ProtocolId).ToList();

                foreach (var step in invalidSteps)
                    protocol.Steps.Remove(step);

                // Renumbers the remaining steps from 1 with no gaps. For example, steps at
                // positions 1, 2 and 3 with step 2 removed end up at positions 1 and 2.
                int position = 1;
                foreach (var validStep in protocol.Steps)
                {
                    validStep.Position = position;
                    position++;
                }

                Persist(protocol);
            }

            using (var t = _session.BeginTransaction())
            {
                var cmdText = "DELETE FROM TEMPLATE_TEMPLATEGROUP WHERE TEMPLATE=:template;";
                _session.CreateSQLQuery(cmdText).SetParameter("template", templateId).ExecuteUpdate();
                t.Commit();
            }
        }

        /// <summary>
        /// Uses its own session, apart from `_session`, and commits all three statements together.
        /// Property rows are deleted and preferred-unit references set to NULL before the unit row
        /// itself, so no row still points at the unit when it is removed.
        /// </summary>
        private void DeleteUnitRelatedObjects(IUnit unit)
        {
            using (var s = NHibernateHelper.GetSession())
            {
                using (var t = s.BeginTransaction())
                {
                    string cmdText = "DELETE FROM UNITPROPERTY WHERE UNITPROPERTY.UNIT=:unit;";
                    s.CreateSQLQuery(cmdText).SetParameter("unit", unit.UnitId).ExecuteUpdate();
                    cmdText = "UPDATE TEMPLATEUNIT SET TEMPLATEUNIT.PREFERREDUNIT = NULL WHERE TEMPLATEUNIT.PREFERREDUNIT=:unit;";
                    s.CreateSQLQuery(cmdText).SetParameter("unit", unit.UnitId).ExecuteUpdate();
                    cmdText = "DELETE FROM UNIT WHERE UNIT.UNITID=:unit;";
                    s.CreateSQLQuery(cmdText).SetParameter("unit", unit.UnitId).ExecuteUpdate();
                    t.Commit();
                }

                s.Close();
            }
        }

        /// <summary>
        /// When there is no session it returns at once. Otherwise it polls `Transaction.IsActive`
        /// every 10 ms on a thread-pool task, and the returned task ends when the transaction has.
        /// </summary>
        private async Task WaitEndOfTransaction()
        {
            var task = Task.Run(async () =>
            {
                if (_session == null)
                    return;

                if (_session.Transaction.IsActive)
                {
                    while (_session.Transaction.IsActive)
                    {
                        await Task.Delay(10);
                    }
                }
            });

            await task;
        }

        private string GetDbConnectionString()
        {
            // The appSettings key gives the path of an XML config file. `Load` throws if that file
            // cannot be read.
            var configFile = ConfigurationManager.AppSettings["activeRecordConfigSource"];
            var doc = new ConfigXmlDocument();
            doc.Load(configFile);

            var node = doc.SelectSingleNode("activerecord/config/add[@key='dialect']");
            if (node != null)
                _ = node.Attributes["value"].Value;

            // Returns the `value` attribute of the `add` element keyed
            // `connection.connection_string`, or an empty string when that element is absent.
            var node1 = doc.SelectSingleNode("activerecord/config/add[@key='connection.connection_string']");
            if (node1 != null)
                return node1.Attributes["value"].Value;
            else
                return "";
        }

        /// <summary>
        /// Clears every loaded and sent flag, so the next request loads each list again and sends
        /// it to the view models once more.
        /// </summary>
        private void ResetAppManagerStates()
        {
            _testsLoaded = false;
            _protocolsLoaded = false;
            _protocolListSent = false;
            _protocolsUpdated = false;

            _peopleLoaded = false;
            _peopleListSent = false;

            _templatesLoaded = false;
            _templateListSent = false;
            _canEnroll = false;
        }

        private void ClearAllCollections()
        {
            // The null-conditional calls allow a reset before the collections have been created.
            _templates?.Clear();
            _protocols?.Clear();
            _people?.Clear();
            _awaitingPersistanceList?.Clear();
        }

        private void UpdatePeopleNamingConvention()
        {
            // Pushes the current naming convention to every cached person. New people get it when
            // `AddNewPerson` adds them.
            if (_people != null)
            {
                foreach (var person in _people)
                    person.NamingConvention = _namingConvention;
            }
        }

        /// <summary>
        /// Sets the total distance property of the template from its test condition
        /// </summary>
        internal static void FixTestConditionsNorDist(ITemplate template, ISession session)
        {
            var testCondition = template.Condition.TestConditionId;

            // Fallback value: each branch below replaces it only with a parsed distance of at
            // least 1. Missing, unparsable or smaller values, and condition codes not listed, all
            // leave 1.
            float totalDistanceInMeters = 1;

            switch (testCondition)
            {
                case TestConditionCode.VertecVertical:
                {
                    var isLegacyPhotocellTrue = false;
                    // The numbers below are parsed with the thread's current culture, while the
                    // result is written with the invariant culture.
                    if (Boolean.TryParse(template.GetProperty("LegacyPhotocells"), out bool lpc))
                        isLegacyPhotocellTrue = lpc;

                    if (isLegacyPhotocellTrue)
                    {
                        // In legacy mode "LastIndex" picks which "CD" property holds the distance.
                        // For example, with "LastIndex" set to "3" and "CD3" set to "2.5", the
                        // result is 2.5.
                        if (Int32.TryParse(template.GetProperty("LastIndex"), out int index))
                        {
                            var photocells = template.GetProperties()
                                .Where(p => p.Key.StartsWith("CD"))
                                .ToList();

                            if (photocells.Any())
                            {
                                var distanceInMeters = photocells.FirstOrDefault(p => p.Key == $"CD{index}");
                                // Skips the step when no "CD" key matches the index and
                                // `FirstOrDefault` gives back the default pair.
                                if (!distanceInMeters.IsDefault() && float.TryParse(distanceInMeters.Value, out float meters))
                                {
                                    if (meters >= 1)
                                        totalDistanceInMeters = meters;
                                }
                            }
                        }
                    }
                    else
                    {
                        var tuPhotocells = template.UnitTypes
                            .Where(ut => ut.UnitTypeMseId == 13).ToList(); // Photocell mse id is 13

                        var photocellPositions = new Dictionary<int, ITemplateUnit>();
                        foreach (var tu in tuPhotocells)
                        {
                            // Units whose "Index" does not parse are skipped. Two units with the
                            // same index make `Dictionary.Add` throw `ArgumentException`.
                            if (int.TryParse(tu.GetProperty("Index"), out int index))
                                photocellPositions.Add(index, tu);
                        }

                        if (photocellPositions.Any())
                        {
                            // The photocell with the highest index supplies the distance. For
                            // example, with indices 1, 2 and 4, the "CellDistance" of index 4 is
                            // used.
                            var lastPhotocell = photocellPositions.OrderBy(t => t.Key).LastOrDefault();
                            if (!lastPhotocell.IsDefault())
                            {
                                if (float.TryParse(lastPhotocell.Value.GetProperty("CellDistance"), out float meters))
                                {
                                    if (meters >= 1)
                                        totalDistanceInMeters = meters;
                                }
                            }
                        }
                    }
                    break;
                }
                case TestConditionCode.YoYoIntermittentEndurance:
                {
                    if (Int32.TryParse(template.GetProperty("Gates"), out int typeOfTest))
                    {
                        // Gate settings 1 and 2 compute the same way; any other value keeps the
                        // fallback.
                        switch (typeOfTest)
                        {
                            case 1:
                                if (Single.TryParse(template.GetProperty("ShuttleLapLength"), out float lapLength1) &&
                                    Int32.TryParse(template.GetProperty("ShuttleRuns"), out int laps1))
                                {
                                    // Lap length times runs. For example, 20 × 10 gives 200 m.
                                    float _distanceInMeters = lapLength1 * laps1;

                                    if (_distanceInMeters >= 1)
                                        totalDistanceInMeters = _distanceInMeters;
                                }
                                break;
                            case 2:
                                if (Single.TryParse(template.GetProperty("ShuttleLapLength"), out float lapLength2) &&
                                    Int32.TryParse(template.GetProperty("ShuttleRuns"), out int laps2))
                                {
                                    float _distanceInMeters = lapLength2 * laps2;

                                    if (_distanceInMeters >= 1)
                                        totalDistanceInMeters = _distanceInMeters;
                                }
                                break;
                        }
                    }
                    break;
                }
                case TestConditionCode.T15TestRun:
                {
                    if (Single.TryParse(template.GetProperty("LapLength"), out float ll) &&
                        Int32.TryParse(template.GetProperty("Laps"), out int laps))
                    {
                        // For example, "LapLength" 0.5 and "Laps" 1 give 0.5, which is below 1, so
                        // the result stays at 1.
                        float distanceInMeters = ll * laps;
                        if (distanceInMeters >= 1)
                            totalDistanceInMeters = distanceInMeters;
                    }
                    break;
                }
            }

            // The property always gets a value, at least "1". It is written in invariant form, and
            // the template is saved on the caller's session without a commit here.
            template.SetProperty("TotalDistance", totalDistanceInMeters.ToString(CultureInfo.InvariantCulture));
            session.Save(template);
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // `CallerMemberName` fills in the calling property's name when none is passed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPeopleListLoaded()
        {
            // The null-conditional invoke does nothing when no handler is attached; the same holds
            // for the two raisers below.
            PeopleListLoaded?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnProtocolsListLoaded()
        {
            ProtocolsListLoaded?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnTestsListLoaded()
        {
            TestsListLoaded?.Invoke(this, EventArgs.Empty);
        }
    }
}
