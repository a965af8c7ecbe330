/*
 * Wraps one test result value, read by reflection from a property whose Description attribute
 * encodes name, unit, default flags and a convertible marker, or built from a four-string exchange
 * tuple. Both routes take abbreviation, description and unit from enum Description attributes when
 * the text parses as an enum. Numbers are formatted through ReportNumberConverter, and an
 * invariant-culture raw string is kept alongside. Two bit masks using the same bits decide where
 * the value appears: the default mask comes from the attribute, the enabled mask from the caller
 * and the Is...Enabled setters. GetColumnHeader and GetCustomColumnHeaders turn values or test
 * types into report column headers.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports.Styles;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using ValueTuple = (string Item1, string Item2, string Item3, string Item4);

namespace Privivia.ObdeRex.Domain.Entities.Reports
{
    /// <summary>
    /// PropertyChanged is raised only by the four Is...Enabled setters; SetFlag, ClearFlag,
    /// ClearFlags and AlterValue change state silently.
    /// </summary>
    public class MlPropertyInfo : INotifyPropertyChanged
    {
        #region PRIVATE Properties


        /// <summary>
        /// Property appears in a key-value view; the four flags are distinct bits (1, 2, 4, 8) so
        /// they combine in one int mask.
        /// </summary>
        private static readonly int KeyValue = 1;

        // Property appears in a report
        private static readonly int Report = 2;

        // Property appers in a spreadsheet
        private static readonly int Spreadsheet = 4;

        // Property appers in a ML-Cloud export
        private static readonly int MlCloud = 8;

        /// <summary>
        /// Stays null when the name part of the attribute or tuple is neither an enum value nor a
        /// non-empty string.
        /// </summary>
        private string _abbreviation;
        private string _description;
        private string _unit = "";
        /// <summary>
        /// Set only by the reflection constructor; the tuple constructor leaves it null.
        /// </summary>
        private readonly string _propName;
        private string _valueStr;
        private string _rawValueStr;
        private ResultPropertiesNames _propertyNameEnum;
        private ResultPropertiesUnits _propertyUnitEnum;
        private double _numericValue;

        /// <summary>
        /// Only stored and returned here; nothing in this class reads it.
        /// </summary>
        private PropertyTypes _propertyType;

        /// <summary>
        /// Read-only defaults taken from the third comma item of the Description attribute; only
        /// SetFlag and ClearFlag with FlagType.Default change it afterwards.
        /// </summary>
        private int _defaultFlags;
        /// <summary>
        /// Mask of where the value is currently enabled, seeded from the constructor's isEnabled
        /// argument and edited by the Is...Enabled setters.
        /// </summary>
        private int _enabledFlags;
        /// <summary>
        /// Passed as the converter parameter when formatting in UpdateValue; the tuple constructor
        /// never sets it, so it stays 0 there.
        /// </summary>
        private int _valueLength;

        // Property holds a convertible value and must be output as a _1 variable in case of spreadsheets.
        private bool _convertible;
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region PUBLIC Properties

        public string Abbreviation => _abbreviation;

        /// <summary>
        /// Adds the suffix "_1" to the abbreviation when the attribute marked the property
        /// convertible.
        /// </summary>
        public string AbbreviationExt => _convertible ? _abbreviation + "_1" : _abbreviation;

        public string Description => _description;

        public string Unit
        {
            get { return _unit; }
            set { _unit = value; }
        }
        public string BracketedUnit
        {
            // A unit joined with '+' becomes one bracket per token, so "m+s" gives "[m][s]" and a
            // plain "m" gives "[m]"; an empty unit gives "".
            get
            {
                string unit = "";
                if (!_unit.IsNullOrEmpty())
                {
                    if (_unit.Contains("+"))
                    {
                        string[] tokens = _unit.Split('+');
                        foreach (var tkn in tokens)
                        {
                            unit += "[" + tkn + "]";
                        }
                    }
                    else
                    {
                        unit = "[" + _unit + "]";
                    }
                }

                return unit;
            }
        }

        public string FormattedUnit
        {
            // Same token rule as BracketedUnit but with spaces, so "m+s" gives "m s".
            get
            {
                string unit = "";

                if (!_unit.IsNullOrEmpty())
                {
                    if (_unit.Contains("+"))
                    {
                        unit = _unit.Replace('+',' ');
                    }
                    else
                    {
                        unit = _unit ?? "";
                    }

                }
                return unit;
            }
        }

        /// <summary>
        /// Empty when there is no abbreviation, the bare abbreviation when there is no unit,
        /// otherwise for example "X [m]".
        /// </summary>
        public string AbbreviationAndUnit => string.IsNullOrEmpty(_abbreviation) ? "" 
            : string.IsNullOrEmpty(_unit) ? _abbreviation 
            : _abbreviation +" " + BracketedUnit;

        public string PropName => _propName;
        
        public string ValueStr => _valueStr;

        public string RawValueStr => _rawValueStr;
        
        public double NumericValue => _numericValue;

        public ResultPropertiesNames PropertyNameEnum => _propertyNameEnum;

        public ResultPropertiesUnits PropertyUnitEnum => _propertyUnitEnum;
        
        public PropertyTypes PropertyType
        {
            get => _propertyType;
            set => _propertyType = value;
        }
        
        // Availability read-only
        public bool IsKeyValueDefault => HasFlag(_defaultFlags, KeyValue);
        public bool IsReportDefault => HasFlag(_defaultFlags, Report);
        public bool IsSpreadsheetDefault => HasFlag(_defaultFlags, Spreadsheet);
        public bool IsMlCloudDefault => HasFlag(_defaultFlags, MlCloud);

        // Availability available settings
        public bool IsKeyValueEnabled
        {
            // Each enabled flag is tested on the enabled mask only; the default mask never affects
            // these getters.
            get
            {
                return HasFlag(_enabledFlags, KeyValue);
            }
            set
            {
                // Returning early on an unchanged value keeps PropertyChanged from firing when a
                // binding writes back the same state.
                if (HasFlag(_enabledFlags, KeyValue) == value)
                    return;

                if (value)
                {
                    SetFlag(FlagType.Availability, KeyValue);
                }
                else
                {
                    ClearFlag(FlagType.Availability, KeyValue);
                }
                NotifyOnPropertyChanged("IsKeyValueEnabled");
            }

        }
        
        public bool IsReportEnabled
        {
            get
            {
                return HasFlag(_enabledFlags, Report);
            }
            set
            {
                if (HasFlag(_enabledFlags, Report) == value)
                    return;

                if (value)
                {
                    SetFlag(FlagType.Availability, Report);
                }
                else
                {
                    ClearFlag(FlagType.Availability, Report);                    
                }
                NotifyOnPropertyChanged("IsReportEnabled");
            }
        }
        
        public bool IsSpreadsheetEnabled
        {
            get
            {
                return HasFlag(_enabledFlags, Spreadsheet);
            }
            set
            {
                if (HasFlag(_enabledFlags, Spreadsheet) == value)
                    return;

                if (value)
                {
                    SetFlag(FlagType.Availability, Spreadsheet);
                }
                else
                {
                    ClearFlag(FlagType.Availability, Spreadsheet);
                }
                NotifyOnPropertyChanged("IsSpreadsheetEnabled");
            }
        }
        
        public bool IsMlCloudEnabled
        {
            get
            {
                return HasFlag(_enabledFlags, MlCloud);
            }
            set
            {
                if (HasFlag(_enabledFlags, MlCloud) == value)
                    return;

                if (value)
                {
                    SetFlag(FlagType.Availability, MlCloud);
                }
                else
                {
                    ClearFlag(FlagType.Availability, MlCloud);
                }
                NotifyOnPropertyChanged("IsMlCloudEnabled");
            }
        }

        public bool IsUnselected
        {
            get
            {
                // True when no enabled bit is set, for example after
                // ClearFlags(FlagType.Availability) or with isEnabled 0 in the constructor.
                return _enabledFlags == 0;
            }
        }

        public bool IsHidden { get; set; }

        public int GroupNumber { get; set; }

        public SystemOfMeasurement Som { get; set; } = SystemOfMeasurement.None;

        public string PropertyDescription { get; set; }

        public bool UseAlternativeHeaderText { get; set; }

        public int AlternativeHeaderTextIndex { get; set; }
        #endregion
        /// <summary>
        /// Reads name and unit first, then the value, and assigns the enabled mask last from
        /// isEnabled as given; it is not derived from the default flags.
        /// </summary>
        public MlPropertyInfo(PropertyInfo propInfo, object source, int valueLength=5, int isEnabled=0)
        {
            _propName = propInfo.Name;
            _valueLength = valueLength;
            
            ReadDescription(propInfo);
            ReadValue(propInfo, source);

            _enabledFlags = isEnabled;
        }

        /// <summary>
        /// Item1 is a name (enum or literal), Item2 a description used only for a literal name,
        /// Item3 a unit (enum or literal), Item4 the value text.
        /// </summary>
        public MlPropertyInfo(ValueTuple tp)
        {
            if (Enum.TryParse(tp.Item1, out ResultPropertiesNames enumName))
            {
                _propertyNameEnum = enumName;
                _abbreviation = enumName.ToString();
                _description = GetEnumDescription(enumName);
            }
            else if (!string.IsNullOrEmpty(tp.Item1))
            {
                _abbreviation = tp.Item1;
                if (!string.IsNullOrEmpty(tp.Item2))
                    _description = tp.Item2;
            }

            if (!string.IsNullOrEmpty(tp.Item3))
            {
                if (Enum.TryParse(tp.Item3, out ResultPropertiesUnits enumUnit))
                {
                    _propertyUnitEnum = enumUnit;
                    _unit = GetEnumDescription(enumUnit);                    
                }
                else
                {
                    _unit = tp.Item3;
                }
            }

            
            // Parsed with the invariant culture, so "1.5" is read as one and a half whatever the
            // machine culture is.
            if (float.TryParse(tp.Item4, CultureInfo.InvariantCulture, out float value))
            {
                var cnv = new ReportNumberConverter();
                
                // The converter gets a null parameter here, unlike UpdateValue, which passes the
                // value length.
                _valueStr = (string)cnv.Convert(value, null, null, null);
                _rawValueStr = value.ToString(CultureInfo.InvariantCulture);
                _numericValue = value;
            }
            else
            {
                // When parsing fails, the text is kept as display value, NumericValue stays 0 and
                // the raw string is the text of the zero that TryParse leaves in value.
                _valueStr = tp.Item4;
                _rawValueStr = value.ToString(CultureInfo.InvariantCulture);
            }
        }

        #region PUBLIC Methods

        /// <summary>
        /// Returns a Header for a currently applied unit
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public ReportColumnHeader GetColumnHeader(TestConditionCode condition)
        {
            // Visibility follows IsHidden on every return path, including the early ones that
            // leave Text empty.
            ReportColumnHeader result = new ReportColumnHeader() { IsVisible = !IsHidden };

            // Create row from  HeaderText attribute.
            // Store hader text with a bracketed unit extracted from description of a property.
            var rowData = ReportElementHeader.GetHeader(condition, PropertyNameEnum, (int)Som);

            // With no header row for this condition, name and test, the header falls back to
            // AbbreviationAndUnit.
            if (rowData == null)
            {
                result.Text = AbbreviationAndUnit;
                return result;
            }

            // This overwrites the stored unit as a side effect, so later BracketedUnit,
            // FormattedUnit and AbbreviationAndUnit reads use the header's unit.
            if (rowData.IsConvertible)
                _unit = rowData.HeaderUnit;            

            //If string is empty, it could mean the property is not visible in a current context
            if (string.IsNullOrEmpty(rowData.HeaderText))
            {
                return result;
            }

            var defaultHeaderText = rowData.HeaderText;

            // An alternative is used only when requested, when alternatives exist and when the
            // index is below their count; otherwise the default header text stays.
            if (UseAlternativeHeaderText && rowData.HeaderTextAlternatives.Any() && AlternativeHeaderTextIndex < rowData.HeaderTextAlternatives.Length)
            {
                defaultHeaderText = rowData.HeaderTextAlternatives[AlternativeHeaderTextIndex];
            }

            if (string.IsNullOrEmpty(_unit))
            {
                result.Text = defaultHeaderText;
                return result;
            }

            // For example, header "Peak" with unit "m+s" gives "Peak [m][s]" unless the row asks
            // for no unit in the final result.
            result.Text = rowData.NoUnitInFinalResult ? defaultHeaderText ?? "" : defaultHeaderText + " " + BracketedUnit;
            return result;
        }

        /// <summary>
        /// Returns a Header for unit "Default"
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public static List<ReportColumnHeader> GetCustomColumnHeaders(TestConditionCode condition, ReportPropertiesFilterType tableType)
        {
            List<ReportColumnHeader> rslt = new List<ReportColumnHeader>();

            // Only the two numeric condition codes fall through to the FvSummary check below;
            // every other case returns from inside the switch.
            switch (condition)
            {
                case (TestConditionCode)1:
                case (TestConditionCode)2:
                    break;
                case TestConditionCode.Tma:
                case TestConditionCode.Fa:
                case TestConditionCode.RunEcoManualIncrementation:
                case TestConditionCode.RunEcoTimeIncrementation:
                    // Tma, Fa and the running-economy conditions always get these six columns,
                    // whatever the table type.
                    rslt.Add(new ReportColumnHeader() { Text = "Right" });
                    rslt.Add(new ReportColumnHeader() { Text = "Right (Std)" });
                    rslt.Add(new ReportColumnHeader() { Text = "Left" });
                    rslt.Add(new ReportColumnHeader() { Text = "Left (Std)" });
                    rslt.Add(new ReportColumnHeader() { Text = "Total" });
                    rslt.Add(new ReportColumnHeader() { Text = "Total (Std)" });
                    return rslt;
                case TestConditionCode.Gpw:

                    // For Gpw any table type other than these three yields an empty list.
                    if (tableType == ReportPropertiesFilterType.TemporalGaitTable)
                    {
                        rslt.Add(new ReportColumnHeader() { Text = "Unit" });
                        rslt.Add(new ReportColumnHeader() { Text = "Value" });
                        rslt.Add(new ReportColumnHeader() { Text = "Std. dev." });
                        rslt.Add(new ReportColumnHeader() { Text = "Description" });
                    }
                    else if (tableType == ReportPropertiesFilterType.GaitSymmetryTable)
                    {
                        rslt.Add(new ReportColumnHeader() { Text = "Mean Left [%]" });
                        rslt.Add(new ReportColumnHeader() { Text = "Std. Dev. Left [%]" });
                        rslt.Add(new ReportColumnHeader() { Text = "Mean Right [%]" });
                        rslt.Add(new ReportColumnHeader() { Text = "Std. Dev. Right [%]" });
                        rslt.Add(new ReportColumnHeader() { Text = "Mean Asymmetry" });
                    }
                    else if (tableType == ReportPropertiesFilterType.GaitPhasesTable)
                    {
                        rslt.Add(new ReportColumnHeader() { Text = "Gait #" });
                        rslt.Add(new ReportColumnHeader() { Text = "Load Response[L]" });
                        rslt.Add(new ReportColumnHeader() { Text = "Flat Foot[L]" });
                        rslt.Add(new ReportColumnHeader() { Text = "Pre Swing[L]" });
                        rslt.Add(new ReportColumnHeader() { Text = "Swing[L]" });
                        rslt.Add(new ReportColumnHeader() { Text = "Load Response[R]" });
                        rslt.Add(new ReportColumnHeader() { Text = "Flat Foot[R]" });
                        rslt.Add(new ReportColumnHeader() { Text = "Pre Swing[R]" });
                        rslt.Add(new ReportColumnHeader() { Text = "Swing[R]" });
                    }
                    return rslt;
                default:
                    return rslt;
            }

            if (tableType == ReportPropertiesFilterType.FvSummary)
            {
                rslt.Add(new ReportColumnHeader() { Text = "Default" });
            }

            return rslt;
        }

        /// <summary>
        /// Returns a model for a list of props for a given test.
        /// </summary>
        /// <param name="testBase"></param>
        /// <returns></returns>
        public static List<MlPropertyInfo> GeneratePropsFromTest(ITestBase testBase)
        {
            List<MlPropertyInfo> result = new List<MlPropertyInfo>();

            // Walks ProtocolStep, Template and Condition, so each of them must be non-null for the
            // test.
            var condition = testBase.ProtocolStep.Template.Condition.TestConditionId;

            // Only Res and Ovr tests produce entries; for every other condition the list is empty.
            if (condition == TestConditionCode.Res || condition == TestConditionCode.Ovr)
            {
                var exportProperties = testBase.GetExchangeProperties();

                foreach (var tp in exportProperties)
                {                
                    // Each exchange tuple becomes one entry in the order the test returns them.
                    result.Add(new MlPropertyInfo(tp));
                }
            }
            return result;
        }
        #endregion

        #region PUBLIC Methods

        /// <summary>
        /// A flag of 0 or less is ignored; the HasFlag check alone would not stop it, because
        /// HasFlag is always true for 0.
        /// </summary>
        public void SetFlag(FlagType flagType, int flag)
        {
            switch (flagType)
            {
                case FlagType.Default:
                {
                    if (!HasFlag(_defaultFlags,flag) && flag > 0)
                        _defaultFlags |= flag;
                    break;
                }
                case FlagType.Availability:
                {
                    if (!HasFlag(_enabledFlags, flag) && flag > 0)
                        _enabledFlags |= flag;
                    break;
                }
            }
        }
        public void ClearFlag(FlagType flagType, int flag)
        {
            switch (flagType)
            {
                case FlagType.Default:
                {
                    if (HasFlag(_defaultFlags, flag) && flag > 0)
                        _defaultFlags &= (_defaultFlags ^ flag);
                    break;
                }
                case FlagType.Availability:
                {
                    if (HasFlag(_enabledFlags, flag) && flag > 0)
                        _enabledFlags &= (_enabledFlags ^ flag);
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the chosen mask to 0; FlagType.None matches no case and leaves both masks as they
        /// are.
        /// </summary>
        public void ClearFlags(FlagType flagType)
        {
            switch (flagType)
            {
                case FlagType.Default:
                {
                    if (_defaultFlags > 0)
                        _defaultFlags = 0;
                    break;
                }
                case FlagType.Availability:
                {
                    if (_enabledFlags > 0)
                        _enabledFlags = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns only the enabled mask; the default mask is reachable only through the
        /// Is...Default properties.
        /// </summary>
        public int GetFlags()
        {
            return _enabledFlags;
        }
        

        /// <summary>
        /// Reformats with the length given at construction and raises no PropertyChanged, so bound
        /// views do not refresh on their own.
        /// </summary>
        public void AlterValue(object newValue)
        {
            UpdateValue(newValue);
        }
        #endregion

        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region PRIVATE Methods
        /// <summary>
        /// Expects the text "name,unit,flags,convertible", each of the first two as an int or an
        /// enum member name; for example "5,2,6" sets the name and unit enums from 5 and 2 and
        /// default flags 6, that is Report and Spreadsheet.
        /// </summary>
        private void ReadDescription(PropertyInfo propInfo)
        {
            var descr = Attribute.GetCustomAttribute(propInfo,
                typeof(DescriptionAttribute)) as DescriptionAttribute;

            if (descr == null 
                || descr.Description == null
                || string.IsNullOrEmpty(descr.Description))
                return;

            var items = descr.Description.Split(',');

            bool resultValues = false;

            // An int is cast to the enum as it is, so a number with no matching member is kept as
            // it stands.
            if (int.TryParse(items[0], out int intVal))
            {
                _propertyNameEnum = (ResultPropertiesNames)intVal;
                resultValues = true;
            }
            else if (Enum.TryParse(items[0], out ResultPropertiesNames propEnum))
            {
                _propertyNameEnum = propEnum;
                resultValues = true;
            }

            if (resultValues)
            {
                _abbreviation = _propertyNameEnum.ToString();
                _description = GetEnumDescription(_propertyNameEnum);
            }

            // The flag is reset so a parsed name does not make the unit step think a unit was
            // parsed.
            resultValues = false;

            if (items.Length > 1)
            {
                if (int.TryParse(items[1], out intVal))
                {
                    _propertyUnitEnum = (ResultPropertiesUnits)intVal;
                    resultValues = true;

                }
                else if (Enum.TryParse(items[1], out ResultPropertiesUnits propUnitEnum))
                {
                    _propertyUnitEnum = propUnitEnum;
                    resultValues = true;

                }

                if (resultValues)
                {
                    _unit = GetEnumDescription(_propertyUnitEnum);
                }
            }

            // A non-numeric third item leaves the default mask at 0.
            if (items.Length>2)
            {
                if (int.TryParse(items[2], out intVal))
                {
                    _defaultFlags = intVal;
                }
            }

            if(items.Length>3)
            {
                // The match is case-insensitive but not trimmed, so the marker must follow the
                // comma with no space.
                if(items[3].ToLower().Equals("convertible"))
                {
                    _convertible = true;
                }
            }
        }

        private void ReadValue(PropertyInfo propInfo, object source)
        {
            if (source == null)
                return;

            // Read through reflection, so the property must be readable on the source's type.
            var value = propInfo.GetValue(source);

            UpdateValue(value);
        }

        private void UpdateValue(object value)
        {
            // The value's text is parsed with the current culture, while the raw string below is
            // always written in the invariant culture.
            if (float.TryParse(value?.ToString(),out float floatValue))
            {
                var cnv = new ReportNumberConverter();
                _valueStr = (string)cnv.Convert(floatValue, null, _valueLength.ToString(), null);
                _rawValueStr = floatValue.ToString(CultureInfo.InvariantCulture);
                _numericValue = floatValue;
            }
            else
            {
                // A non-numeric or null value gives raw string "0" and an empty or ToString
                // display value, and NumericValue keeps whatever it held before.
                _rawValueStr = floatValue.ToString(CultureInfo.InvariantCulture);
                _valueStr = value == null ? "" : value.ToString();
            }
        }

        private static string GetEnumDescription(Enum value)
        {
            // Looks the member up as a field by its name; a value that is not a single defined
            // member of the enum has no field and falls back to its own text.
            var fi = value.GetType().GetField(value.ToString());            
            var attributes = (DescriptionAttribute[])fi?.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            else
            {
                // Members without a Description attribute fall back to their own name.
                return value.ToString();
            }
        }

        private static bool HasFlag(int sourceFlag, int flag)
        {
            // Every bit of flag must be present: mask 6 has flag 2 but not flag 3.
            return (sourceFlag & flag) == flag;
        }
        #endregion

        public enum PropertyTypes
        {
            Normal,
            Additional
        }

        /// <summary>
        /// Default selects the default mask and Availability the enabled mask in SetFlag, ClearFlag
        /// and ClearFlags.
        /// </summary>
        public enum FlagType
        {
            None = 0,
            Default,
            Availability
        }
    }
}
