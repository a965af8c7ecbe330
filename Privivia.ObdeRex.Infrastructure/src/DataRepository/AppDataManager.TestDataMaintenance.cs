/*
 * Maintenance passes over stored test data, each run on its own request. UpdateDynaspeedTests
 * walks the Dynaspeed templates, loads their tests and keeps each test's percentage (P) and K
 * copies of the start load and velocity-control load in step, first moving any single legacy value
 * into that pair. CalculateSprintResultsUpdateTime and UpdateSprintResultsDb86 select the same set
 * of sprint and Dynaspeed tests. The first estimates ten seconds per batch of ten tests, and the
 * second recalculates the tests while publishing progress-bar messages through _eventAggregator.
 * RemoveImuStepDetection and UpdatePeopleVelOn20M rewrite template units and person records
 * through Persist, and the session-based methods share the class's _session field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests; 
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services;
using Privivia.ObdeRex.Domain.Services.Calc;
using Privivia.ObdeRex.Domain.Services.Tools;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using NHibernate.Transform;
using ITestResult = Privivia.ObdeRex.Domain.Interfaces.TestResults.ITestResult;
using MoreLinq;

namespace Privivia.ObdeRex.Infrastructure.DataRepository
{
    public partial class AppDataManager : IAppDataManager, INotifyPropertyChanged, IHandle<MessageForDataRepository>
    {
        /// <summary>
        /// For every selected Dynaspeed template, this rewrites the load properties of its tests
        /// inside one transaction on _session.
        /// </summary>
        public void UpdateDynaspeedTests(string whatToUpdate)
        {
            // Only the value "startload", compared case-insensitively, triggers any work. Any
            // other string returns without touching the store, and a null argument throws on
            // ToLower.
            if (whatToUpdate.ToLower() == "startload")
            {
                // Opens _session lazily. UpdateSprintResultsDb86 and RecalcAllSpeed use the same
                // field but do not open it themselves.
                if (_session == null) _session = NHibernateHelper.GetSession();

                using (var tx = _session.BeginTransaction())
                {
                    // All templates are loaded into memory and filtered there, not in the query.
                    var templatesAll = _session.QueryOver<Template>().List<ITemplate>().ToList();
                    // Keeps only Dynaspeed and Dynaspeed descent templates whose
                    // DynaSelectableLoad flag is set. When there are no templates at all, the
                    // empty list passes through and the loop below does nothing.
                    var allDynaSelect = templatesAll.Any() ? templatesAll.Where(t => (t.Condition.Id == (int)Condition.DynaspeedTest || t.Condition.Id == (int)Condition.DynaspeedDescentTest) && t.DynaSelectableLoad).ToList() : templatesAll;
                    if (allDynaSelect.Any())
                    {
                        foreach (var template in allDynaSelect)
                        {
                            // Runs one query per template: tests are reached through their
                            // protocol step's template and matched on TemplateId.
                            var tests = _session.QueryOver<TestBase>().JoinQueryOver(t => t.ProtocolStep).JoinQueryOver(p => p.Template).Where(templ => templ.TemplateId == template.TemplateId)
                                .List<ITestBase>().ToList();
                            if (tests.Any())
                            {
                                // DynaLoadPercent decides which stored value is the source. When
                                // it is true, the P value is taken as given and the K value is
                                // derived from UsedWeight; when it is false, the roles are
                                // reversed.
                                var withPercentageSelection = template.DynaLoadPercent;

                                foreach (var test in tests)
                                {
                                    // A non-empty legacy "StartLoad" property is split into
                                    // StartLoadP and StartLoadK according to the template's mode.
                                    var startLoad = test.GetProperty("StartLoad");
                                    if (!startLoad.IsNullOrEmpty())
                                    {
                                        // AllowDecimalPoint with the invariant culture accepts
                                        // only plain unsigned numbers such as "42.5". A sign,
                                        // surrounding spaces, a thousands separator or a comma
                                        // decimal makes parsing fail, and then no P or K value is
                                        // written.
                                        if (float.TryParse(startLoad, NumberStyles.AllowDecimalPoint,
                                            CultureInfo.InvariantCulture, out var startLoadFloat))
                                        {
                                            if (withPercentageSelection)
                                            {
                                                test.SetProperty("StartLoadP", startLoadFloat.ToString(CultureInfo.InvariantCulture));
                                                // Example: UsedWeight 80 and StartLoad "50" store
                                                // StartLoadP "50" and StartLoadK = Math.Round(80 *
                                                // 50 / 100, 1) = 40.
                                                var startLoadCalc = (float)Math.Round((test.UsedWeight * startLoadFloat / 100f), 1);
                                                test.SetProperty("StartLoadK", startLoadCalc.ToString(CultureInfo.InvariantCulture));
                                            }
                                            else
                                            {
                                                test.SetProperty("StartLoadK", startLoadFloat.ToString(CultureInfo.InvariantCulture));
                                                // Example: UsedWeight 80 and StartLoad "40" store
                                                // StartLoadK "40" and StartLoadP = Math.Round(40 /
                                                // 80 * 100, 2) = 50. Percentages keep two decimals
                                                // and K values keep one.
                                                var startLoadCalc = (float)Math.Round(startLoadFloat / test.UsedWeight * 100f, 2);
                                                test.SetProperty("StartLoadP", startLoadCalc.ToString(CultureInfo.InvariantCulture));
                                            }
                                        }

                                        // The legacy key is removed even when it failed to parse,
                                        // so an unparseable value disappears without a
                                        // replacement. A test is therefore split only once and
                                        // takes the resync branches on later runs.
                                        test.RemoveProperty("StartLoad");

                                    }
                                    else if (withPercentageSelection)
                                    {
                                        // For a test without the legacy key in percentage mode,
                                        // StartLoadK is recomputed from StartLoadP with the
                                        // current UsedWeight.
                                        startLoad = test.GetProperty("StartLoadP");
                                        if (!startLoad.IsNullOrEmpty() && float.TryParse(startLoad, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var startLoadPercentagefloat))
                                        {
                                            var startLoadNormValue = (float)Math.Round(test.UsedWeight * startLoadPercentagefloat / 100f, 1);
                                            // StartLoadK is overwritten only when it already
                                            // parses and differs from the recomputed value; a
                                            // missing or unparseable StartLoadK stays as it is.
                                            // The comparison is exact float equality between the
                                            // rounded new value and the parsed stored one.
                                            if (float.TryParse(test.GetProperty("StartLoadK"), NumberStyles.AllowDecimalPoint,
                                                    CultureInfo.InvariantCulture, out var startLoadNormOrginalValue)
                                                && !startLoadNormValue.Equals(startLoadNormOrginalValue))
                                            {
                                                test.SetProperty("StartLoadK", startLoadNormValue.ToString(CultureInfo.InvariantCulture));
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // In K mode, StartLoadP is derived from StartLoadK with
                                        // two-decimal rounding. It follows the same rule of only
                                        // replacing an existing, parseable and different value.
                                        startLoad = test.GetProperty("StartLoadK");
                                        if (!startLoad.IsNullOrEmpty() && float.TryParse(startLoad, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var startLoadNormValue))
                                        {
                                            var startLoadPercentagefloat = (float)Math.Round(startLoadNormValue / test.UsedWeight * 100f, 2);
                                            if (float.TryParse(test.GetProperty("StartLoadP"), NumberStyles.AllowDecimalPoint,
                                                    CultureInfo.InvariantCulture, out var startLoadNormOrginalValue)
                                                && !startLoadPercentagefloat.Equals(startLoadNormOrginalValue))
                                            {
                                                test.SetProperty("StartLoadP", startLoadPercentagefloat.ToString(CultureInfo.InvariantCulture));
                                            }
                                        }
                                    }

                                    // The velocity-control load goes through the same
                                    // split-or-resync steps as the start load. This happens only
                                    // for templates with DynaVelocityControl set, and
                                    // independently of what happened to the start load above.
                                    if (template.DynaVelocityControl)
                                    {
                                        startLoad = test.GetProperty("MaxVelLoad");
                                        if (!startLoad.IsNullOrEmpty())
                                        {
                                            if (float.TryParse(startLoad, NumberStyles.AllowDecimalPoint,
                                                CultureInfo.InvariantCulture, out var startLoadFloat))
                                            {
                                                if (withPercentageSelection)
                                                {
                                                    test.SetProperty("MaxVelLoadP",
                                                        startLoadFloat.ToString(CultureInfo.InvariantCulture));
                                                    // Uses the same formula as the start load: with
                                                    // UsedWeight 60 and MaxVelLoad "25", MaxVelLoadP
                                                    // becomes "25" and MaxVelLoadK becomes Math.Round(25
                                                    // * 60 / 100, 1) = 15.
                                                    var startLoadCalc =
                                                        (float)Math.Round(
                                                            (startLoadFloat * test.UsedWeight / 100f), 1);
                                                    test.SetProperty("MaxVelLoadK",
                                                        startLoadCalc.ToString(CultureInfo.InvariantCulture));
                                                }
                                                else
                                                {
                                                    test.SetProperty("MaxVelLoadK",
                                                        startLoadFloat.ToString(CultureInfo.InvariantCulture));
                                                    // Example: UsedWeight 60 and MaxVelLoad "15" give
                                                    // MaxVelLoadK "15" and MaxVelLoadP = Math.Round(15 /
                                                    // 60 * 100, 2) = 25.
                                                    var startLoadCalc =
                                                        (float)Math.Round(
                                                            startLoadFloat / test.UsedWeight * 100f, 2);
                                                    test.SetProperty("MaxVelLoadP",
                                                        startLoadCalc.ToString(CultureInfo.InvariantCulture));
                                                }
                                            }

                                            // As with StartLoad, the legacy MaxVelLoad key is
                                            // removed whether or not it parsed.
                                            test.RemoveProperty("MaxVelLoad");
                                        }
                                        else if (withPercentageSelection)
                                        {
                                            startLoad = test.GetProperty("MaxVelLoadP");
                                            if (!startLoad.IsNullOrEmpty() && float.TryParse(startLoad, NumberStyles.AllowDecimalPoint,
                                                CultureInfo.InvariantCulture, out var startLoadPercentagefloat))
                                            {
                                                var startLoadNormValue =
                                                    (float)Math.Round(
                                                        (test.UsedWeight * startLoadPercentagefloat / 100f),
                                                        1);
                                                if (float.TryParse(
                                                        test.GetProperty("MaxVelLoadK"),
                                                        NumberStyles.AllowDecimalPoint,
                                                        CultureInfo.InvariantCulture,
                                                        out var startLoadNormOrginalValue)
                                                    && !startLoadNormValue.Equals(startLoadNormOrginalValue))
                                                {
                                                    test.SetProperty("MaxVelLoadK",
                                                        startLoadNormValue.ToString(CultureInfo.InvariantCulture));
                                                }
                                            }
                                        }
                                        else
                                        {
                                            startLoad = test.GetProperty("MaxVelLoadK");
                                            if (!startLoad.IsNullOrEmpty() && float.TryParse(startLoad, NumberStyles.AllowDecimalPoint,
                                                CultureInfo.InvariantCulture, out var startLoadNormValue))
                                            {
                                                var startLoadPercentagefloat = (float)Math.Round(
                                                    startLoadNormValue / test.UsedWeight * 100f, 2);
                                                if (float.TryParse(
                                                        test.GetProperty(
                                                            "maxVelLoadP"),
                                                        NumberStyles.AllowDecimalPoint,
                                                        CultureInfo.InvariantCulture,
                                                        out var startLoadNormOrginalValue)
                                                    && !startLoadPercentagefloat.Equals(
                                                        startLoadNormOrginalValue))
                                                {
                                                    test.SetProperty("MaxVelLoadP",
                                                        startLoadPercentagefloat.ToString(CultureInfo.InvariantCulture));
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                    // No save call is made on the tests. Their changes reach the database only
                    // through the flush NHibernate performs on this commit, so the commit must
                    // stay after both loops.
                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// Estimates the run time of UpdateSprintResultsDb86 by selecting the same tests and
        /// allowing ten seconds per batch of ten.
        /// </summary>
        public string CalculateSprintResultsUpdateTime()
        {
            var dbTimeEstimate = string.Empty;
            //SELECT T.TEST_ID FROM TEST T INNER JOIN TEMPLATE_PROTOCOL_STEP TPS ON T.PROTOCOL_STEP_ID = TPS.PROTOCOL_STEP_ID INNER JOIN TEMPLATE TP ON TPS.TEMPLATE_ID = TP.TEMPLATE_ID INNER JOIN CONDITIONS CON ON TP.CONDITION_ID = CON.CONDITION_ID WHERE (CON.CONDITION_ID IN (37, 27, 39, 41, 43))
            var sprintCond = new[]
                { (int)Condition.Sprint10M, (int)Condition.Sprint20M, (int)Condition.Sprint35M, (int)Condition.DynaspeedTest, (int)Condition.DynaspeedDescentTest };
            // A stateless session is opened and disposed here. This read therefore does not use
            // _session and keeps no first-level cache of the loaded tests.
            using (var session = NHibernateHelper.GetStatelessSession())
            {
                // Tests are reached through protocol step and template and kept when the
                // template's condition is in sprintCond. DistinctRootEntity collapses rows
                // repeated by the joins into one entity each.
                var allSprintTests = session.QueryOver<TestBase>().JoinQueryOver(t => t.ProtocolStep).JoinQueryOver(p => p.Template).WhereRestrictionOn(t => t.Condition.Id)
                    .IsIn(sprintCond).TransformUsing(Transformers.DistinctRootEntity).List<ITestBase>();
                var batches = allSprintTests.Batch(10).ToList();
                Caliburn.Micro.IoC.Get<ILogger>().Info($"Number of batches is {batches.Count}");
                // Example: 25 tests form batches of 10, 10 and 5, giving 3 batches and an estimate
                // of 30 seconds. The count includes tests without results, which the update skips.
                var time = TimeSpan.FromSeconds(batches.Count * 10);
                // With no matching tests, the method returns an empty string instead of a
                // formatted zero duration.
                if (allSprintTests.Any())
                {
                    dbTimeEstimate = time.ToString("c");
                }
                return dbTimeEstimate;
            }
        }
        /// <summary>
        /// Recalculates every selected test that has results, using _session as it stands.
        /// GenericMessage events report progress to the UI: one sets the bar maximum, one increment
        /// follows each processed test, and one closes the bar.
        /// </summary>
        public (string, bool) UpdateSprintResultsDb86(bool status = false)
        {
            (string errorMessage, bool hasError) sprintResultsUpdateOk = (string.Empty, false);
            //SELECT T.TEST_ID FROM TEST T INNER JOIN TEMPLATE_PROTOCOL_STEP TPS ON T.PROTOCOL_STEP_ID = TPS.PROTOCOL_STEP_ID INNER JOIN TEMPLATE TP ON TPS.TEMPLATE_ID = TP.TEMPLATE_ID INNER JOIN CONDITIONS CON ON TP.CONDITION_ID = CON.CONDITION_ID WHERE (CON.CONDITION_ID IN (37, 27, 39, 41, 43))
            var sprintCond = new[]
                { (int)Condition.Sprint10M, (int)Condition.Sprint20M, (int)Condition.Sprint35M, (int)Condition.DynaspeedTest, (int)Condition.DynaspeedDescentTest };
            var allSprintTests = _session.QueryOver<TestBase>().JoinQueryOver(t => t.ProtocolStep).JoinQueryOver(p => p.Template).WhereRestrictionOn(t => t.Condition.Id)
                .IsIn(sprintCond).TransformUsing(Transformers.DistinctRootEntity).List<ITestBase>();
            var message = "Updating sprint results. This can take some time. Please be patient";
            // The bar maximum is the total test count, but increments are sent only for tests with
            // results, so the last value sent can be below the maximum.
            var statMessage = new GenericMessage(MessageActions.NewProgressBarMax, (double)allSprintTests.Count, message);
            _eventAggregator.PublishOnUIThreadAsync(statMessage);
            double incrementNumber = 0;
            // Batching by ten only groups the log output; tests are still processed one after
            // another in the same session.
            var batches = allSprintTests.Batch(10).ToList();
            Caliburn.Micro.IoC.Get<ILogger>().Info($"Number of batches is {batches.Count}");
            foreach (var batch in batches)
            {
                Caliburn.Micro.IoC.Get<ILogger>().Info($"------ New Batch ------");
                // Tests with an empty Results collection are skipped and do not advance
                // incrementNumber.
                foreach (var test in batch.Where(t => t.Results.Any()))
                {
                    incrementNumber++;
                    // Each Recalculate call has its own try block. A failing test is logged with
                    // its description, person and date, and the loop moves on to the next test.
                    try
                    {
                        Caliburn.Micro.IoC.Get<ILogger>().Info($"Recalculating {test.Description} taken {test.Taken} for {test.Person.Name}");
                        test.Recalculate();
                    }
                    catch(Exception ex)
                    {
                        Caliburn.Micro.IoC.Get<ILogger>().Warn($"Was not able recalculate {test.Description} for {test.Person.Name} taken at {test.Taken}");
                        Caliburn.Micro.IoC.Get<ILogger>().Warn(ex.Message);
                    }
                    
                    // incrementNumber is sent as the new absolute progress value, for example 1, 2
                    // and 3 after three processed tests.
                    statMessage = new GenericMessage(MessageActions.IncrementProgressBar, incrementNumber);
                    _eventAggregator.PublishOnUIThreadAsync(statMessage);
                }
            }
            // The close message is sent after the loop even when no test was processed, so the bar
            // opened above is dismissed in that case too.
            statMessage = new GenericMessage(MessageActions.CloseProgressBar);
            _eventAggregator.PublishOnUIThreadAsync(statMessage);
            // The tuple is created as (empty string, false) and returned as is; failures of single
            // tests appear only in the log.
            return sprintResultsUpdateOk;
        }
        /// <summary>
        /// Clears the step detection settings of template units whose UnitTypeMseId is 4 and whose
        /// StepDetection property is non-empty.
        /// </summary>
        public void RemoveImuStepDetection()
        {
            var templates = GetAllTemplates().ToList();
            if (templates.Any())
            {
                var unitsWithStepDetection =
                    templates.SelectMany(t => t.UnitTypes.Where(ut => ut.UnitTypeMseId == (int)UnitTypes.ImuSensor)).ToList();
                if (unitsWithStepDetection.Any())
                {
                    foreach (var unit in unitsWithStepDetection)
                    {
                        if (!unit.GetProperty("StepDetection").IsNullOrEmpty())
                        {
                            // ClearProperties removes every property of the unit, not only
                            // StepDetection. Each changed unit is persisted separately.
                            unit.ClearProperties();
                            Persist(unit);
                        }
                    }
                }
            }
        }

        public void TemplatesEmgNorm()
        {
        }
        /// <summary>
        /// Recalculates the same set of tests as UpdateSprintResultsDb86, but without progress
        /// messages and without skipping tests that lack results. One try surrounds the whole loop,
        /// so the first exception ends the run and is logged only by its message.
        /// </summary>
        public void RecalcAllSpeed()
        {
            try{
                var sprintCond = new[]
                    { (int)Condition.Sprint10M, (int)Condition.Sprint20M, (int)Condition.Sprint35M, (int)Condition.DynaspeedTest, (int)Condition.DynaspeedDescentTest };
                var allSprintTests = _session.QueryOver<TestBase>().JoinQueryOver(t => t.ProtocolStep).JoinQueryOver(p => p.Template).WhereRestrictionOn(t => t.Condition.Id)
                    .IsIn(sprintCond).List<ITestBase>();
                foreach (var test in allSprintTests)
                {
                    Caliburn.Micro.IoC.Get<ILogger>().Info($"Recalculating {test.Description} taken {test.Taken} for {test.Person.Name}");
                    test.Recalculate();
                }
            }
            catch (Exception ex)
            {
                Caliburn.Micro.IoC.Get<ILogger>().Warn(ex.Message);
            }
        }
        /// <summary>
        /// Stores on each person, as MaxVelOn20M, the highest value at index 3 of
        /// VelocityAt5mIntervals across that person's tests.
        /// </summary>
        public void UpdatePeopleVelOn20M()
        {
            // Tests are fetched with RepAccessOptions.FilteredByPersonsCondition and the id list {
            // 9 }, then narrowed below to templates with condition id 37.
            var sprintTests = GetAllTests(RepAccessOptions.FilteredByPersonsCondition,
                new List<int> { 9 });
            if (sprintTests.Any())
            {
                var dynamapsTests = sprintTests.Where(t => t.ProtocolStep.Template.Condition.Id == (int)Condition.Sprint10M)
                    .ToList();
                if (dynamapsTests.Any())
                {
                    // Ordering by Taken before grouping keeps each person's tests in date order,
                    // because GroupBy preserves source order. The maximum computed below does not
                    // depend on that order.
                    foreach (var testGroup in dynamapsTests
                        .OrderBy(t => t.Taken)
                        .GroupBy(t => t.Person).ToList())
                    {
                        var person = testGroup.Key;
                        var maxVelocity = 0.0f;
                        // Cast throws InvalidCastException if any test in the group is not a
                        // SpeedTest, which ends the whole method.
                        foreach (var test in testGroup.Cast<SpeedTest>())
                        {
                            // Fetch CalulatedDataObject if avail
                            test.ExtendRawData();

                            // Tests still without a calculated object after ExtendRawData are
                            // skipped. The object is cast to LaserCalc, so any other type throws.
                            if (test.CalculatedDataObject != null)
                            {
                                var laserCalc = (LaserCalc)test.CalculatedDataObject;
                                // Index 3 needs at least four entries, so a test with a shorter
                                // array does not contribute.
                                if (laserCalc.VelocityAt5mIntervals.Any() && laserCalc.VelocityAt5mIntervals.Length >= 4)
                                {
                                    // Example: index-3 values of 7.8, 8.1 and 7.9 across three
                                    // tests leave maxVelocity at 8.1.
                                    maxVelocity = maxVelocity < laserCalc.VelocityAt5mIntervals[3] ? laserCalc.VelocityAt5mIntervals[3] : maxVelocity;
                                }
                            }
                        }

                        // Since 0 is never written, a person with no usable test keeps the stored
                        // MaxVelOn20M. Each updated person is persisted separately.
                        if (maxVelocity > 0)
                        {
                            person.MaxVelOn20M = maxVelocity;
                            Persist(person);
                        }
                    }
                }
            }
        }
    }
}
