using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.LicenseManager;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Reports.ReportComponents.Interfaces;
using Privivia.ObdeRex.Reports.ReportComponents.Models;
using Privivia.ObdeRex.Reports.ReportServices;
using Privivia.ObdeRex.Reports.ReportServices.Composer;
using Privivia.ObdeRex.Tests.Calc;
using Privivia.ObdeRex.Tests.Data;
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
        public ReportTests()
        {
            Lab.Services();
            Licensed();
        }

        /// <summary> The lab's services with the program's licence checker. </summary>
        private static void Licensed()
        {
            var lab = IoC.GetInstance;
            var licence = new LicenseChecker();
            IoC.GetInstance = (service, key) => service == typeof(ILicenseChecker) ? licence : lab(service, key);
        }

        private static TemplateProtocolStep Step(TypeOfTest testType, string typeName, TestConditionCode condition, string code, string name, TemplateUnit unit) =>
            Named(Lab.Step(testType, condition, code, TriggerType.Manual, unit), typeName, name);

        private static TemplateProtocolStep Named(TemplateProtocolStep step, string typeName, string name)
        {
            ((TestType)step.Template.TestType).Name = typeName;
            ((TestCondition)step.Template.Condition).Name = name;
            step.Template.Description = name;
            return step;
        }

        private static Person JaneDoe() => new(1) { FirstName = "Jane", LastName = "Doe" };

        /// <summary>Squat jumps on a contact mat, fed the mat's edges (time, 1 = contact).</summary>
        private static JumpTest SquatJumps(params (int Time, byte Edge)[] matEdges)
        {
            var mat = Lab.Unit(1, nameof(IrMatUnit));
            var test = new JumpTest(Lab.Type(TypeOfTest.JumpTest),
                Step(TypeOfTest.JumpTest, "Jump test", TestConditionCode.BilateralSquatJump, "SJ", "Squat jump", mat))
            {
                Person = JaneDoe()
            };
            test.Person.Biometrics.Add(new Biometrics { Weight = 70, DateAndTime = DateTime.Today.AddDays(-1) });
            var processIrMat = typeof(JumpTest).GetMethod("ProcessIrMat", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (var (time, edge) in matEdges)
            {
                processIrMat.Invoke(test, new object[] { new DataReceivedEventArgs { Data = new object[] { time, edge }, ShouldSave = true }, mat });
            }
            return test;
        }

        private static async Task<(IReportElement[] Content, string Text)> Report(IReportComposer composer, TestBase test)
        {
            var report = await composer.CreateReport(test);
            var pdf = new MlReportBuilder().Configure(report).GeneratePdf();
            using var document = PdfDocument.Open(pdf);
            return (report.ContentElements.ToArray(), string.Join("\n", document.GetPages().Select(p => p.Text)));
        }

        [Fact]
        public async Task JumpReportShowsThePersonTheTestAndTheBestJump()
        {
            // Standing on the mat, then jumps of 500 ms and 450 ms flight.
            var test = SquatJumps((500, 1), (800, 0), (1300, 1), (1700, 0), (2150, 1));
            Assert.Equal(2, test.Results.Count);

            var (content, text) = await Report(new JumpReportComposer(), test);

            Assert.Contains(content, e => e is GraphElement);
            Assert.Contains("Jane Doe", text);
            Assert.Contains("Jump test", text);
            Assert.Contains("30.646", text); // 9.80665 × 0.5² / 0.08 cm, the higher jump
        }

        [Fact]
        public async Task IsometricReportShowsThePersonTheTestAndThePeakForce()
        {
            var load = Lab.Unit(2, nameof(ForceUnit));
            var step = Step(TypeOfTest.IsometricStregthTest, "Isometric strength", TestConditionCode.Trh, "TRH", "Isometric pull", load);
            step.Template.SetProperty("IsoThreshold", "100");
            var test = new IsometricStrengthTest(Lab.Type(TypeOfTest.IsometricStregthTest), step) { Person = JaneDoe() };
            Lab.Set(test, nameof(TestBase.TestId), 7);
            // Two pulls rising at 5 N/ms, to 2000 N and to 1500 N, each let go after 800 ms.
            Lab.Stored(test, load, Enumerable.Range(1000, 2000).Select(t => new object[]
                { t, t % 1000 >= 900 ? 0f : Math.Min(t < 2000 ? 2000 : 1500, Math.Max(0, (t % 1000 - 100) * 5f)) }));
            var pulls = new[] { 1000, 2000 }.Select(start =>
                new IsometricStrengthTestResult(test) { Start = start, End = start + 1000, MaximumForce = -1, Side = TestSide.Both }).ToList();
            Lab.StoredResults.AddRange(pulls);
            pulls.ForEach(test.Recalculate);
            Assert.Equal(new[] { 2000.0, 1500.0 }, test.Results.Cast<IsometricStrengthTestResult>().Select(r => (double)r.MaximumForce));

            var (content, text) = await Report(new IsoReportComposer(), test);

            Assert.Contains(content, e => e is TableElement);
            Assert.Contains("Jane Doe", text);
            Assert.Contains("Isometric strength", text);
            Assert.Contains("2000", text);
        }

        [Fact]
        public async Task SprintReportShowsThePersonTheTestAndTheSplits()
        {
            var gates = Lab.Unit(5, nameof(PhotocellUnit));
            var test = new SpeedTest(Lab.Type(TypeOfTest.SingleSprintTest),
                Step(TypeOfTest.SingleSprintTest, "Sprint test", TestConditionCode.SprintTurnaround, "SST", "Sprint with turnaround", gates)) { Person = JaneDoe() };
            test.ProtocolStep.Template.SetProperty("StartMode", ((int)StartModes.FirstCellHit).ToString());
            typeof(SpeedTest).GetField("_startMode", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(test, StartModes.FirstCellHit);
            // Three photocells 0, 10 and 20 m along, each broken for 30 ms: passed at 1.0 s, 2.9 s and 4.5 s.
            var cells = new[] { (1, 0f, 1000), (2, 10f, 2900), (3, 20f, 4500) }
                .SelectMany(c => new[] { new SprintCell { Index = c.Item1, Dist = c.Item2, Timestamp = c.Item3, Edge = 1 },
                                         new SprintCell { Index = c.Item1, Dist = c.Item2, Timestamp = c.Item3 + 30, Edge = 0 } });
            typeof(SpeedTest).GetMethod("ParseSprintResults", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(test, new object[] { cells.GroupBy(c => (float)c.Index), false });
            Assert.Equal(new[] { 1.9, 3.5 }, test.Results.Cast<SpeedTestResult>().Select(r => Math.Round(r.RunTime, 3)));

            var (content, text) = await Report(new SpeedReportComposer(), test);

            Assert.Contains(content, e => e.Name == "Intervals Table");
            Assert.Contains("Jane Doe", text);
            Assert.Contains("Sprint test", text);
            Assert.Contains("5.2630", text); // 10 m in 1.9 s
        }

        [Fact]
        public void ForceVelocityReportOfTwoLoadsShowsThePersonTheTestAndTheLifts()
        {
            var encoder = Lab.Unit(1, nameof(EncoderUnit));
            var test = new DynamicStrengthTest(Lab.Type(TypeOfTest.DynamicStregthTest),
                Step(TypeOfTest.DynamicStregthTest, "Dynamic strength", TestConditionCode.Con, "CON", "Concentric lift", encoder)) { Person = JaneDoe() };
            Lab.Set(test, nameof(TestBase.TestId), 7);
            test.TimestampOffset = 1000;
            // Rows [timestamp, position m, velocity m/ms]: 0.5 m up at 1.25 m/s, then at 0.8 m/s.
            Lab.Stored(test, encoder, Enumerable.Range(1000, 2000).Select(t =>
            {
                var (start, speed) = t < 2000 ? (1010, 1.25f) : (2010, 0.8f);
                var moved = Math.Clamp(t - start + 1, 0, (int)(500 / speed));
                return new object[] { t, moved * speed / 1000, moved > 0 && t - start < 500 / speed ? speed / 1000 : 0f };
            }));
            Lab.StoredResults.Add(new DynamicStrengthTestResult(test) { Start = 0, End = 1000, ConcentricTime = 1, ExternalLoad = 50 });
            Lab.StoredResults.Add(new DynamicStrengthTestResult(test) { Start = 1000, End = 2000, ConcentricTime = 1, ExternalLoad = 80 });
            var lifts = test.Results.Select(stored =>
            {
                test.Recalculate(stored);
                return (ITestResult)test.RecalculatedResult;
            }).ToList();

            var (report, tests) = new DstReportComposer().CreateFvReports(new List<List<ITestResult>> { lifts }).Single();
            var pdf = new MlReportBuilder().Configure(report).GeneratePdf();
            using var document = PdfDocument.Open(pdf);
            var text = string.Join("\n", document.GetPages().Select(p => p.Text));

            Assert.Same(test, tests.Single());
            Assert.Contains("Jane Doe", text);
            Assert.Contains("Dynamic strength", text);
            Assert.Contains("1.25", text);
        }

        /// <summary>
        /// A test the program took on a new template of the seeded type and condition, saved with
        /// its results and loaded back after a new start, as a stored test's report is made.
        /// </summary>
        private static async Task<TestBase> Stored<T>(TypeOfTest type, TestConditionCode condition, byte mseId,
            byte mainboardId, Func<T, IEnumerable<ITestResult>> results) where T : TestBase
        {
            await new AppBootstrapper().Start();
            var person = new Person(0) { FirstName = "Jane", LastName = "Doe" };
            person.Biometrics.Add(new Biometrics { Weight = 80, DateAndTime = DateTime.Today.AddDays(-1) });
            var (test, _) = AppDataManagerTests.Taken<T>(type, condition, mseId, mainboardId, person);
            foreach (var result in results(test))
                test.Results.Add(result);
            Assert.True(test.SaveAll());

            await new AppBootstrapper().Start();
            return (TestBase)IoC.Get<IAppDataManager>().GetTest(test.TestId);
        }

        [Fact]
        public void ForceVelocitySummaryShowsMaxPowerOneRepMaxAndRatiosOfTheLifts()
        {
            var test = new DynamicStrengthTest(Lab.Type(TypeOfTest.DynamicStregthTest),
                Step(TypeOfTest.DynamicStregthTest, "Dynamic strength", TestConditionCode.Con, "CON", "Concentric lift", Lab.Unit(1, nameof(EncoderUnit)))) { Person = JaneDoe() };
            test.Person.Biometrics.Add(new Biometrics { Weight = 80, DateAndTime = DateTime.Today.AddDays(-1) });
            // Stored lifts of 20, 50 and 80 kg on F = 1500 - 1000 v.
            var lifts = new[] { (20, 1.2, 300), (50, 0.9, 600), (80, 0.6, 900) }.Select(l => (ITestResult)new DynamicStrengthTestResult(test)
                { ExternalLoad = l.Item1, ConcentricLoadAverage = l.Item1, ConcentricVelocityAverage = l.Item2, ConcentricForceAverage = l.Item3 }).ToList();

            var (report, _) = new DstReportComposer().CreateFvReports(new List<List<ITestResult>> { lifts }).Single();
            using var document = PdfDocument.Open(new MlReportBuilder().Configure(report).GeneratePdf());
            var text = string.Join("\n", document.GetPages().Select(p => p.Text));

            // Power 1500 v - 1000 v² peaks at 0.75 m/s; the load fit through (1.5 m/s, 0 kg) and the
            // lifts is L = 34.375 - 13.5 u + 0.625 u², u = (v - 1.05) / 0.15: 63.875 kg there, 159.5 kg at rest.
            Assert.Contains("562.5", text);
            Assert.Contains("63.875", text);
            Assert.Contains("159.5", text);
            Assert.Contains("7.0312", text); // 562.5 W / 80 kg
            Assert.Contains("1.9937", text); // 159.5 kg / 80 kg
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

            var (content, text) = await Report(new RunEcoReportComposer(), test);

            // The eight middle strides, four on each foot: right, left and both, each with its deviation.
            Assert.Contains(content, e => e.Name == "Average data table");
            Assert.Contains("Contacttime[ms]240.000.0000260.000.0000250.0010.000", text.Replace(" ", ""));
            Assert.Contains("Asymmetry[%]4.00000.0000", text.Replace(" ", ""));
        }

        [Fact]
        public async Task PosturalSwayReportShowsItsTables()
        {
            // The sway of a centre of pressure circling 40 mm for 6 s.
            var test = await Stored<PosturalSwayTest>(TypeOfTest.PosturalSwayTest, TestConditionCode.QuietStandingEyesOpen30S, 3, 0, t =>
                new[] { new PosturalSwayTestResult(t) { RangeMl = 80, RangeAp = 80, PathLength = 754.38, Area = 5026.5, MeanPathVelocity = 125.66 } });
            var sway = Assert.IsType<PosturalSwayTestResult>(Assert.Single(test.Results));

            var (content, text) = await Report(new PosturalSwayReportComposer(), test);

            Assert.Contains(content, e => e.Name == "2D Sway Table");
            Assert.Contains("2-Dimensional parameters", text);
            Assert.Contains(sway.PathLength.ToString("0.00", CultureInfo.InvariantCulture), text);
            Assert.Contains(sway.Area.ToString("0.0", CultureInfo.InvariantCulture), text);
        }

        [Fact]
        public async Task JumpTestWithoutResultsGivesTheHeaderOnly()
        {
            var (content, text) = await Report(new JumpReportComposer(), SquatJumps());

            Assert.Empty(content);
            Assert.Contains("Jane Doe", text);
            Assert.Contains("Squat jump", text);
        }
    }
}
