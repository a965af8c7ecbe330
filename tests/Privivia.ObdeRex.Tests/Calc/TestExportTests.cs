using System;
using C1.WPF.Excel;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.TestExport;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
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
            Lab.Services();
            var step = Lab.Step(TypeOfTest.IsometricStregthTest, TestConditionCode.Trh, "TRH", TriggerType.Manual, Lab.Unit(2, nameof(ForceUnit)));
            step.Template.Rfd = "Fixed";
            step.Template.SetProperty("RfdFrom", "20");
            step.Template.SetProperty("RfdTo", "80");
            step.Template.SetProperty("IsoThreshold", "100");
            var test = new IsometricStrengthTest(Lab.Type(TypeOfTest.IsometricStregthTest), step)
            {
                Person = new Person(1) { FirstName = "Ana", LastName = "Novak" },
            };
            var book = new C1XLBook();
            var export = new IsometricTestExport();

            export.GetExcelSheet(new IsometricStrengthTestResult(test) { Taken = new DateTime(2026, 1, 2, 10, 30, 0), Side = TestSide.Left, MaximumForce = 2000, TimeToMaximumForce = 0.4, Rfd = 6250 }, book);
            export.GetExcelSheet(new IsometricStrengthTestResult(test) { Taken = new DateTime(2026, 1, 2, 10, 35, 0), Side = TestSide.Right, MaximumForce = 1800, Rfd = 5100 }, book);

            var sheet = book.Sheets[0];
            Assert.Equal("Max Force [N]", sheet[0, 6].Value);
            Assert.Equal(new object[] { "Ana Novak", "ISO", TestSide.Left, "100", 2000.0, 0.4, 6250.0, "Fixed", null, "20 - 80" },
                new[] { sheet[1, 0].Value, sheet[1, 1].Value, sheet[1, 4].Value, sheet[1, 5].Value, sheet[1, 6].Value, sheet[1, 7].Value, sheet[1, 8].Value, sheet[1, 9].Value, sheet[1, 10].Value, sheet[1, 11].Value });
            Assert.Equal(new object[] { TestSide.Right, 1800.0, new TimeSpan(10, 35, 0) }, new[] { sheet[2, 4].Value, sheet[2, 6].Value, sheet[2, 3].Value });
        }
    }
}
