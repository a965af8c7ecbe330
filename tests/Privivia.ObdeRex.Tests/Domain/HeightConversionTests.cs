using System;
using System.Reflection;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Xunit;

namespace Privivia.ObdeRex.Tests.Domain
{
    /// <summary>
    /// The centimetre and feet-and-inches conversions HeightValueConverter uses for a person's
    /// height (the converter itself is WPF; its helpers are called as it calls them).
    /// </summary>
    public class HeightConversionTests
    {
        private static readonly Type Helpers =
            typeof(Constants).Assembly.GetType("Privivia.ObdeRex.Domain.Entities.Converters.LengthConverterHelpers");

        private static object Call(string name, object value) =>
            Helpers.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new[] { value });

        [Fact]
        public void CentimetresBecomeWholeFeetAndInchesToOneDecimal()
        {
            Assert.Equal(new Tuple<float, float>(5, 10.9f), Call("ConvertCmToFeetAndInches", 180f));
            Assert.Equal(new Tuple<float, float>(0, 0), Call("ConvertCmToFeetAndInches", null));
        }

        [Fact]
        public void FeetAndInchesBecomeCentimetresToOneDecimal()
        {
            Assert.Equal(new Tuple<float, float>(177.8f, 0), Call("ConvertFeetAndInchesToCm", new Tuple<float, float>(5, 10)));
        }
    }
}
