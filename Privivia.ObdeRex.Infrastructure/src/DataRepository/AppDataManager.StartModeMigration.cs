/*
 * Migrates stored templates in two passes that share a marker file under the system drive's Temp
 * folder. UpdateStartModeAndTemplateUnits remaps StartMode values 0, 1 and 2 to 1, 3 and 4 for one
 * template category, recomputes which units may be skipped, resets rehabilitation templates to
 * mode 0, commits, and then writes the marker. UpdateSprintStartMode waits briefly and, if the
 * marker exists, deletes it and returns. Otherwise it drops in-memory state and the shared
 * session, applies the same remapping to templates whose tests all report older app versions, and
 * deletes templates without tests together with their protocol steps, in one transaction.
 */
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Protocol;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Tool.hbm2ddl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Timers;
using NHibernate.Cfg;
using FirebirdSql.Data.FirebirdClient;
using System.Reflection;
using Configuration = NHibernate.Cfg.Configuration;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using FirebirdSql.Data.Isql;
using System.Text;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Environment = System.Environment;

namespace Privivia.ObdeRex.Infrastructure.DataRepository
{
    public partial class AppDataManager : IAppDataManager, INotifyPropertyChanged, IHandle<MessageForDataRepository>
    {
        /// <summary>
        /// Everything before the marker file is written runs in one transaction, so either all
        /// template changes persist or none do.
        /// </summary>
        public void UpdateStartModeAndTemplateUnits()
        {
            // Blocks on the session task with Result; disposing the transaction without reaching
            // Commit rolls back every change made here.
            using (var session = OpenNewSession(false).Result)
            using (var transaction = session.BeginTransaction())
            {
                // Loads every template into memory; the category filtering below is done in LINQ,
                // not in the query.
                var templates = session.QueryOver<Template>().List<ITemplate>().ToList();
                var rehabTemplates = new List<ITemplate>();
                if (templates.Any())
                {
                    // Rehabilitation templates are picked from the full list before the next line
                    // narrows it, so both lists come from the same load.
                    rehabTemplates = templates.Where(t => t.Condition.Id == (int)TemplateCategory.WalkInRehabilitation || t.Condition.Id == (int)TemplateCategory.WalkInRehabilitationTraining || t.Condition.Id == (int)TemplateCategory.ArmRehabilitationTraining).ToList(); 
                    // Only templates with condition id 27 get the StartMode remapping and unit
                    // recalculation below.
                    templates = templates.Where(t => t.Condition.Id == (int)Condition.Sprint20M).ToList();
                }
                foreach (var template in templates)
                {
                    // Mapping: "0" becomes "1", "1" becomes "3", "2" becomes "4"; any other
                    // non-empty value is kept and written back unchanged.
                    var startMode = template.GetProperty("StartMode");
                    if (!startMode.IsNullOrEmpty())
                    {
                        if (startMode.Equals("0"))
                        {
                            startMode = "1";
                        }
                        else if (startMode.Equals("1"))
                        {
                            startMode = "3";
                        }
                        else if (startMode.Equals("2"))
                        {
                            startMode = "4";
                        }

                        template.SetProperty("StartMode", startMode);

                        // Only patient units whose Index property parses as an integer take part
                        // in the skip rules; the others are left untouched.
                        var patientUnitTypes = template.UnitTypes.Where(ut => ut.UnitTypeMseId == (int)UnitTypes.Patient).ToList();

                        var indexedPatientUnits = new Dictionary<int, ITemplateUnit>();
                        foreach (var itemPatient in patientUnitTypes)
                        {
                            var index = itemPatient.GetProperty("Index");
                            // A duplicate Index value makes Dictionary.Add throw, which ends the
                            // method before Commit and before the marker is written.
                            if (!index.IsNullOrEmpty() && int.TryParse(index, out var indexInt))
                            {
                                // Every indexed patient unit is first made primary and skippable;
                                // the switch below then marks the end units as required.
                                itemPatient.IsPrimary = true;
                                itemPatient.CanBeIgnored = true;
                                indexedPatientUnits.Add(indexInt, itemPatient);
                            }
                        }

                        if (indexedPatientUnits.Any())
                        {
                            // Sorting by key makes First and Last the lowest and highest Index.
                            // Example: indices 3, 1, 2 in mode "1" make units 1 and 3 required and
                            // 2 skippable; in mode "3" only unit 3 is required. With a single
                            // unit, First and Last are the same unit.
                            indexedPatientUnits = indexedPatientUnits.OrderBy(d => d.Key).Select(d => d).ToDictionary(d => d.Key, d => d.Value);
                            // A StartMode value not listed in the cases leaves every indexed
                            // patient unit skippable.
                            switch (startMode)
                            {
                                case "1":
                                case "2":
                                    indexedPatientUnits.First().Value.CanBeIgnored = false;
                                    indexedPatientUnits.Last().Value.CanBeIgnored = false;
                                    break;
                                case "3":
                                case "4":
                                    indexedPatientUnits.Last().Value.CanBeIgnored = false;
                                    break;
                            }
                        }

                        // Primary units other than patient and standing become skippable, except
                        // that in modes "3" and "4" units of the type checked below stay required.
                        foreach (var itemUT in template.UnitTypes.Where(ut => ut.IsPrimary && ut.UnitTypeMseId != (int)UnitTypes.Patient && ut.UnitTypeMseId != (int)UnitTypes.Standing).ToList())
                        {
                            if (startMode == "3" || startMode == "4")
                            {
                                if (itemUT.UnitTypeMseId == (int)UnitTypes.ObdeRex)
                                {
                                    itemUT.CanBeIgnored = false;
                                    continue;
                                }
                            }

                            itemUT.CanBeIgnored = true;
                        }

                        // The continue skips the fallback that follows, which applies only to
                        // templates with an empty StartMode.
                        session.Save(template);
                        continue;
                    }

                    // Templates with no StartMode value get "0"; this template is not passed to
                    // Save here.
                    template.SetProperty("StartMode", "0");
                }

                // Rehabilitation templates always get mode "0", and every primary unit whose type
                // id is neither 11 nor 12 becomes skippable; patient indices are not considered.
                foreach (var rehabTemplate in rehabTemplates)
                {
                    rehabTemplate.SetProperty("StartMode", "0");

                    foreach (var itemUT in rehabTemplate.UnitTypes.Where(ut => ut.IsPrimary && ut.UnitTypeMseId != 11 && ut.UnitTypeMseId != 12).ToList())
                    {
                        itemUT.CanBeIgnored = true;
                    }

                    session.Save(rehabTemplate);
                }

                // Commit happens before the marker is created, so an exception anywhere above
                // leaves no marker behind.
                transaction.Commit();
            }

            // File.Create overwrites an existing marker and throws if the Temp subfolder does not
            // exist; only the file's existence is checked later, not its content.
            using (FileStream fs = File.Create(Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)), @"Temp\Privivia", "dummyfile.txt")))
            {
                byte[] text = new UTF8Encoding(true).GetBytes("ObdeRex is the BEST");
                fs.Write(text, 0, text.Length);
            }
        }

        /// <summary>
        /// Runs its cleanup only when the marker from UpdateStartModeAndTemplateUnits is absent;
        /// when the marker is present it deletes it and does nothing else.
        /// </summary>
        public void UpdateSprintStartMode()
        {
            // With AutoReset false the timer fires once and then reports Enabled as false, so the
            // polling loop blocks the calling thread for about 1.5 to 1.6 seconds.
            var delayTimer = new System.Timers.Timer
            {
                Interval = 1500,
                AutoReset = false,
            };

            delayTimer.Start();

            while (delayTimer.Enabled)
            {
                Thread.Sleep(100);
            }

            var tempFilePath =
                Path.Combine(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System)),
                    "Temp", "Privivia", "dummyfile.txt");

            // Deleting the marker means a later call of this method finds no marker and performs
            // the cleanup.
            if (File.Exists(tempFilePath))
            {
                File.Delete(tempFilePath);
                return;
            }

            // Before any database work, in-memory collections and manager states are reset, a
            // window message carrying false is published, and the shared _session is closed, so
            // the cleanup runs in its own fresh session.
            ClearAllCollections();
            ResetAppManagerStates();

            IMessage closeMessage = new MessageForMlSocket(MessageActions.AddPatientWindow, new object[]
            {
                false
            });
            // The publish task is not awaited, so the message may be handled after the database
            // work below has started.
            _eventAggregator.PublishOnUIThreadAsync(closeMessage);

            if (_session != null)
            {
                _session.Close();
                _session.Dispose();
            }

            // Collects templates that have no tests; they are deleted at the end of the same
            // transaction.
            var restTemplates = new List<ITemplate>();

            {
                using (var session = OpenNewSession(false).Result)
                using (var transaction = session.BeginTransaction())
                {
                    var templates = session.QueryOver<Template>()
                        .List<ITemplate>().ToList();

                    if (templates.Any())
                    {
                        // Only three categories are examined; templates in any other category are
                        // neither remapped nor deleted.
                        templates = templates.Where(t =>
                            t.Condition.Id == (int)TemplateCategory.CompleteMusclePerformance ||
                            t.Condition.Id == (int)TemplateCategory.Sprint ||
                            t.Condition.Id == (int)TemplateCategory.SprintAndStrength).ToList();

                        var sprintTemplates = new List<ITemplate>();
                        var nonSprintTemplates = new List<ITemplate>();

                        bool anyAllAppVersion = false;
                        
                        foreach (var template in templates)
                        {
                            // Templates without tests skip the version check and go straight to
                            // the deletion list.
                            if (!template.HasTests)
                            {
                                restTemplates.Add(template);
                                continue;
                            }

                            var hasAnyTestWith100AppVersion = false;
                            var hasAnyTestWithLess100AppVersion = false;
                            // All tests are loaded from the database again for every template and
                            // then filtered in memory to this template's sequencable test ids.
                            foreach (var sprintTestApp in session.QueryOver<TestBase>().List<ITestBase>().ToList().Where(t => t.ProtocolStep.Template.TemplateId == template.TemplateId))
                            {
                                // Version rule: the third dot-separated part decides. Below 99
                                // counts as old, 99 or more as new; a null or empty version counts
                                // as old; fewer than three parts or a non-numeric third part is
                                // ignored. Example: "2.1.98" is old, "2.1.105" is new, "2.1" is
                                // ignored.
                                if (!sprintTestApp.AppVersion.IsNullOrEmpty())
                                {
                                    var sprintTestAppVersion = sprintTestApp.AppVersion.Split('.');
                                    if (sprintTestAppVersion.Length >= 3 && int.TryParse(sprintTestAppVersion[2], out var sprintAppVersionSubPart)) 
                                    {
                                        if (sprintAppVersionSubPart < 99)
                                        {
                                            hasAnyTestWithLess100AppVersion = true;
                                            continue;
                                        }
                                        
                                        hasAnyTestWith100AppVersion = true;
                                        continue;
                                    }

                                    continue;
                                }
                                
                                hasAnyTestWithLess100AppVersion = true;
                            }

                            // A template with both old and new tests sets the flag that later
                            // blocks all remapping.
                            if (hasAnyTestWithLess100AppVersion && hasAnyTestWith100AppVersion)
                            {
                                anyAllAppVersion = true;
                                sprintTemplates.Add(template);
                                continue;
                            }

                            // Templates whose counted tests are all old are the only candidates
                            // for remapping.
                            if (hasAnyTestWithLess100AppVersion && !hasAnyTestWith100AppVersion)
                            {
                                nonSprintTemplates.Add(template);
                                continue;
                            }
                            
                            // A template whose tests were all ignored by the version rule lands in
                            // neither list.
                            if (!hasAnyTestWithLess100AppVersion && hasAnyTestWith100AppVersion)
                            {
                                sprintTemplates.Add(template);
                            }
                        }

                        // Because All returns true on an empty list, the flag is also set when no
                        // template has only old tests, which skips the remapping.
                        if (!anyAllAppVersion)
                        {
                            if (nonSprintTemplates.All(t => t.TemplateGroups.Any()))
                            {
                                anyAllAppVersion = true;
                            }
                        }

                        // Remapping runs only when no template mixes versions and at least one
                        // old-only template has no template groups; it then applies to every
                        // old-only template.
                        if (!anyAllAppVersion)
                        {
                            foreach (var template in nonSprintTemplates)
                            {
                                // Same StartMode mapping and unit rules as in
                                // UpdateStartModeAndTemplateUnits: "0" to "1", "1" to "3", "2" to
                                // "4".
                                var startMode = template.GetProperty("StartMode");
                                if (!startMode.IsNullOrEmpty())
                                {
                                    if (startMode.Equals("0"))
                                    {
                                        startMode = "1";
                                    }
                                    else if (startMode.Equals("1"))
                                    {
                                        startMode = "3";
                                    }
                                    else if (startMode.Equals("2"))
                                    {
                                        startMode = "4";
                                    }

                                    template.SetProperty("StartMode", startMode);

                                    var patientUnitTypes = template.UnitTypes
                                        .Where(ut => ut.UnitTypeMseId == (int)UnitTypes.Patient).ToList();

                                    var indexedPatientUnits = new Dictionary<int, ITemplateUnit>();

                                    foreach (var itemPatient in patientUnitTypes)
                                    {
                                        var index = itemPatient.GetProperty("Index");
                                        // A duplicate Index throws here and rolls back the whole
                                        // cleanup, including the template deletions.
                                        if (!index.IsNullOrEmpty() && int.TryParse(index, out var indexInt))
                                        {
                                            itemPatient.IsPrimary = true;
                                            itemPatient.CanBeIgnored = true;
                                            indexedPatientUnits.Add(indexInt, itemPatient);
                                        }
                                    }

                                    if (indexedPatientUnits.Any())
                                    {
                                        indexedPatientUnits = indexedPatientUnits.OrderBy(d => d.Key)
                                            .Select(d => d).ToDictionary(d => d.Key, d => d.Value);
                                        switch (startMode)
                                        {
                                            case "1":
                                            case "2":
                                                indexedPatientUnits.First().Value.CanBeIgnored = false;
                                                indexedPatientUnits.Last().Value.CanBeIgnored = false;
                                                break;
                                            case "3":
                                            case "4":
                                                indexedPatientUnits.Last().Value.CanBeIgnored = false;
                                                break;
                                        }
                                    }

                                    foreach (var itemUT in template.UnitTypes.Where(ut =>
                                                 ut.IsPrimary && ut.UnitTypeMseId != (int)UnitTypes.Patient &&
                                                 ut.UnitTypeMseId != (int)UnitTypes.Standing).ToList())
                                    {
                                        if (startMode == "3" || startMode == "4")
                                        {
                                            if (itemUT.UnitTypeMseId == (int)UnitTypes.ObdeRex)
                                            {
                                                itemUT.CanBeIgnored = false;
                                                continue;
                                            }
                                        }

                                        itemUT.CanBeIgnored = true;
                                    }

                                    // Only templates with a non-empty StartMode are saved
                                    // explicitly; empty ones only get "0" set in the else branch.
                                    session.Save(template);
                                }
                                else
                                {
                                    template.SetProperty("StartMode", "0");
                                }
                            }
                        }

                        if (restTemplates.Any())
                        {
                            // All protocols are loaded once, before the loop, and shared by every
                            // deleted template.
                            var allProtocols = session
                                .CreateCriteria(typeof(Privivia.ObdeRex.Domain.Entities.Protocol.Protocol)).List();

                            var completeListOfProtocols = new List<IProtocol>();

                            foreach (Privivia.ObdeRex.Domain.Entities.Protocol.Protocol protocol in allProtocols.Cast<Privivia.ObdeRex.Domain.Entities.Protocol.Protocol>())
                            {
                                completeListOfProtocols.Add(protocol);
                            }

                            foreach (var restTemplate in restTemplates)
                            {
                                var templateId = restTemplate.TemplateId;

                                // Protocol steps point at a template through TestId, which is
                                // compared with the template's TemplateId.
                                var templateProtocolSteps = completeListOfProtocols.SelectMany(p => p.Steps)
                                    .Where(s => (s as TemplateProtocolStep)?.Template.TemplateId == templateId).ToList();

                                // DistinctBy ensures each affected protocol is edited and saved
                                // once per deleted template.
                                foreach (var protocol in templateProtocolSteps.Select(p => p.Protocol).DistinctBy(p => p.ProtocolId).ToList())
                                {
                                    // The matching steps are copied with ToList before removal, so
                                    // Steps is not changed while it is being enumerated.
                                    foreach (var itemStep in templateProtocolSteps.Where(s => s.Protocol.ProtocolId == protocol.ProtocolId)
                                                 .ToList())
                                    {
                                        protocol.Steps.Remove(itemStep);
                                    }

                                    // Remaining steps are renumbered from 1 in collection order.
                                    // Example: positions 1, 2, 3 with step 2 removed become 1 and
                                    // 2.
                                    var i = 1;
                                    foreach (var step in protocol.Steps)
                                    {
                                        step.Position = i;
                                        i++;
                                    }

                                    session.Save(protocol);
                                }

                                var cleaningQuery =
                                    "DELETE FROM TEMPLATE_TEMPLATEGROUP WHERE TEMPLATE=:templateId;";
                                
                                // The join rows linking the template to its groups are removed
                                // with a parameterised SQL statement before the template itself is
                                // deleted.
                                session.CreateSQLQuery(cleaningQuery).SetInt32("templateId", templateId).ExecuteUpdate();

                                session.Delete(restTemplate);
                            }
                        }
                    }

                    // An exception before this commit discards all template and protocol changes,
                    // but the in-memory reset and the closing of the shared session above have
                    // already happened.
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// The StartMode remap of UpdateStartModeAndTemplateUnits ("0" to "1", "1" to "3", "2" to
        /// "4") for the shuttle sprint templates and the templates that run laps.
        /// </summary>
        public void UpdateLapsAndShuttleStartMode()
        {
            using (var session = OpenNewSession(false).Result)
            using (var transaction = session.BeginTransaction())
            {
                var templates = session.QueryOver<Template>().List<ITemplate>()
                    .Where(t => t.Condition?.TestConditionId == TestConditionCode.ShuttleSprint || !t.GetProperty("Laps").IsNullOrEmpty());
                foreach (var template in templates)
                {
                    var startMode = template.GetProperty("StartMode");
                    if (startMode.IsNullOrEmpty())
                        continue;
                    template.SetProperty("StartMode", startMode == "0" ? "1" : startMode == "1" ? "3" : startMode == "2" ? "4" : startMode);
                    session.Save(template);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Clears the Basic flag of the speed results of timing-gate tests (primary photocells,
        /// MseId 13).
        /// </summary>
        public void RemoveBasicFlagFromTgTestResults()
        {
            using (var session = OpenNewSession(false).Result)
            using (var transaction = session.BeginTransaction())
            {
                foreach (var result in session.QueryOver<SpeedTestResult>().Where(r => r.Basic).List()
                             .Where(r => r.Test.ProtocolStep.Template.UnitTypes.Any(u => u.IsPrimary && u.UnitTypeMseId == 13)))
                {
                    result.Basic = false;
                    session.Save(result);
                }

                transaction.Commit();
            }
        }

        /// <summary>
        /// Deletes, through Delete, the tests taken with the standard (system) resisted sprint
        /// templates.
        /// </summary>
        public void RemoveStandardResistedSprintTests()
        {
            var tests = _session.QueryOver<TestBase>().List<ITestBase>()
                .Where(t => t.ProtocolStep.Template.System &&
                            (t.ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.ManualResistedSpeedTest ||
                             t.ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.AutoResistedSpeedTest)).ToList();
            foreach (var test in tests)
                Delete(test);
        }
    }
}
