/*
 * Turns a speed held in metres per second into display text or numbers for WPF bindings, in m/s or
 * mph, and converts edited values back. Convert splits the binding parameter on '|', stores the
 * options in the private fields, then calls GenerateValue and GenerateUnits, which read those
 * fields; ConvertValue does the unit scaling. The options live on the instance and are reset at
 * the start of every call, so a call without a parameter uses the defaults. The global unit comes
 * from ISystemSettings, fetched through the Caliburn.Micro container when the converter is
 * created.
 */
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Privivia.ObdeRex.Domain.Entities.Converters;

public class VelocityConverter : IValueConverter
{
    #region Private fields

    /// <summary>
    /// Read on every conversion, so a change of the global system of measurement shows on the next
    /// binding update.
    /// </summary>
    private readonly ISystemSettings _settings = IoC.Get<ISystemSettings>();

    /// <summary>
    /// Set by "OnlyUnits": Convert returns just the unit label and ignores the value.
    /// </summary>
    private bool _onlyUnits;

    /// <summary>
    /// Specifies how many decimals the property will have
    /// Example: "Decimals*2" will result in 2 decimal places
    /// </summary>
    private (bool, int) _decimals = (false, 0);

    /// <summary>
    /// Specifies if the converter should have its own system of measurement
    /// Example: "OwnSom*Yards" will make converter display miles per hour and not meters per second.
    /// </summary>
    private (bool, SystemOfMeasurement) _ownSom = (false, SystemOfMeasurement.Meters);

    /// <summary>
    /// Set by "Format*pattern". The pattern may hold only '#', '0' and '.', so "Format*0.00" is
    /// kept and "Format*0,0" is ignored.
    /// </summary>
    private (bool, string) _format = (false, "");

    /// <summary>
    /// Set by "WithUnits": the value and the unit label are joined with a space, as "22.37 mph".
    /// </summary>
    private bool _withUnits;

    /// <summary>
    /// Set by "Truncate": when Decimals is also set, extra digits are cut through TruncateDouble
    /// instead of rounded by Math.Round.
    /// </summary>
    private bool _truncate;

    #endregion Private fields

    #region Public Methods

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        object returnVal;

        var runtimeParameters = false;
        if (parameter != null && parameter is string paramString && !paramString.IsNullOrEmpty())
            runtimeParameters = true;

        // Every option is reset first, so flags from an earlier parameter string do not carry
        // into this one.
        _onlyUnits = false;
        _withUnits = false;
        _truncate = false;
        _decimals = (false, 0);
        _ownSom = (false, SystemOfMeasurement.Meters);
        _format = (false, "");

