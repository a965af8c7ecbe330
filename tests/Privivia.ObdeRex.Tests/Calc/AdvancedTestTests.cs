using System.Linq;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Tests.Net;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary>
    /// A segmented raw data (advanced) test on the simulated contact mat, paused once in between:
    /// each recorded stretch is a segment, stored, read back after a restart and kept by a
    /// recalculation.
    /// </summary>
    public class AdvancedTestTests
    {
        [Fact]
        public async Task SegmentsAreStoredReadBackAfterARestartAndKeptByARecalculation()
        {
            AdvancedTest test = null;
            using (var link = await JumpTestTests.MatLink())
            {
                var step = Lab.SeededStep(TypeOfTest.RawDataTest, TestConditionCode.Con, TriggerType.Manual, (UnitLink.MatMseId, UnitLink.MatMainboard));
                await Lab.Live(step, link.Unit<IrMatUnit>(), (type, s) => test = new AdvancedTest(type, s) { Segmented = true }, mat =>
                {
                    mat.ProcessData(JumpTestTests.Edges((1000, 1), (1200, 0), (1500, 1), (2000, 0)));
                    test.Pause();
                    test.UnPause();
                    mat.ProcessData(JumpTestTests.Edges((2600, 1), (3000, 0), (4100, 1)));
                    test.Pause();
                });
            }

            // The first segment runs from the test's start (offset 0), the second from the first
            // sample after the resume; each ends at the last sample before its pause.
            var live = Segments(test);
            Assert.Equal(new[] { (0, 2000), (2600, 4100) }, live);

            var stored = await Lab.Restarted(test);
            Assert.Equal(live, Segments(stored));

            // A recalculation keeps the segments, stored anew.
            stored.Recalculate();
            Assert.Equal(live, Segments(stored));
            Assert.Equal(live, Segments(await Lab.Restarted(test)));

            // Segments the user selects and clears stay cleared.
            foreach (var segment in stored.Results)
                segment.IsSelected = true;
            stored.Clear(ClearDataType.SelectedItems, stored.Results.ToList());
            Assert.Empty(Segments(stored));
        }

        private static (int Start, int End)[] Segments(ITestBase test) =>
            test.Results.Cast<AdvancedTestResult>().Select(r => (r.Start, r.End)).OrderBy(s => s).ToArray();
    }
}
