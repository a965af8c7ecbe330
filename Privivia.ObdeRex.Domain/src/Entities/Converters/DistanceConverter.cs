/*
 * Formats a stored metre distance for display, converting it to yards when the user's setting, an
 * ownsom override or a customunits option asks for it. With no parameter, Convert returns a bare
 * float from ConvertValue. Every call resets the option fields; with a '|'-separated parameter
 * it re-parses them, then builds the result from GenerateValue and GenerateUnits, which both read
 * those fields. Parsing must therefore finish before either is called. ConvertBack turns an
 * edited yard value back into metres.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Converters
{
    /// <summary>
    ///     Value (string/double/int), output format for params
    /// </summary>
    public class DistanceConverter : IValueConverter
    {
        #region "fields"

        /// <summary>
        /// Resolved from the Caliburn.Micro IoC container when the converter is constructed, so the
        /// container must already be configured when the XAML resource is created.
        /// </summary>
        private readonly ISystemSettings _settings = IoC.Get<ISystemSettings>();

        private Type _targetType;

        /// <summary>
        /// Holds the unit pair that GenerateUnits prints: bigtobig gives yd or m, bigtosmall gives
        /// inch or m, smalltosmall gives inch or cm.
        /// </summary>
        private string _unitsConvertionType = "bigtobig";
        private string _customType = "";

        /// <summary>
        /// Each tuple pairs an "option was given" flag with its value, so an explicit value is
        /// never confused with the default.
        /// </summary>
        private (bool, int) _decimals = (false, 0);
        private (bool, string) _format = (false, "");
        private (bool, string) _append = (false, "");
        private (bool, string) _between = (false, "");
        private (bool, SystemOfMeasurement) _ownSom = (false, SystemOfMeasurement.Meters);

        private bool _withUnits = false;
        private bool _onlyUnits = false;
        private bool _customUnits = false;
        private bool _spaced = false;
        private bool _unitsCaps = false;
        private bool _unitsFullText = false;
        private bool _truncate = false;
        private bool _abs = false;
        private bool _onlySign = false;
        private bool _skipformating = false;

        #endregion "fields"

        #region "constructors"

        #endregion "constructors"

        #region "public"

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object result = null;
            _targetType = targetType;

            // Null counts as zero, so a blank source still shows 0 or its units.
            if (value == null)
                value = 0;

            var customParams = false;
            if (parameter != null)
            {
                var strParam = parameter as string;
                // An empty string parameter counts as no parameter and gives the bare float path.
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
            _abs = false;
            _onlySign = false;
            _skipformating = false;
            _customType = "";
            _unitsConvertionType = "bigtobig";
            _decimals = (false, 0);
            _format = (false, "");
            _append = (false, "");
            _between = (false, "");
            _ownSom = (false, SystemOfMeasurement.Meters);

            if (customParams)
            {
                result = "";
                string units = "";
                // Options are separated by '|', and each is a bare keyword or keyword*value, for
                // example "withunits|spaced|decimals*2".
                var split = ((string)parameter).Split('|');
                foreach (var p in split)
                {
                    string s = p.ToLower();

                    // Valued options are recognised by substring, so "decimals*2" reaches the
                    // decimals case. A token maps to the first keyword in this chain that it
                    // contains.
                    if (p.ToLower().Contains("decimals"))
                        s = "decimals";
                    else if (p.ToLower().Contains("skipformating"))
                        s = "skipformating";
                    else if (p.ToLower().Contains("format"))
                        s = "format";
                    else if (p.ToLower().Contains("unitsconvertion"))
                        s = "convertion";
                    else if (p.ToLower().Contains("ownsom"))
                        s = "ownsom";
                    else if (p.ToLower().Contains("between"))
                        s = "between";
                    else if (p.ToLower().Contains("customunits"))
                        s = "customunits";

                    // Unrecognised keywords match no case and are silently ignored.
                    switch (s)
                    {
                        case "withunits":
                            _withUnits = true;
                            break;
                        case "onlyunits":
                            _onlyUnits = true;
                            break;
                        case "convertion":
                            {
                                var splits = p.Split('*');
                                // Only the three known conversion names are kept, and a malformed
                                // token leaves the bigtobig default.
                                if (splits.Length != 2 || !new[] { "bigtobig", "bigtosmall", "smalltosmall" }.Contains(splits[1].ToLower()))
                                    break;

                                _unitsConvertionType = splits[1].ToLower();
                                break;
                            }
                        case "customunits":
                            {
                                var splits = p.Split('*');
                                if (splits.Length != 2) break;

                                // Accepts customunits*yards or customunits*meters in any case. The
                                // unit word is stored lowercased for the comparisons in
                                // ConvertValue and GenerateUnits.
                                if (!splits.Any(p => p.ToLower().Equals("yards") || p.ToLower().Equals("meters"))) break;
                                string? parsedType = splits.FirstOrDefault(p => p.ToLower().Equals("yards"));
                                parsedType ??= splits.FirstOrDefault(p => p.ToLower().Equals("meters"));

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
                                // decimals*N sets the precision used by GenerateValue, and a
                                // non-integer N is ignored.
                                if (splits.Length != 2 || !int.TryParse(splits[1], out var decimals))
                                    break;

                                _decimals = (true, decimals);
                                break;
                            }
                        case "ownsom":
                            {
                                var splits = p.Split('*');
                                // This Enum.TryParse overload is case-sensitive, so the value must
                                // match a SystemOfMeasurement name exactly, as in ownsom*Yards.
                                if (splits.Length != 2 || !Enum.TryParse<SystemOfMeasurement>(splits[1], out var somString))
                                    break;

                                _ownSom = (true, somString);
                                break;
                            }
                        case "format":
                            {
                                var splits = p.Split('*');
                                if (splits.Length != 2)
                                    break;
                                // Only '#', '0' and '.' are allowed in the pattern, so format*0.00
                                // is kept and any pattern with another character is discarded.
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
                                _append = (true, splits[1].Replace('~', ' '));
                                break;
                            }
                        case "between":
                            {
                                var splits = p.Split('*');
                                if (splits.Length != 2)
                                    break;
                                // The text needs exactly one '¨' to mark where the unit goes, and
                                // '~' stands for a space; between*(¨) wraps the unit in
                                // parentheses, giving "(m)".
                                if (splits[1].Count(a => a == '¨') != 1 || splits[1].Length < 2) break;
                                _between = (true, splits[1].Replace('~', ' '));
                                break;
                            }
                        case "truncate":
                            _truncate = true;
                            break;
                        case "onlysign":
                            _onlySign = true;
                            break;
                        case "abs":
                            _abs = true;
                            break;
                        case "skipformating":
                            _skipformating = true;
                            break;
                    }
                }

                // onlyunits wins over withunits. When neither is given, only the value is
                // returned.
                if (_onlyUnits)
                {
                    units = GenerateUnits();
                    result = units;
                }
                else if (_withUnits)
                {
                    result = GenerateValue(value);
                    units = GenerateUnits();
                    // Joining the boxed value to a string formats the float with the current
                    // culture, while the format option uses the invariant culture.
                    result = result + units;
                }
                else
                {
                    result = GenerateValue(value);
                }
            }
            else
            {
                // Without options the binding target receives a float, not text.
                result = ConvertValue(value);
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                value = 0f;

            var newValue = 0f;
            switch (value)
            {
                case float floatValue:
                    newValue = floatValue;
                    break;
                case int intValue:
                    newValue = intValue;
                    break;
                case double doubleValue:
                    newValue = (float)doubleValue;
                    break;
                case string str:
                    // NumberStyles.AllowDecimalPoint alone rejects signs and group separators, so
                    // "-1.5" fails and newValue stays 0.
                    float.TryParse(str, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out newValue);
                    break;
            }

            // Yards go back to metres at 0.9144 m per yard, so 10 yd becomes 9.144 m. Unlike
            // Convert, this uses only the user setting and ignores ownsom and customunits.
            if (_settings.SystemOfMeasurement == SystemOfMeasurement.Yards)
            {
                newValue *= Constants.YardsToMeters;
                return newValue;
            }
            return newValue;
        }

        #endregion "public"

        #region "private"

        /// <summary>
        /// Parses the input to float and scales it to the display unit. customunits takes
        /// precedence over ownsom, which takes precedence over the user setting. Yards use 1.0936
        /// yd per m, so 100 m becomes 109.36.
        /// </summary>
        private float ConvertValue(object oldValue)
        {
            float newValue = 0;
            switch (oldValue)
            {
                case int intValue:
                    newValue = intValue;
                    break;
                case float floatValue:
                    newValue = floatValue;
                    break;
                case double doubleValue:
                    newValue = (float)doubleValue;
                    break;
                case string str:
                    float.TryParse(str, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out newValue);
                    break;
            }

            var currentSom = _settings.SystemOfMeasurement;
            if (_ownSom.Item1)
                currentSom = _ownSom.Item2;

            if (_customUnits)
            {
                switch (_customType)
                {
                    case "yards":
                        newValue *= Constants.MetersToYards;
                        break;
                    case "meters":
                        // customunits*meters treats the input as yards and scales it to metres, so
                        // 10 becomes 9.144.
                        newValue *= Constants.YardsToMeters;
                        break;
                    default:
                        newValue *= Constants.MetersToYards;
                        break;
                }
            }
            else if (currentSom == SystemOfMeasurement.Yards)
                newValue *= Constants.MetersToYards;

            // abs is applied after conversion, so the unit scaling never sees a sign change.
            if (_abs)
                newValue = Math.Abs(newValue);

            return newValue;
        }

        /// <summary>
        /// Chooses the unit label with the same precedence as ConvertValue (customunits, then
        /// ownsom, then the setting). It then decorates the label in a fixed order: caps, leading
        /// space, appended text, then between. Because between runs last, it also wraps the space
        /// and any appended text.
        /// </summary>
        private string GenerateUnits()
        {
            var unitsText = "";

            string currentSomOwnString = _settings.SystemOfMeasurement.ToString().ToLower();
            if (_ownSom.Item1)
                currentSomOwnString = _ownSom.Item2.ToString().ToLower();

            if (_customUnits)
                currentSomOwnString = _customType;

            switch (_unitsConvertionType)
            {
                case "bigtobig":
                    // Full-text names apply only to bigtobig, and the other pairs always use short
                    // labels.
                    unitsText = currentSomOwnString == "yards" ? "yd" : "m";
                    if (_unitsFullText)
                        unitsText = currentSomOwnString == "yards" ? "yard" : "meter";
                    break;

                case "bigtosmall":
                    unitsText = currentSomOwnString == "yards" ? "inch" : "m";
                    break;

                case "smalltosmall":
                    unitsText = currentSomOwnString == "yards" ? "inch" : "cm";
                    break;
            }

            if (_unitsCaps)
            {
                // A single letter such as "m" becomes "M". Longer labels get only their first
                // letter raised, so "yard" becomes "Yard".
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

            if (_between.Item1)
            {
                var betweenSplits = _between.Item2.Split('¨');
                // A marker at the start keeps only the suffix and a marker at the end keeps only
                // the prefix, so "[¨" with "m" gives "[m".
                if (_between.Item2.First() == '¨') unitsText = $"{unitsText}{betweenSplits[1]}";
                else if (_between.Item2.Last() == '¨') unitsText = $"{betweenSplits[0]}{unitsText}";
                else unitsText = $"{betweenSplits[0]}{unitsText}{betweenSplits[1]}";
            }

            return unitsText;
        }

        private object GenerateValue(object value)
        {
            var floatValue = 0f;

            floatValue = ConvertValue(value);
            // onlysign returns "-" for a negative converted value and an empty string otherwise,
            // never the number.
            if (_onlySign)
            {
                if (floatValue < 0)
                    return "-";
                return "";
            }
            if (_decimals.Item1)
                floatValue = _truncate ? floatValue.TruncateFloat(_decimals.Item2) : (float)Math.Round(floatValue, _decimals.Item2);
            if (!_skipformating)
            {
                if (_format.Item1)
                    return floatValue.ToString(_format.Item2, CultureInfo.InvariantCulture);

                // When the value has a fraction, the length of the integer part, including any
                // minus sign, sets the remaining decimals to 4 minus that length. For example,
                // 12.34567 has two integer digits and goes to TruncateFloat with 2. Values with
                // four or more integer characters are left alone. ToString uses the current
                // culture, so the '.' split finds a fraction only where '.' is the decimal
                // separator.
                var splits = floatValue.ToString().Split('.');
                if (splits.Length >= 2)
                {
                    var len = splits[0].Length;
                    var diff = 4 - len;

                    if (diff > 0)
                        floatValue = floatValue.TruncateFloat(diff);
                }
            }
            return floatValue;
        }

        #endregion "private"
    }
}
