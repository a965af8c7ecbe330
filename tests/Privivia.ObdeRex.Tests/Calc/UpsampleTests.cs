using System;
using System.Linq;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Services.Calc;
using Xunit;

namespace Privivia.ObdeRex.Tests.Calc
{
    /// <summary> Resampling of a signal through the natural cubic spline, as the sprint calculations use it. </summary>
    public class UpsampleTests
    {
        [Fact]
        public async Task SamplesAreResampledAlongTheSplineAndAMissingSignalGivesNothing()
        {
            // The program's logger takes the warning about the missing signal.
            await new AppBootstrapper().Start();
            var x = new[] { 0f, 10f, 20f, 30f, 40f };
            var y = x.Select(v => (float)Math.Sin(v / 10)).ToArray();
            var newX = Array.Empty<float>();

            var newY = GenericCalc.Upsample(x, y, 100, 1000, ref newX);

            Assert.Equal(50, newY.Length);
            Assert.Equal(0f, newX[0]);
            Assert.Equal(40f, newX[^1]);
            // Through the end samples, and between them on the curve, not on the straight line.
            Assert.Equal(y[0], newY[0], 4);
            Assert.Equal(y[^1], newY[^1], 4);
            var i = Array.FindIndex(newX, v => v >= 15f);
            Assert.Equal(Math.Sin(newX[i] / 10), newY[i], 0.02);
            var straight = y[1] + (y[2] - y[1]) * (newX[i] - 10) / 10;
            Assert.True(Math.Abs(newY[i] - straight) > 0.03);

            Assert.Empty(GenericCalc.Upsample(null, y, 100, 1000, ref newX));
        }
    }
}
