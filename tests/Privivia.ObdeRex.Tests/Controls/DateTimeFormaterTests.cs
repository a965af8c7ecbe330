using System;
using System.Globalization;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Controls;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.System;
using Xunit;

namespace Privivia.ObdeRex.Tests.Controls
{
    /// <summary>
    /// Typed dates of the date fields: digits are split and read in the UI culture of the settings.
    /// </summary>
    public class DateTimeFormaterTests : IDisposable
    {
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

        private static void UseCulture(string name)
        {
            CultureInfo.CurrentCulture = new CultureInfo(name);
            var settings = new MlSettings { UiCulture = new Language { Name = name } };
            // The logger too: network threads of an earlier test's program log as they end.
            IoC.GetInstance = (type, key) => type == typeof(ILogger) ? NullLogger.Instance : settings;
        }

        public void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
        }

        [Fact]
        public void UsDigitsBecomeTheShortDateAndATypedTimeIsDropped()
        {
            UseCulture("en-US");

            Assert.Equal("12/15/2011", DateTimeFormater.VerifyDateTime("12152011"));
            Assert.Equal("1/2/2025", DateTimeFormater.VerifyDateTime("1225 10:30"));
            Assert.Equal("", DateTimeFormater.VerifyDateTime("12345"));
        }

        [Fact]
        public void OtherCulturesJoinDigitsWithTheirSeparatorAndKeepATypedOne()
        {
            UseCulture("de-DE");

            Assert.Equal("15.12.2011", DateTimeFormater.VerifyDateTime("15122011"));
            Assert.Equal("15-12-11", DateTimeFormater.VerifyDateTime("15-12-11"));
            Assert.Throws<FormatException>(() => DateTimeFormater.VerifyDateTime("31022011"));
        }
    }
}
