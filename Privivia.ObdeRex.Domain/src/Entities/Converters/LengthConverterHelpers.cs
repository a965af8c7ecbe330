/*
 * Length helpers used by HeightValueConverter that convert between centimetres and (feet, inches)
 * pairs, both returned as Tuple<float, float>. The centimetre result uses only Item1, and Item2 is
 * always 0.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Converters
{
    [ExcludeFromCodeCoverage]
    internal static class LengthConverterHelpers
    {
        internal static object ConvertFeetAndInchesToCm(object value)
        {
            var feet = 0f;
            var inches = 0f;

            switch (value)
            {
                case Tuple<float, float> tuple:
                    // A tuple of (5, 10) gives 152.4 + 25.4 = 177.8 cm, which is then rounded to
                    // one decimal on return.
                    feet = tuple.Item1 * Constants.FeetToCentimeters;
                    inches = tuple.Item2 * Constants.InchesToCentimeters;
                    break;

                default:
                    if (!float.TryParse(value.ToString(), out var cm))
                        break;
                    feet = cm;
                    inches = 0f;
                    break;
            }

            return new Tuple<float, float>((float)Math.Round(feet + inches,1), 0);
        }

        internal static Tuple<float, float> ConvertCmToFeetAndInches(object value)
        {
            float feet = 0f;
            float inches = 0f;
            // A null or unparsable value yields (0, 0), and parsing uses the current culture.
            if(float.TryParse(value?.ToString(),out float cm))
            {
                // Feet are floored from cm / 30.48 and the remainder is rounded to one
                // decimal of inches from cm / 2.54. For 180 cm: 5.906 floors to 5 ft, and
                // 70.866 − 60 gives 10.9 in.
                feet = (float)Math.Floor(cm / Constants.FeetToCentimeters);
                inches = (float)Math.Round((cm / Constants.InchesToCentimeters) - (feet * 12), 1);
            }
            return new Tuple<float, float>(feet, inches);
        }
    }
}
