/*
 * Checks the export paths for isometric strength tests: rows written into a workbook sheet by one
 * reused export object, a C3D file, per-pull CSV files, a batch CSV export, and two helpers that
 * turn raw sample rows into export columns. The stored-test cases build raw samples and results by
 * hand, save them, and export the test read back after a restart, so the files depend on what the
 * store returns. Output goes to fresh temporary paths named with a new GUID, so runs do not share
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Template;
using C1.WPF.Excel;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.TestExport;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Services.Tools;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// Results of an isometric test written into the first sheet of a workbook by one export
    /// object, as the exporter reuses it for every result of the book.
    /// </summary>
    public class TestExportTests
    {
        [Fact]
        public void IsometricResultsBecomeRowsUnderOneHeaderWithTheirRfdSettings()
        {
            // The step and its single force unit are built in memory here, and nothing is saved.
            Lab.Services();
            var step = Lab.Step(TypeOfTest.IsometricStregthTest, TestConditionCode.Trh, "TRH", TriggerType.Manual, Lab.Unit(2, nameof(ForceUnit)));
            step.Template.Rfd = "Fixed";
            // RfdFrom and RfdTo come back in the sheet as a single "20 - 80" cell, and
            // IsoThreshold comes back as the string "100".
            step.Template.SetProperty("RfdFrom", "20");
            step.Template.SetProperty("RfdTo", "80");
            step.Template.SetProperty("IsoThreshold", "100");
            var test = new IsometricStrengthTest(Lab.Type(TypeOfTest.IsometricStregthTest), step)
            {
                Person = new Person(1) { FirstName = "Ana", LastName = "Novak" },
            };
            var book = new C1XLBook();
            // One export object writes both results. Each call adds a row under the header in the
            // book's first sheet, so row 1 holds the left pull and row 2 the right pull.
            var export = new IsometricTestExport();

            export.GetExcelSheet(new IsometricStrengthTestResult(test) { Taken = new DateTime(2026, 1, 2, 10, 30, 0), Side = TestSide.Left, MaximumForce = 2000, TimeToMaximumForce = 0.4, Rfd = 6250 }, book);
            export.GetExcelSheet(new IsometricStrengthTestResult(test) { Taken = new DateTime(2026, 1, 2, 10, 35, 0), Side = TestSide.Right, MaximumForce = 1800, Rfd = 5100 }, book);

            var sheet = book.Sheets[0];
            Assert.Equal("Max Force [N]", sheet[0, 6].Value);
            Assert.Equal(new object[] { "Ana Novak", "ISO", TestSide.Left, "100", 2000.0, 0.4, 6250.0, "Fixed", null, "20 - 80" },
                new[] { sheet[1, 0].Value, sheet[1, 1].Value, sheet[1, 4].Value, sheet[1, 5].Value, sheet[1, 6].Value, sheet[1, 7].Value, sheet[1, 8].Value, sheet[1, 9].Value, sheet[1, 10].Value, sheet[1, 11].Value });
            // Column 3 holds the time of day of Taken as a TimeSpan, and forces set as integers
            // come back as doubles.
            Assert.Equal(new object[] { TestSide.Right, 1800.0, new TimeSpan(10, 35, 0) }, new[] { sheet[2, 4].Value, sheet[2, 6].Value, sheet[2, 3].Value });
        }

        [Fact]
        public async Task AStoredForceRecordingBecomesAC3DFileWithOneAnalogChannelInNewtons()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.IsometricStregthTest, TestConditionCode.Trh, TriggerType.Manual, (2, 0));
            var test = new IsometricStrengthTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
            var data = new TestData(test, step.Template.UnitTypes[0]) { SampleRate = 1000 };
            // Force rises 2 N per sample: t = 1000 gives 0 N, 1001 gives 2 N and 1999 gives 1998
            // N.
            foreach (var t in Enumerable.Range(1000, 1000))
                data.RawData[t] = new object[] { t, (t - 1000) * 2f };
            test.Data.Add(data);
            test.Results.Add(new IsometricStrengthTestResult(test) { Start = 1000, End = 1999, Side = TestSide.Left });
            Assert.True(test.SaveAll());

            var stored = await Lab.Restarted(test);
            var path = Path.Combine(Path.GetTempPath(), $"force-{Guid.NewGuid():N}.c3d");
            // The export window 1000–1999 matches the result's span, which gives 1000 frames.
            new AdvancedTestExport(stored) { Start = 1000, End = 1999 }.SaveAs("c3d", path, new List<object> { true, 1000 });

            var file = File.ReadAllBytes(path);
            // Header: one analog measurement a frame, frames 1 to 1000 at 1000 Hz, one sample each.
            Assert.Equal((0x50, 1, 1, 1000, 1, 1000f), (file[1], BitConverter.ToInt16(file, 4), BitConverter.ToInt16(file, 6), BitConverter.ToInt16(file, 8),
                BitConverter.ToInt16(file, 18), BitConverter.ToSingle(file, 20)));
            // The parameter section is ASCII text, so the UNITS parameter name appears in the raw
            // bytes.
            Assert.Contains("UNITS", System.Text.Encoding.ASCII.GetString(file));
            // Frames hold the forces (offset 32767 added, scale 1).
            var frames = (BitConverter.ToInt16(file, 16) - 1) * 512;
            // C3D data blocks are 512 bytes and numbered from 1, so the header word at offset 16
            // gives the data start as (block − 1) × 512. With no 3D points and one analog float
            // per frame, frame i lies 4·i bytes past that start.
            Assert.Equal(new[] { 0f, 2f, 1998f }, new[] { 0, 1, 999 }.Select(i => BitConverter.ToSingle(file, frames + 4 * i) - 32767));
        }

        [Fact]
        public async Task EachOfTwoStoredPullsBecomesItsOwnCsvFile()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.IsometricStregthTest, TestConditionCode.Trh, TriggerType.Manual, (2, 0));
            var test = new IsometricStrengthTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = DateTime.Now };
            var data = new TestData(test, step.Template.UnitTypes[0]) { SampleRate = 1000 };
            foreach (var t in Enumerable.Range(1000, 2000))
                data.RawData[t] = new object[] { t, 500f };
            test.Data.Add(data);
            test.Results.Add(new IsometricStrengthTestResult(test) { TestNumber = 1, Start = 1000, End = 1999, Side = TestSide.Left });
            test.Results.Add(new IsometricStrengthTestResult(test) { TestNumber = 2, Start = 2000, End = 2999, Side = TestSide.Right });
            Assert.True(test.SaveAll());

            var stored = await Lab.Restarted(test);
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"pulls-{Guid.NewGuid():N}")).FullName;
            // The two results cover 1000–1999 and 2000–2999 of one data set, and each should give
            // its own CSV file.
            await new AdvancedTestExport(new[] { stored }).DirectExport("csv", folder);

            Assert.Equal(2, Directory.GetFiles(folder, "*.csv").Length);
        }

        [Fact]
        public async Task ABatchExportWritesTheRowsOfEachStoredPullIntoItsOwnFile()
        {
            await new AppBootstrapper().Start();
            var step = Lab.SeededStep(TypeOfTest.IsometricStregthTest, TestConditionCode.Trh, TriggerType.Manual, (2, 0));
            var tests = new List<TestBase>();
            foreach (var taken in new[] { DateTime.Now.AddMinutes(-1), DateTime.Now })
            {
                var test = new IsometricStrengthTest((TestType)step.Template.TestType, step) { Person = Lab.Athlete(), Taken = taken };
                var data = new TestData(test, step.Template.UnitTypes[0]) { SampleRate = 1000 };
                foreach (var t in Enumerable.Range(1000, 1000))
                    data.RawData[t] = new object[] { t, 500f };
                test.Data.Add(data);
                test.Results.Add(new IsometricStrengthTestResult(test) { TestNumber = 1, Start = 1000, End = 1999, Side = TestSide.Left });
                Assert.True(test.SaveAll());
                tests.Add(test);
            }
            // The first test is reloaded through a restart and the second is fetched by id from
            // the restarted store, so both come from storage.
            tests = new List<TestBase> { await Lab.Restarted(tests[0]), (TestBase)IoC.Get<IAppDataManager>().GetTest(tests[1].TestId) };
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"batch-{Guid.NewGuid():N}")).FullName;
            new AdvancedTestExport(tests).SaveAs("csvBatch", folder);

            // This reads the athlete's file ending in _02. Its 1001 lines are a header plus one
            // row per sample from 1000 to 1999, and each row holds the timestamp and the force
            // separated by a semicolon.
            var lines = File.ReadAllLines(folder + "\\Kari Lund_02.csv");
            Assert.Equal((1001, "1000", 2), (lines.Length, lines[1].Split(';')[0], lines[1].Split(';').Length));
        }

        [Fact]
        public void EveryColumnOfJointRowsIsKept()
        {
            var rows = new List<object[]> { new object[] { 0, (byte)10, 2.5f } };
            // The leading timestamp is left out and each remaining column comes back as floats,
            // with the byte 10 becoming 10f. Only the first value of each column is compared.
            Assert.Equal(new[] { 10f, 2.5f }, CommonCalc.GetSourceListElement(rows, (int)UnitTypeEnum.Joint, 3).Select(c => c[0]));
        }

        [Fact]
        public void APullKeepsTheColumnOfItsUnitWhenASecondUnitRecordedNothingInItsWindow()
        {
            Lab.Services();
            var step = Lab.Step(TypeOfTest.IsometricStregthTest, TestConditionCode.Trh, "TRH", TriggerType.Manual,
                Lab.Unit(2, nameof(ForceUnit)), Lab.Unit(2, nameof(ForceUnit)));
            var test = new IsometricStrengthTest(Lab.Type(TypeOfTest.IsometricStregthTest), step);
            // The first unit records the pull at 1000-1999 ms, the second only later, at 5000-5999 ms.
            foreach (var (unit, from) in step.Template.UnitTypes.Zip(new[] { 1000, 5000 }))
            {
                var data = new TestData(test, unit) { SampleRate = 1000 };
                foreach (var t in Enumerable.Range(from, 1000))
                    data.RawData[t] = new object[] { t, 500f };
                test.Data.Add(data);
            }
            var pull = new IsometricStrengthTestResult(test) { TestNumber = 1, Start = 1000, End = 1999, Side = TestSide.Left };

            var (panels, _, _) = CommonMethods.CreateExportData(test, CommonMethods.FindDataRange(pull).Item1);

            // Only the first unit has samples inside the 1000–1999 window, so a single panel with
            // its 1000 rows is expected. The second unit's samples at 5000–5999 lie outside that
            // window.
            Assert.Equal(1000, Assert.Single(panels).Data.Count);
        }
    }
}
