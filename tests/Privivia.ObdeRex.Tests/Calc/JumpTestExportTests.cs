/*
 * Exports a recalculated countermovement jump test, taken live on the simulated mat, to an Excel
 * workbook and checks cells of the sheet written for it.
 */
using System.Threading.Tasks;
using C1.WPF.Excel;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.TestExport;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    public class JumpTestExportTests
    {
        [Fact]
        public async Task AJumpTestBecomesASheetWithOneRowPerJumpAndTheAverages()
        {
            ITestBase test;
            using (var link = await JumpTestTests.MatLink())
            {
                // Contacts run 1000 to 2000 and 2450 to 4000, leaving flights of 450 ms and 550
                // ms, which reappear as 450f and 550f in column 4.
                test = await JumpTestTests.LiveOnTheMat(link, TestConditionCode.Cmj, (1000, 1), (2000, 0), (2450, 1), (4000, 0), (4550, 1));
            }

            var stored = await Lab.Restarted(test);
            stored.Recalculate();
            var book = new C1XLBook();

            new JumpTestExport().GetExcelSheet(stored, book);

            var sheet = book.Sheets[1];
            Assert.Equal(2, sheet[2, 3].Value);
            Assert.Equal(75f, sheet[0, 3].Value);
            Assert.Equal("3 s", sheet[1, 3].Value);
            // The heights 24.82 and 37.08 match 9.80665 × t² / 8 in cm for those flights, and the
            // Averages row holds their mean, 30.95, beside the mean flight of 500.
            Assert.Equal(new object[] { 0.0, 1, 24.82, 0f, 450f }, new[] { sheet[7, 0].Value, sheet[7, 1].Value, sheet[7, 2].Value, sheet[7, 3].Value, sheet[7, 4].Value });
            Assert.Equal(new object[] { 2.0, 2, 37.08, 0f, 550f }, new[] { sheet[8, 0].Value, sheet[8, 1].Value, sheet[8, 2].Value, sheet[8, 3].Value, sheet[8, 4].Value });
            Assert.Equal("Averages", sheet[9, 0].Value);
            Assert.Equal(30.95, sheet[9, 2].Value);
            Assert.Equal(500.0, sheet[9, 4].Value);
        }
    }
}
