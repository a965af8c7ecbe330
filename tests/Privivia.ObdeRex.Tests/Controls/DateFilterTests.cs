/*
 * Checks the applied-filter text of a DateFilter under a fixed en-US culture. xUnit builds a new
 * instance for each test and disposes it afterwards, so the constructor sets the culture and
 * Dispose puts the earlier one back.
 */
using System;
using System.Globalization;
using Privivia.ObdeRex.Controls;
using Xunit;

namespace Privivia.ObdeRex.Tests.Controls
{
    /// <summary>
    /// The text a date filter shows for its range, open at either end.
    /// </summary>
    public class DateFilterTests : IDisposable
    {
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

        public DateFilterTests()
        {
            // Fixes the short-date format, so the expected strings such as 1/5/2020 do not depend
            // on the machine's culture.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
        }

        [Fact]
        public void TheAppliedTextFollowsBothDatesAndKeepsTheDashWhenOneIsOpen()
        {
            var filter = new DateFilter { DateFrom = new DateTime(2020, 1, 5) };
            Assert.Equal("1/5/2020 - ", filter.AppliedFilterString);

            filter.DateTo = new DateTime(2020, 2, 1);
            Assert.Equal("1/5/2020 - 2/1/2020", filter.AppliedFilterString);

            filter.DateFrom = null;
            Assert.Equal(" - 2/1/2020", filter.AppliedFilterString);

            filter.DateTo = null;
            // With both dates cleared the text is empty, not a lone dash.
            Assert.Equal("", filter.AppliedFilterString);
        }
    }
}
