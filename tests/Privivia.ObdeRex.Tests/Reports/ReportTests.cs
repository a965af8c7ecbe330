/*
 * Builds the analysis report of a saved test of each kind, lays it out as a PDF and reads the text
 * back. Saved creates a person with a body weight and a taken test on its unit through
 * AppDataManagerTests.Taken, attaches raw samples and results, and saves everything. Stored and
 * Lifts then reload the test after a restart, so each report is made from what the database holds.
 * Report runs a composer and returns its content elements plus the PDF text. The force-velocity
 * reports go through DstReportComposer, and a few tests check only the common data row of
 * ReportsDataProviderService.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Report;
using Privivia.ObdeRex.Reports.Model;
using Privivia.ObdeRex.Reports.ReportComponents.Interfaces;
using Privivia.ObdeRex.Reports.ReportComponents.Models;
using Privivia.ObdeRex.Reports.ReportServices;
using Privivia.ObdeRex.Reports.ReportServices.Composer;
using Privivia.ObdeRex.Tests.Calc;
using Privivia.ObdeRex.Tests.Data;
using Privivia.ObdeRex.Tests.Net;
using UglyToad.PdfPig;
using Xunit;

namespace Privivia.ObdeRex.Tests.Reports
{
    /// <summary>
    /// The analysis report of a test: composed from the test and its results, laid out as a PDF,
    /// and read back as text.
    /// </summary>
    public class ReportTests
    {
        private static string Text(AnalysisReport report)
        {
            // The builder's PDF output is opened with PdfPig, and the text of every page is joined
            // with newlines, so a search looks through the whole report.
            using var document = PdfDocument.Open(new MlReportBuilder().Configure(report).GeneratePdf());
            return string.Join("\n", document.GetPages().Select(p => p.Text));
        }

        private static async Task<(IReportElement[] Content, string Text)> Report(IReportComposer composer, TestBase test)
        {
            // The content elements are copied into an array so the assertions work on a fixed
            // list.
            var report = await composer.CreateReport(test);
            return (report.ContentElements.ToArray(), Text(report));
        }

        /// <summary> The force-velocity report of one group of lifts, its tests and its text. </summary>
        private static (List<ITestBase> Tests, string Text) FvReport(List<ITestResult> lifts)
        {
            // One group of lifts goes in, so Single insists that exactly one report with its tests
            // comes back.
            var (report, tests) = new DstReportComposer().CreateFvReports(new List<List<ITestResult>> { lifts }).Single();
            return (tests, Text(report));
        }

        /// <summary>
        /// A test the program took on a new template of the seeded type and condition (on the unit
        /// the user chose, the program started already where one is chosen), saved with its
        /// results and the unit's samples [timestamp, ...] at 1 kHz.
        /// </summary>
        private static async Task<T> Saved<T>(TypeOfTest type, TestConditionCode condition, byte mseId, byte mainboardId,
            Func<T, IEnumerable<ITestResult>> results, IEnumerable<object[]> samples = null, IUnit chosen = null) where T : TestBase
        {
            // Lifts passes a chosen unit after its UnitLink has already started the program, so in
            // that case the start is skipped.
            if (chosen == null)
                await new AppBootstrapper().Start();
            var person = new Person(0) { FirstName = "Jane", LastName = "Doe" };
            // The 80 kg weight, dated yesterday, is the body weight the per-kilogram figures
            // divide by (562.5 W / 80 kg = 7.0312).
            person.Biometrics.Add(new Biometrics { Weight = 80, DateAndTime = DateTime.Today.AddDays(-1) });
            var (test, unit) = AppDataManagerTests.Taken<T>(type, condition, mseId, mainboardId, person);
            // PreferredUnit is set even when chosen is null; only Lifts supplies one.
            unit.PreferredUnit = chosen;
            if (samples != null)
            {
                // At 1000 samples per second, each row is keyed by its first element, the
                // timestamp in ms.
                var data = new TestData(test, unit) { SampleRate = 1000 };
                foreach (var sample in samples)
                    data.RawData[(int)sample[0]] = sample;
                test.Data.Add(data);
            }
            foreach (var result in results(test))
                test.Results.Add(result);
            // Saving has to succeed before the test is returned and reloaded.
            Assert.True(test.SaveAll());
            return test;
        }

        /// <summary> A saved test loaded back after a new start, as a stored test's report is made. </summary>
        private static async Task<TestBase> Stored<T>(TypeOfTest type, TestConditionCode condition, byte mseId,
            byte mainboardId, Func<T, IEnumerable<ITestResult>> results, IEnumerable<object[]> samples = null) where T : TestBase =>
            await Lab.Restarted(await Saved(type, condition, mseId, mainboardId, results, samples));

        /// <summary> Lifts saved on the simulated encoder the user chose, loaded back after a new start. </summary>
        private static async Task<TestBase> Lifts(Func<DynamicStrengthTest, IEnumerable<ITestResult>> results, IEnumerable<object[]> samples = null)
        {
            // The test is declared outside the using block so it survives the link's disposal.
            DynamicStrengthTest test;
            using (var link = new UnitLink())
            {
                // The encoder is added before StartAsync, so AllStored waits until it is stored as
                // well.
                link.Simulator.AddUnit("Encoder", 1, 0, 3);
                await link.StartAsync();
                // The lifts are saved while the link is alive and the encoder is found.
                test = await Saved(TypeOfTest.DynamicStregthTest, TestConditionCode.Con, 1, 0, results, samples, link.Unit<EncoderUnit>());
            }
            // The link is disposed first, so the reload happens with no simulator running.
            return await Lab.Restarted(test);
        }

        [Fact]
        public async Task JumpReportShowsThePersonTheTestAndTheBestJump()
        {
            JumpTest test;
            using (var link = await JumpTestTests.MatLink())
            {
                // Standing on the mat, then jumps of 500 ms and 450 ms flight.
                test = await JumpTestTests.LiveOnTheMat(link, TestConditionCode.BilateralSquatJump, (1000, 1), (1300, 0), (1800, 1), (2200, 0), (2650, 1));
            }
            // The jumps are reloaded after a restart; the two jumps are the two flight phases of
            // 500 ms and 450 ms.
            var stored = await Lab.Restarted(test);
            Assert.Equal(2, stored.Results.Count);

            var (content, text) = await Report(new JumpReportComposer(), stored);

            Assert.Contains(content, e => e is GraphElement);
            Assert.Contains("Kari Lund", text);
            Assert.Contains("JumpTest", text);
            Assert.Contains("30.646", text); // 9.80665 × 0.5² / 0.08 cm, the higher jump
        }

        [Fact]
        public async Task JumpTestWithoutResultsGivesTheHeaderOnly()
        {
            // A test saved with no results at all.
            var test = await Stored<JumpTest>(TypeOfTest.JumpTest, TestConditionCode.BilateralSquatJump, UnitLink.MatMseId, UnitLink.MatMainboard, _ => new ITestResult[0]);

            var (content, text) = await Report(new JumpReportComposer(), test);

            // With no results, the report has no content elements, but its header still names the
            // person and the condition.
            Assert.Empty(content);
            Assert.Contains("Jane Doe", text);
            Assert.Contains("BilateralSquatJump", text);
        }

        [Fact]
        public async Task IsometricReportShowsThePersonTheTestAndThePeakForce()
        {
            // Two pulls (trials 1 and 2) rising at 5 N/ms, to 2000 N and to 1500 N, each let go after 800 ms.
            var test = await Stored<IsometricStrengthTest>(TypeOfTest.IsometricStregthTest, TestConditionCode.Trh, 2, 0,
                t => new[] { 1, 2 }.Select(trial => new IsometricStrengthTestResult(t) { TestNumber = trial, Start = trial * 1000, End = trial * 1000 + 1000, MaximumForce = -1, Side = TestSide.Both }),
                Enumerable.Range(1000, 2000).Select(t => new object[]
                    { t, t % 1000 >= 900 ? 0f : Math.Min(t < 2000 ? 2000 : 1500, Math.Max(0, (t % 1000 - 100) * 5f)) }));
            // MaximumForce was saved as -1, so these values can only come from recalculating
            // against the samples. Each pull rises 5 N per ms from 100 ms into its second, so it
            // reaches 2000 N at 500 ms.
            test.Results.ToList().ForEach(test.Recalculate);
            // Each trial's peak is its cap: 2000 N in the first second and 1500 N in the second.
            Assert.Equal(new[] { 2000.0, 1500.0 }, test.Results.Cast<IsometricStrengthTestResult>().Select(r => (double)r.MaximumForce));

            var (content, text) = await Report(new IsoReportComposer(), test);

            Assert.Contains(content, e => e is TableElement);
            Assert.Contains("Jane Doe", text);
            Assert.Contains("IsometricStrengthTest", text);
            // The peak force appears in the text of the report.
            Assert.Contains("2000", text);
        }

        [Fact]
        public async Task SprintReportShowsThePersonTheTestAndTheSplits()
        {
            // Photocells 0, 10 and 20 m along passed at 1.0 s, 2.9 s and 4.5 s.
            var test = await Stored<SpeedTest>(TypeOfTest.SingleSprintTest, TestConditionCode.SprintTurnaround, 13, 0, t => new[] { (0, 1900, 10f, 1.9, 1.9), (1900, 3500, 20f, 1.6, 3.5) }
                .Select(s => new SpeedTestResult(t) { Start = s.Item1, End = s.Item2, Distance = s.Item3, IntervalTime = s.Item4, RunTime = s.Item5,
                    IntervalVelocity = 10 / s.Item4, AverageVelocity = s.Item3 / s.Item5, IntervalResult = true }));

            var (content, text) = await Report(new SpeedReportComposer(), test);

            // The report contains an element named "Intervals Table", the one that lists the
            // splits.
            Assert.Contains(content, e => e.Name == "Intervals Table");
            Assert.Contains("Jane Doe", text);
            Assert.Contains("SingleSprintTest", text);
            // 10 m in 1.9 s is 5.2631… m/s, printed as 5.2630.
            Assert.Contains("5.2630", text); // 10 m in 1.9 s
        }

        [Fact]
        public async Task ForceVelocityReportOfTwoLoadsShowsThePersonTheTestAndTheLifts()
        {
            // Rows [timestamp, position m, velocity m/ms]: 0.5 m up at 1.25 m/s, then at 0.8 m/s.
            var test = await Lifts(t => new[] { (1000, 50), (2000, 80) }.Select(l => new DynamicStrengthTestResult(t) { Start = l.Item1, End = l.Item1 + 1000, ConcentricTime = 1, ExternalLoad = l.Item2 }),
                Enumerable.Range(1000, 2000).Select(t =>
                {
                    // The first lift starts at 1010 ms at 1.25 m/s; the second starts at 2010 ms
                    // at 0.8 m/s.
                    var (start, speed) = t < 2000 ? (1010, 1.25f) : (2010, 0.8f);
                    // The distance moved is capped at 500 / speed ms of movement, i.e. 0.5 m: 400
                    // ms at 1.25 m/s and 625 ms at 0.8 m/s. For example, at t = 1209, moved is
                    // 200, giving a position of 0.25 m.
                    var moved = Math.Clamp(t - start + 1, 0, (int)(500 / speed));
                    return new object[] { t, moved * speed / 1000, moved > 0 && t - start < 500 / speed ? speed / 1000 : 0f };
                }));
            var lifts = test.Results.Select(stored =>
            {
                // Each stored lift is recalculated from the samples, and the RecalculatedResult is
                // what goes into the report.
                test.Recalculate(stored);
                return (ITestResult)test.RecalculatedResult;
            }).ToList();

            var (tests, text) = FvReport(lifts);

            // The report's tests are the loaded test instance itself, not a copy.
            Assert.Same(test, tests.Single());
            Assert.Contains("Jane Doe", text);
            Assert.Contains("DynamicStrengthTest", text);
            // The lifting speed of the first lift, 1.25 m/s, appears in the text.
            Assert.Contains("1.25", text);
        }

        [Fact]
        public async Task ForceVelocitySummaryShowsMaxPowerOneRepMaxAndRatiosOfTheLifts()
        {
            // Stored lifts of 20, 50 and 80 kg on F = 1500 - 1000 v by a person of 80 kg.
            var test = await Lifts(t => new[] { (20, 1.2, 300), (50, 0.9, 600), (80, 0.6, 900) }.Select(l => new DynamicStrengthTestResult(t)
                    { ExternalLoad = l.Item1, ConcentricLoadAverage = l.Item1, ConcentricVelocityAverage = l.Item2, ConcentricForceAverage = l.Item3 }));

            // The stored results are passed as they are, with no recalculation, so the averages
            // given above are what the summary fits.
            var (_, text) = FvReport(test.Results.ToList());

            // Power 1500 v - 1000 v² peaks at 0.75 m/s; the load fit through (1.5 m/s, 0 kg) and the
            // lifts is L = 34.375 - 13.5 u + 0.625 u², u = (v - 1.05) / 0.15: 63.875 kg there, 159.5 kg at rest.
            Assert.Contains("562.5", text);
            // At v = 0.75, u = (0.75 - 1.05) / 0.15 = -2, so L = 34.375 + 27 + 2.5 = 63.875.
            Assert.Contains("63.875", text);
            // At v = 0, u = -7, so L = 34.375 + 94.5 + 30.625 = 159.5.
            Assert.Contains("159.5", text);
            Assert.Contains("7.0312", text); // 562.5 W / 80 kg
            Assert.Contains("1.9937", text); // 159.5 kg / 80 kg
        }

        [Fact]
        public async Task ForceVelocityCoverOfSevenGroupsDrawsEachGroup()
        {
            var test = await Lifts(t => new[] { (20, 1.2, 300), (50, 0.9, 600), (80, 0.6, 900) }.Select(l => new DynamicStrengthTestResult(t)
                { ExternalLoad = l.Item1, ConcentricLoadAverage = l.Item1, ConcentricVelocityAverage = l.Item2, ConcentricForceAverage = l.Item3 }));

            // Seven copies of the same group of lifts go into one cover report.
            var cover = await new DstReportComposer().CreateFvCoverReport(Enumerable.Repeat(test.Results.ToList(), 7).ToList());

            var chart = Assert.IsType<GraphElement>(Assert.Single(cover.ContentElements)).Chart;
            // The single chart of the cover has one Y axis of line width zero for each of the
            // seven groups.
            Assert.Equal(7, chart.YAxles.Count(y => y.LineStyle.LineWidth == 0));
        }

        [Fact]
        public async Task JointFlexibilityReportGivesTheRangeBetweenTheAngles()
        {
            var test = await Stored<JointFlexibilityTest>(TypeOfTest.JointFlexibilityTest, TestConditionCode.JointFlex, 6, 0, t =>
                new[] { new JointFlexibilityTestResult(t) { AttachmentPoint = "Left Knee", MinAngle = 10, MaxAngle = 120 } });

            var (content, _) = await Report(new JointFlexReportComposer(), test);

            var chart = content.OfType<GraphElement>().Single(e => e.Name == "LeftKneeGraph").Chart;
            // The range is MaxAngle minus MinAngle: 120 - 10 = 110.
            Assert.Equal("Range: 110", Assert.Single(chart.Annotations).Text);
        }

        [Fact]
        public async Task RunningEconomyReportShowsTheLeftRightAndTotalTable()
        {
            // Ten strides at 3.3 m/s, right 240 ms and left 260 ms on the ground.
            var test = await Stored<RunningEconomyTest>(TypeOfTest.RunningEconomyTest, TestConditionCode.RunEcoTimeIncrementation, 7, 21, t =>
                Enumerable.Range(1, 10).Select(i => new RunningEconomyTestResult(t)
                {
                    Stride = i, Side = i % 2 == 0 ? TestSide.Left : TestSide.Right, Velocity = 3.3, ContactTime = i % 2 == 0 ? 260 : 240,
                    FlightTime = 120, StepLength = 1.2, StepFreq = 2.75, LegStiffness = 9.5, VerticalStiffness = 21, StrideAngle = 2.5,
                    VerticalOscillation = 7.5, Imbalance = i % 2 == 0 ? 4 : -4
                }));

            // The report is made from the ten strides saved above.
            var (content, text) = await Report(new RunEcoReportComposer(), test);

            // The eight middle strides, four on each foot: right, left and both, each with its deviation.
            Assert.Contains(content, e => e.Name == "Average data table");
            // Spaces are removed before matching. Right has 240.00 with deviation 0, and left has
            // 260.00 with deviation 0. Both feet together average 250.00 with a population
            // deviation of 10.000, since every stride lies 10 ms from the mean.
            Assert.Contains("Contacttime[ms]240.000.0000260.000.0000250.0010.000", text.Replace(" ", ""));
            // The asymmetry row reads 4.0000 with a deviation of 0.0000.
            Assert.Contains("Asymmetry[%]4.00000.0000", text.Replace(" ", ""));
        }

        [Fact]
        public async Task RunningEconomyReportOfARecordingOnOneFootShowsItsTable()
        {
            // Ten strides at 3.3 m/s, all on the right foot, 240 ms on the ground.
            var test = await Stored<RunningEconomyTest>(TypeOfTest.RunningEconomyTest, TestConditionCode.RunEcoTimeIncrementation, 7, 21, t =>
                Enumerable.Range(1, 10).Select(i => new RunningEconomyTestResult(t)
                    { Stride = i, Side = TestSide.Right, Velocity = 3.3, ContactTime = 240, FlightTime = 120, StepLength = 1.2, StepFreq = 2.75 }));

            var (content, text) = await Report(new RunEcoReportComposer(), test);

            Assert.Contains(content, e => e.Name == "Average data table");
            // With strides on one foot only, the table is still built, and the right contact time
            // is 240.00 with deviation 0.
            Assert.Contains("Contacttime[ms]240.000.0000", text.Replace(" ", ""));
        }

        /// <summary> The common data row of the reports for an unsaved test of a new athlete. </summary>
        private static System.Data.DataRow CommonData(TestBase test)
        {
            // Person(0) is a new athlete who has never been saved.
            test.Person = new Person(0) { FirstName = "Jane", LastName = "Doe" };
            return new ReportsDataProviderService().GetCommonData(test, "").Rows[0];
        }

        [Fact]
        public void PolingTestWithoutResultsGivesTheCommonDataWithoutAPoleLength()
        {
            Lab.Services();
            var step = Lab.Step(TypeOfTest.PolingTest, TestConditionCode.InclinedSkiing, "ISK", TriggerType.Manual);

            // A poling test without results gives an empty pole length, not 0.
            Assert.Equal("", CommonData(new PolingTest(Lab.Type(TypeOfTest.PolingTest), step))["PoleLength"]);
        }

        [Fact]
        public void MetronomeOfTheCommonDataKeepsItsDecimalPointsInAGermanCulture()
        {
            Lab.Services();
            var step = Lab.Step(TypeOfTest.IsometricStregthTest, TestConditionCode.Trh, "TRH", TriggerType.Manual);
            // The metronome values are stored as template property strings written with decimal
            // points.
            step.Template.SetProperty("MetronomePeriod", "0.5");
            step.Template.SetProperty("MetronomeHertz", "1.5");
            step.Template.SetProperty("MetronomeRepsPerMin", "90");
            var culture = CultureInfo.CurrentCulture;
            // German formatting uses a decimal comma; the expected "0.5/1.5/90" shows the points
            // are kept.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal("0.5/1.5/90", CommonData(new IsometricStrengthTest(Lab.Type(TypeOfTest.IsometricStregthTest), step))["Metronome"]);
            }
            finally
            {
                // The caller's culture is restored even on failure, so later tests are not
                // affected by de-DE.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task PosturalSwayReportShowsItsTables()
        {
            // The sway of a centre of pressure circling 40 mm for 6 s.
            var test = await Stored<PosturalSwayTest>(TypeOfTest.PosturalSwayTest, TestConditionCode.QuietStandingEyesOpen30S, 3, 0, t =>
                new[] { new PosturalSwayTestResult(t) { RangeMl = 80, RangeAp = 80, PathLength = 754.38, Area = 5026.5, MeanPathVelocity = 125.66 } });
            // The result is read back from the reloaded test, and the report text is matched
            // against its values.
            var sway = Assert.IsType<PosturalSwayTestResult>(Assert.Single(test.Results));

            var (content, text) = await Report(new PosturalSwayReportComposer(), test);

            Assert.Contains(content, e => e.Name == "2D Sway Table");
            Assert.Contains("2-Dimensional parameters", text);
            // The values are formatted with the invariant culture, as the report prints them. An
            // area of 5026.5 is π × 40² mm², and a range of 80 is the circle's diameter.
            Assert.Contains(sway.PathLength.ToString("0.00", CultureInfo.InvariantCulture), text);
            Assert.Contains(sway.Area.ToString("0.0", CultureInfo.InvariantCulture), text);
        }
    }
}
