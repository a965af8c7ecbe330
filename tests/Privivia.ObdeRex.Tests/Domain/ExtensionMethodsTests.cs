/*
 * Each test checks shared extension helpers with fixed inputs and expected outputs: statistics,
 * cutting and rounding of decimals, byte slicing and bit tests, list splitting, and colour
 * conversion from a packed ARGB int. None of them starts the program or shares state with another
 * test.
 */
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Xunit;

namespace Privivia.ObdeRex.Tests.Domain
{
    /// <summary>
    /// The extension methods results, packets and tables rest on.
    /// </summary>
    public class ExtensionMethodsTests
    {
        [Fact]
        public void StandardDeviationIsThePopulationOneAndZeroForOneValue()
        {
            // The mean is 5 and the squared deviations sum to 32; 32 / 8 = 4 gives 2, while
            // dividing by n - 1 would give about 2.14, so this pins the population form.
            Assert.Equal(2, new double[] { 2, 4, 4, 4, 5, 5, 7, 9 }.StdDev());
            Assert.Equal(0, new double[] { 3 }.StdDev());
            // A null sequence yields 0 instead of throwing.
            Assert.Equal(0, ((IEnumerable<double>)null).StdDev());
        }

        [Fact]
        public void DisplayedValuesAreCutOrRoundedOnDecimalDigits()
        {
            Assert.Equal(3.14f, 3.14159f.TruncateFloat(2));
            // Digits are dropped toward zero, so -1.239 becomes -1.23 rather than -1.24.
            Assert.Equal(-1.23f, (-1.239f).TruncateFloat(2));
            Assert.Equal(0f, float.NaN.TruncateFloat(2));
            // The float 0.125 sits exactly on the midpoint and comes out as 0.12, not 0.13.
            Assert.Equal(0.12, 0.125f.RoundFloatDoubleOut(2));
            Assert.Equal(2.7, 2.75d.TruncateDouble(1));
        }

        [Fact]
        public void PacketBytesAndStatusBitsAreRead()
        {
            var packet = new byte[] { 1, 2, 3, 4, 5 };

            Assert.Equal(new byte[] { 2, 3, 4 }, packet.SubArray(1, 3));
            // 5 is binary 101, with bits counted from zero: bit 2 (value 4) is set and bit 1
            // (value 2) is clear.
            Assert.True(5.IsBitSet(2));
            Assert.False(5.IsBitSet(1));
        }

        [Fact]
        public void ListsAreSplitIntoGroupsUpToTheStartLimit()
        {
            var items = Enumerable.Range(1, 10).ToList();

            Assert.Equal(new[] { 4, 4, 2 }, ExtensionMethods.SplitList(items, 4).Select(g => g.Count));
            // Groups of 3 start at items 1 and 4; a third group would start at item 7, past the
            // limit of 5, so only two groups come back.
            Assert.Equal(new[] { 1, 4 }, ExtensionMethods.SplitList(items, 3, 5).Select(g => g.First()));
            // An empty list still gives one group.
            Assert.Single(ExtensionMethods.SplitList(new List<int>(), 3));
        }

        [Fact]
        public void APackedArgbIntBecomesThatColour()
        {
            // 0xFFFF0000 is above int.MaxValue, so unchecked is needed to pass it as a negative
            // int with alpha FF and red FF.
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), unchecked((int)0xFFFF0000).ToMediaColor().ToArgb());
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), unchecked((int)0xFFFF0000).ToDrawingColor().ToArgb());
        }
    }
}
