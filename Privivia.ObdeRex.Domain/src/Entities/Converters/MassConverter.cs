/*
 * Formats a stored kilogram mass for display, converting it to pounds when the user's unit of mass
 * or a unit word in the parameter asks for it. Without a parameter, Convert returns a bare double
 * from ConvertValue. Every call resets the option fields; with a '|'-separated parameter it
 * re-parses them, then GenerateValue and GenerateUnits read those fields to build the value and
 * the label. ConvertBack turns an edited pound value back into kilograms, and the parameter can
 * force the unit.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Interfaces.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Converters
{
    public class MassConverter : IValueConverter
    {
        #region "fields"

        /// <summary>
        /// Both references come from the Caliburn.Micro IoC container. The static one is resolved
        /// once, when the type is first used, and serves ConvertBack. The instance one is resolved
        /// at each construction and serves Convert.
        /// </summary>
        private static readonly ISystemSettings Settings = IoC.Get<ISystemSettings>();
        private readonly ISystemSettings _settings = IoC.Get<ISystemSettings>();

        /// <summary>
        /// Set only by the customunits option. When it is empty, the user's UnitOfMass decides the
        /// display unit.
        /// </summary>
        private string _customType = "";

        private (bool, int) _decimals = (false, 0);
        private (bool, string) _format = (false, "");
        private (bool, string) _append = (false, "");

        private bool _withUnits = false;
        private bool _onlyUnits = false;
        private bool _customUnits = false;
        private bool _spaced = false;
        private bool _unitsCaps = false;
        private bool _unitsFullText = false;
        private bool _truncate = false;

        #endregion "fields"

        #region "constructors"

        #endregion "constructors"

        #region "public"

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = null;

            // Null counts as zero, so a blank source still shows 0 or its units.
            if (value == null)
                value = 0;

            var customParams = false;
            if (parameter != null)
            {
                var strParam = parameter as string;
                if (strParam != null && !strParam.IsNullOrEmpty())
                    customParams = true;
            }

            //params
            _withUnits = false;
            _onlyUnits = false;
            _customUnits = false;
            _spaced = false;
            _unitsCaps = false;
            _unitsFullText = false;
            _truncate = false;
            _customType = "";
            _decimals = (false, 0);
            _format = (false, "");
            _append = (false, "");

            if (customParams)
            {
                result = "";
                string units = "";
                // Options are separated by '|', and each is a bare keyword or keyword*value, for
                // example "withunits|spaced|decimals*1".
                var split = ((string)parameter).Split('|');
                foreach (var p in split)
                {
                    string s = p.ToLower();

                    // Valued options are recognised by substring, and any token containing
                    // imperial or metric is routed to customunits.
                    if (p.ToLower().Contains("decimals"))
                        s = "decimals";
                    else if (p.ToLower().Contains("format"))
                        s = "format";
                    else if (p.ToLower().Contains("append"))
                        s = "append";
                    else if (p.ToLower().Contains("imperial") || p.ToLower().Contains("metric"))
                        s = "customunits";

                    switch (s)
                    {
                        case "withunits":
                            _withUnits = true;
                            break;
                        case "onlyunits":
                            _onlyUnits = true;
                            break;
                        case "customunits":
                            {
                                // Resolution scans every token, not just the current one, so the
                                // outcome does not depend on which token triggered it. Exact
                                // imperial or pound tokens take priority over metric or kilogram.
                                if (!split.Any(p => p.ToLower().Equals("pound") || p.ToLower().Equals("kilogram") || p.ToLower().Equals("imperial") || p.ToLower().Equals("metric"))) break;
                                string? parsedType = split.FirstOrDefault(p => p.ToLower().Equals("imperial"));
                                parsedType = parsedType == null 
                                    ? split.FirstOrDefault(p => p.ToLower().Equals("pound"))
                                    : "Pound";

                                if (parsedType == null)
                                {
                                    parsedType = split.FirstOrDefault(p => p.ToLower().Equals("metric"));
                                    parsedType = parsedType == null 
                                        ? split.FirstOrDefault(p => p.ToLower().Equals("kilogram"))
                                        : "Kilogram";
                                }

                                if (parsedType == null) break;
                                _customUnits = true;
                                _customType = parsedType.ToLower();
                                break;
                            }
                        case "spaced":
                            _spaced = true;
                            break;
                        case "caps":
                            _unitsCaps = true;
                            break;
                        case "unitsfulltext":
                            _unitsFullText = true;
                            break;
                        case "decimals":
                            {
                                var splits = p.Split('*');
                                // decimals*N sets the precision for GenerateValue, and a
                                // non-integer N is ignored.
                                if (splits.Length != 2 || !int.TryParse(splits[1], out var decimals))
                                    break;

                                _decimals = (true, decimals);
                                break;
                            }
                        case "format":
                            {
                                var splits = p.Split('*');
                                if (splits.Length != 2)
                                    break;
                                // Only '#', '0' and '.' are allowed in the pattern, so format*0.0
                                // is kept and any other pattern is discarded.
                                if (splits[1].Any(c =>
                                {
                                    switch (c)
                                    {
                                        case '#':
                                        case '0':
                                        case '.':
                                            return false;
                                    }
                                    return true;
                                })) break;
                                _format = (true, splits[1]);
                                break;
                            }
                        case "append":
                            {
                                var splits = p.Split('*');
                                if (splits.Length != 2) break;
                                // '~' stands for a space, so append*~total adds " total" after the
                                // unit.
                                _append = (true, splits[1].Replace('~', ' '));
                                break;
                            }
                        case "truncate":
                            _truncate = true;
                            break;
                    }
                }

                // onlyunits wins over withunits. Joining the boxed value to the label formats the
                // number with the current culture.
                if (_onlyUnits)
                {
                    units = GenerateUnits();
                    result = units;
                }
                else if (_withUnits)
                {
                    result = GenerateValue(value);
                    units = GenerateUnits();
                    result = result + units;
                }
                else
                {
                    result = GenerateValue(value);
                }
            }
            else
            {
                // Without options the binding target receives a double, not text.
                result = ConvertValue(value);
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // If the container returned no settings, the edited value goes back unchanged.
            if (Settings == null)
            {
                return value;
            }

            var doubleValue = 0d;
            switch (value)
            {
                case int intValue:
                    doubleValue = intValue;
                    break;
                case float floatValue:
                    doubleValue = floatValue;
                    break;
                case double value1:
                    doubleValue = value1;
                    break;
                case string s:
                    // NumberStyles.AllowDecimalPoint alone rejects a sign, so "-2" fails and
                    // doubleValue stays 0.
                    double.TryParse(s, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out doubleValue);
                    break;
            }

            if (parameter == null)
            {
                // Pounds go back to kilograms at 0.453592372 kg per lb, so 10 lb becomes
                // 4.53592372 kg.
                return Settings.UnitOfMass == UnitOfMass.Pound
                    ? doubleValue * 0.453592372
                    : doubleValue;
            }

            var parameterStr = (string)parameter;
            // An empty parameter skips conversion entirely, even when the setting is pounds.
            if (parameterStr.IsNullOrEmpty())
            {
                return doubleValue;
            }

            // As in Convert, a "pound" or "imperial" option, in any case, converts and a
            // "kilogram" or "metric" one passes the value through; with neither, as for
            // "withunits|decimals*1", the user's unit of mass decides.
            var options = parameterStr.ToLower().Split('|');
            return options.Contains("pound") || options.Contains("imperial") ||
                   !options.Contains("kilogram") && !options.Contains("metric") && Settings.UnitOfMass == UnitOfMass.Pound
                ? doubleValue * 0.453592372
                : doubleValue;
        }

        #endregion "public"

        #region "private"

        private double ConvertValue(object oldValue)
        {
            var doubleValue = 0d;
            switch (oldValue)
            {
                case int intValue:
                    doubleValue = intValue;
                    break;
                case float floatValue:
                    doubleValue = floatValue;
                    break;
                case double value:
                    doubleValue = value;
                    break;
                case string s:
                    double.TryParse(s, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out doubleValue);
                    break;
            }

            if (!_customType.IsNullOrEmpty())
            {
                // Stored values are already in kilograms; any other custom unit gets pounds.
                if (!_customType.Equals("kilogram"))
                    doubleValue *= 2.20462262;
            }
            else
            {
                // With no custom unit, pounds use 2.20462262 lb per kg, so 10 kg becomes
                // 22.0462262 lb.
                if (_settings.UnitOfMass == UnitOfMass.Pound)
                    doubleValue *= 2.20462262;
            }

            return doubleValue;
        }

        /// <summary>
        /// Picks "kg" or "lbs", or "kilogram" or "pound" with unitsfulltext, then applies caps, a
        /// leading space and appended text in that order. Any unit name other than kilogram gives
        /// the pound label.
        /// </summary>
        private string GenerateUnits()
        {
            var unitsText = "";

            string valueUnits = _settings.UnitOfMass.ToString().ToLower();

            if (_customUnits)
                valueUnits = _customType;

            unitsText = valueUnits == "kilogram" ? "kg" : "lbs";
            if (_unitsFullText)
                unitsText = valueUnits == "kilogram" ? "kilogram" : "pound";

            if (_unitsCaps)
            {
                // Only the first letter is raised, so "kg" becomes "Kg" and "pound" becomes
                // "Pound".
                if (unitsText.Length == 1)
                    unitsText = unitsText.ToUpper();
                else
                {
                    var c = char.ToUpper(unitsText[0]);
                    unitsText = c + unitsText.Substring(1);
                }
            }
            if (_spaced)
                unitsText = " " + unitsText;
            if (_append.Item1)
                unitsText += _append.Item2;

            return unitsText;
        }

        private object GenerateValue(object value)
        {
            var doubleValue = 0d;

            doubleValue = ConvertValue(value);
            if (_decimals.Item1)
                doubleValue = _truncate ? doubleValue.TruncateDouble(_decimals.Item2) : Math.Round(doubleValue, _decimals.Item2);

            // An explicit format returns invariant-culture text. Otherwise the double is returned
            // with no digit cap.
            if (_format.Item1)
                return doubleValue.ToString(_format.Item2, CultureInfo.InvariantCulture);

            return doubleValue;
        }

        #endregion "private"
    }
}
