/*
 * Starts the program, switches the shared unit-of-mass setting to pounds, and checks that
 * MassConverter.ConvertBack stores an edited value in kilograms. The setting is read from IoC, so
 * the test changes it in place and puts it back in a finally block.
 */
using System.Globalization;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Xunit;

namespace Privivia.ObdeRex.Tests.Domain
{
    /// <summary>
    /// A mass the user edits through MassConverter goes back to kilograms in the started program.
    /// </summary>
    public class MassConverterTests
    {
        [Fact]
        public async Task AnEditedPoundValueWithDisplayOptionsIsStoredInKilograms()
        {
            await new AppBootstrapper().Start();
            var settings = IoC.Get<ISystemSettings>();
            var unit = settings.UnitOfMass;
            // The setting is set before the converter is made and used, because ConvertBack takes
            // its source unit from it.
            settings.UnitOfMass = UnitOfMass.Pound;
            try
            {
                var converter = new MassConverter();

                // The display options in the parameter string do not stop the conversion: 10
                // pounds come back as about 4.536 kg, compared to eight decimal places.
                Assert.Equal(4.53592372, (double)converter.ConvertBack(10d, typeof(double), "withunits|decimals*1", CultureInfo.InvariantCulture), 8);
                // The "kilogram" parameter overrides the pound setting, so the value passes
                // through unchanged.
                Assert.Equal(10d, converter.ConvertBack(10d, typeof(double), "kilogram", CultureInfo.InvariantCulture));
            }
            finally
            {
                // This restores the shared setting even when an assertion fails, so later tests
                // see the unit they expect.
                settings.UnitOfMass = unit;
            }
        }
    }
}
