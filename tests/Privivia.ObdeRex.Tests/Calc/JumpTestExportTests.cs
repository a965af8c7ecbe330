using C1.WPF.Excel;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.TestExport;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    public class JumpTestExportTests
    {
        [Fact]
        public void AJumpTestBecomesASheetWithOneRowPerJumpAndTheAverages()
        {
            var test = JumpTestTests.StoredJumpTest(TestConditionCode.Cmj, "CMJ",
                new object[] { 1000, (byte)1 },
                new object[] { 2000, (byte)0 }, new object[] { 2450, (byte)1 },
                new object[] { 4000, (byte)0 }, new object[] { 4550, (byte)1 });
            test.Recalculate();
            var book = new C1XLBook();

            new JumpTestExport().GetExcelSheet(test, book);

            var sheet = book.Sheets[1];
            Assert.Equal(2, sheet[2, 3].Value);
            Assert.Equal(75f, sheet[0, 3].Value);
            Assert.Equal("3 s", sheet[1, 3].Value);
            Assert.Equal(new object[] { 0.0, 1, 24.82, 0f, 450f }, new[] { sheet[7, 0].Value, sheet[7, 1].Value, sheet[7, 2].Value, sheet[7, 3].Value, sheet[7, 4].Value });
            Assert.Equal(new object[] { 2.0, 2, 37.08, 0f, 550f }, new[] { sheet[8, 0].Value, sheet[8, 1].Value, sheet[8, 2].Value, sheet[8, 3].Value, sheet[8, 4].Value });
            Assert.Equal("Averages", sheet[9, 0].Value);
            Assert.Equal(30.95, sheet[9, 2].Value);
            Assert.Equal(500.0, sheet[9, 4].Value);
        }
    }
}