        if (runtimeParameters)
        {
            var parameters = ((string)parameter).Split('|');

            foreach (var param in parameters)
            {
                var type = param.ToLower();

                // Keywords match case-insensitively and by substring, so "Decimals*2" takes the
                // decimals case. The number after '*' is still read from the original text.
                if (param.ToLower().Contains("decimals"))
                    type = "decimals";

                else if (param.ToLower().Contains("ownsom"))
                    type = "ownsom";

                else if (param.ToLower().Contains("format"))
                    type = "format";

                switch (type)
                {
                    case "withunits":
                        _withUnits = true;
                        break;

                    case "onlyunits":
                        _onlyUnits = true;
                        break;

                    case "decimals":
                        {
                            var decimals = param.Split('*');
                            if (decimals.Length == 2 && int.TryParse(decimals[1], out var dValue))
                            {
                                _decimals = (true, dValue);
                            }
                            break;
                        }
                    case "ownsom":
                        {
                            var ownSom = param.Split('*');
                            // Enum.TryParse is case-sensitive here, so "OwnSom*Yards" is taken and
                            // "OwnSom*yards" is silently ignored.
                            if (ownSom.Length == 2 && Enum.TryParse<SystemOfMeasurement>(ownSom[1], out var sValue))
                            {
                                _ownSom = (true, sValue);
                            }
                            break;
                        }
                    case "format":
                        {
                            var format = param.Split('*');
                            if (format.Length != 2)
                            {
                                break;
                            }

                            if (format[1].Any(c => c switch
                            {
                                '#' or '0' or '.' => false,
                                _ => true
                            }))
                            {
                                break;
                            }

                            _format = (true, format[1]);
                            break;
                        }
                    case "truncate":
                        _truncate = true;
                        break;
                }
            }
            // OnlyUnits wins when OnlyUnits and WithUnits are both given.
            if (_onlyUnits)
            {
                var units = GenerateUnits();
                returnVal = units;
            }
            else if (_withUnits)
            {
                var speed = GenerateValue(value);
                var units = GenerateUnits();

                returnVal = $"{speed} {units}";
            }
            else
            {
                returnVal = GenerateValue(value);
            }
        }
        else
        {
            returnVal = GenerateValue(value);
        }
        return returnVal;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null converts back to 0. Any type other than int, float, double or string also gives 0,
        // and so does a string that does not parse.
        value ??= 0.0f;
        var returnVal = 0.0f;
        switch (value)
        {
            case int i:
                returnVal = i;
                break;
            case float f:
                returnVal = f;
                break;
            case double d:
                returnVal = (float)d;
                break;
            case string str:
                // Parsed with the invariant culture, like the parsing in ConvertValue.
                float.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out returnVal);
                break;
        }
        // Divides out the mph factor, so 10 mph becomes 4.4704 m/s. An OwnSom option in the
        // parameter takes precedence over the global setting.
        returnVal = ResolveSom(parameter) == SystemOfMeasurement.Yards ? returnVal * 0.44704f : returnVal;
        return returnVal;
    }

    private SystemOfMeasurement ResolveSom(object parameter)
    {
        var som = _settings.SystemOfMeasurement;
        if (parameter is not string paramString)
            return som;

        foreach (var param in paramString.Split('|'))
        {
            var ownSom = param.Split('*');
            if (param.ToLower().Contains("ownsom") && ownSom.Length == 2 && Enum.TryParse<SystemOfMeasurement>(ownSom[1], out var sValue))
                som = sValue;
        }
        return som;
    }

    #endregion Public Methods

    #region Private Methods

    private string GenerateUnits()
    {
        var somString = _settings.SystemOfMeasurement.ToString().ToLower();
        if (_ownSom.Item1)
        {
            somString = _ownSom.Item2.ToString().ToLower();
        }
        return somString == "yards" ? "mph" : "m/s";
    }

    private object GenerateValue(object value)
    {
        var speed = 0.0;
        speed = ConvertValue(value);
        if (_decimals.Item1)
        {
            // With Decimals*2, 3.4567 rounds to 3.46; with Truncate it is passed to TruncateDouble
            // with 2.
            speed = _truncate ? speed.TruncateDouble(_decimals.Item2) : Math.Round(speed, _decimals.Item2);
        }

        if (_format.Item1)
        {
            // A format gives an invariant-culture string. Without one, a double is returned.
            return speed.ToString(_format.Item2, CultureInfo.InvariantCulture);
        }

        // With no format, the fraction is limited so that integer and fraction digits total four.
        // For example, 12.34567 splits into "12" and "34567", which gives TruncateDouble(speed,
        // 2). The split works on current-culture text, so with a comma decimal separator there is
        // only one part and this step is skipped.
        var parts = speed.ToString().Split('.');
        if (parts.Length >= 2)
        {
            var firstSection = parts[0];
            var firstSectionLength = firstSection.Length;
            var truncateBy = 4 - firstSectionLength;
            if (truncateBy > 0)
            {
                speed = speed.TruncateDouble(truncateBy);
            }
        }
        return speed;
    }

    private double ConvertValue(object oldValue)
    {
        var returnVal = 0.0;
        if (oldValue == null)
            return returnVal;

        switch (oldValue)
        {
            case int i:
                returnVal = i;
                break;
            case float f:
                returnVal = f;
                break;
            case double d:
                returnVal = d;
                break;
            case string str:
                // AllowDecimalPoint admits no sign and no thousands separator, so "-1.5" and
                // "1,000" fail and give 0.
                double.TryParse(str, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out returnVal);
                break;
        }
        var som = _settings.SystemOfMeasurement;
        if (_ownSom.Item1)
        {
            som = _ownSom.Item2;
        }

        var dVal = returnVal;
        // Multiplying by 2.236936 turns m/s into mph, so 10 m/s becomes 22.36936. The imperial
        // result passes through float and keeps only float precision.
        var yards = dVal * 2.236936;
        returnVal = som == SystemOfMeasurement.Yards ? (float)yards : dVal;
        return returnVal;
    }

    #endregion Private Methods
}
