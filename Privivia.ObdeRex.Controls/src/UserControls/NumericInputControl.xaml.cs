using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Privivia.ObdeRex.Controls.Annotations;

namespace Privivia.ObdeRex.Controls.UserControls
{
    /// <summary>
    /// Interaction logic for NumericInputControl.xaml
    /// </summary>
    public partial class NumericInputControl : UserControl, INotifyPropertyChanged
    {
        #region fields

        double _initialValue;
        double _resultValue;

        double _minValue;
        double _maxValue;

        string _result;

        bool _minFieldIsVisible;
        bool _maxFieldIsVisible;
        bool _resultIsValid;

        #endregion

        #region properties

        public double MinValue
        {
            get { return _minValue; }
            set { _minValue = value; }
        }

        public double MaxValue
        {
            get { return _maxValue; }
            set { _maxValue = value; }
        }
        /// <summary>
        /// Value that will be sent back to the calling method/producer
        /// </summary>
        public double ResultValue
        {
            get { return _resultValue; }
            set
            {
                _resultValue = value;
                // Invariant culture keeps '.' as the separator, which matches the
                // invariant-culture parsing used for every keystroke.
                Result = _resultValue.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Represents text/number that will be displayed on the textblock
        /// </summary>
        public string Result
        {
            get { return _result; }
            set
            {
                _result = value;
                NotifyOfPropertyChange("Result");
            }
        }

        /// <summary>
        /// Acts as bool for the save button.
        /// </summary>
        public bool ResultIsValid
        {
            get { return _resultIsValid; }
            set
            {
                _resultIsValid = value;
                NotifyOfPropertyChange("ResultIsValid");
            }
        }

        /// <summary>
        /// Summed value of min/max visibility booleans. 
        /// </summary>
        public bool MinMaxFieldsIsVisible
        {
            // The constructor writes the backing fields directly, so this is true whenever either
            // limit was supplied.
            get { return _minFieldIsVisible || _maxFieldIsVisible; }
        }

        public bool MinFieldIsVisible
        {
            get { return _minFieldIsVisible; }
            set
            {
                _minFieldIsVisible = value;
                NotifyOfPropertyChange("MinFieldIsVisible");
            }
        }

        public bool MaxFieldIsVisible
        {
            get { return _maxFieldIsVisible; }
            set
            {
                _maxFieldIsVisible = value;
                NotifyOfPropertyChange("MaxFieldIsVisible");
            }
        }
        #endregion

        /// <summary>
        /// Bounds passed as null or as double.MinValue / double.MaxValue leave that side open and
        /// keep its field hidden. The initial value is rounded to three decimals first, e.g.
        /// 2.34567 becomes 2.346.
        /// </summary>
        public NumericInputControl
            (double initValue,
             double? minValue = double.MinValue,
             double? maxValue = double.MaxValue)
        {
            InitializeComponent();
            _initialValue = Math.Round(initValue, 3);
            ResultValue = _initialValue;
            // cast nullable double to regular one
            if (minValue != null && minValue > double.MinValue)
            {
                _minValue = (double)minValue.Value;
                _minFieldIsVisible = true;
            }
            else
            {
                _minValue = double.MinValue;
            }
            if (maxValue != null && maxValue < double.MaxValue)
            {
                _maxValue = (double)maxValue.Value;
                _maxFieldIsVisible = true;
            }
            else
            {
                _maxValue = double.MaxValue;
            }
            // An initial value outside the limits leaves ResultIsValid at its default of false.
            if (_initialValue >= _minValue && _initialValue <= _maxValue)
            {
                ResultIsValid = true;
            }
        }

        bool _closedByX = true;
        void ButtonClick(object sender, RoutedEventArgs e)
        {
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Main-row and numpad keys map to the same token. Both minus keys flip the sign rather
            // than typing '-'.
            switch (e.Key)
            {
                    // number - '-'
                case Key.Back:
                    ParseNewValue("BACK");
                    break;
                case Key.Return:
                    ParseNewValue("ENTER");
                    break;
                case Key.Escape:
                    ParseNewValue("CLEAR");
                    break;
                case Key.Subtract:
                case Key.OemMinus:
                    ParseNewValue("CHANGESIGN");
                    break;
                case Key.D0:
                case Key.NumPad0:
                    ParseNewValue("0");
                    break;
                case Key.D1:
                case Key.NumPad1:
                    ParseNewValue("1");
                    break;
                case Key.D2:
                case Key.NumPad2:
                    ParseNewValue("2");
                    break;
                case Key.D3:
                case Key.NumPad3:
                    ParseNewValue("3");
                    break;
                case Key.D4:
                case Key.NumPad4:
                    ParseNewValue("4");
                    break;
                case Key.D5:
                case Key.NumPad5:
                    ParseNewValue("5");
                    break;
                case Key.D6:
                case Key.NumPad6:
                    ParseNewValue("6");
                    break;
                case Key.D7:
                case Key.NumPad7:
                    ParseNewValue("7");
                    break;
                case Key.D8:
                case Key.NumPad8:
                    ParseNewValue("8");
                    break;
                case Key.D9:
                case Key.NumPad9:
                    ParseNewValue("9");
                    break;
                    // decimal separators ->
                case Key.Decimal:
                case Key.OemPeriod:
                    ParseNewValue(".");
                    break;
                default:
                    break;
            }
        }
        // parses input from buttons, or from keyboard (keyup);
        void ParseNewValue(string buttonValue)
        {
            switch (buttonValue)
            {
                case "BACK":
                {
                    // i.e. display is empty
                    string result;
                    // A single remaining character, or one digit after a minus sign, falls back to "0"
                    // instead of an empty display (which the later Last() calls could not handle) or a
                    // bare "-".
                    if (Result.Length == 1 || (Result.Length == 2 && Result[0] == '-'))
                    {
                        // symbolize as no value entered; 
                        result = "0";
                    }
                    else
                    {
                        result = Result.Remove(Result.Length - 1);
                    }
                    // A dot left at the end is dropped with the digit, e.g. "1.5" becomes "1." and
                    // then "1".
                    if (result.Last().Equals('.'))
                    {
                        result = result.Remove(result.Length - 1);
                    }
                    double input;
                    // If the parse fails, input stays 0.
                    double.TryParse(result, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture,
                                    out input);
                    // This writes the field, not ResultValue, so Result keeps the trimmed text
                    // instead of being re-formatted from the number.
                    _resultValue = input;
                    Result = result;
                    ResultIsValid = IsValueInRange(input);
                    break;
                }
                case "CHANGESIGN":
                {
                    // Zero has no sign to flip.
                    if (ResultValue == 0)
                    {
                        return;
                    }
                    var value = ResultValue * -1;
                    if (IsValueInRange(value))
                    {
                        ResultValue = value;
                        ResultIsValid = true;
                    }
                    else
                    {
                        ResultIsValid = false;
                    }
                    // The negated value is kept even when it is out of range; ResultIsValid alone
                    // reports that.
                    ResultValue = value;
                }
                    break;
                // Enter changes nothing here.
                case "ENTER":
                    break;
                case "CLEAR":
                {
                    ResultValue = 0.0;
                    break;
                }
                default:
                {
                    double tmp;
                    // check if its number or '.'
                    string newInput = buttonValue;
                    // For "." the parse fails and tmp stays 0; that branch does not use it.
                    double.TryParse(newInput, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out tmp);
                    // Read before the text changes, so a dot typed earlier can be told apart from
                    // the digit now arriving.
                    bool dotIsLast = Result.Last().Equals('.');
                    if (newInput.Equals("."))
                    {
                        // At most one dot is allowed; further dots are ignored.
                        if (!Result.Contains("."))
                        {
                            // enables to write decimals. 0. 
                            Result += ".";
                        }
                    }
                    else
                    {
                        ParseourOfNewValue(tmp, dotIsLast);
                    }
                    break;
                }
            }
        }

        bool IsValueInRange(double value)
        {
            return value >= _minValue && value <= _maxValue;
        }

        /// <summary>
        /// resultIsValid param, which returns whether the input value is: 
        /// <para>(a) legal symbol</para> 
        /// <para>(b) range input min / max values</para>
        /// </summary>
        /// <param name="newValue"> proposed value?</param>
        /// <param name="dotIsLast"> outside source determines whether '.' is the last symbol in the string</param>
        void ParseourOfNewValue(double newValue, bool dotIsLast = false)
        {
            // different scenarios:
            // 1) running value of _result and newValue = 0 (beginning input without decimals)
            //      -> just add it normally
            // 2) running value of _result is 0.0; newValue don't count 0s 3 == 3 as double
            // 3) running value of _result includes '.' 
            //      -> add it normally,

           if (dotIsLast)
            {
                // The digit is appended to the text ending in '.', e.g. "3." and 5 give "3.5".
                var tmp = Result + newValue.ToString(CultureInfo.InvariantCulture);

                double parsed;
                if (double.TryParse(tmp,
                                    NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign,
                                    CultureInfo.InvariantCulture,
                                    out parsed))
                {
                    // this is an old value, i.e. nothing has beenpressed
                    if (ResultValue.Equals(parsed))
                    {
                        Result = tmp;
                        return;
                    }
                    newValue = parsed;
                }
            }
            else
            {
                // A zero after the dot changes the text but not the value, e.g. "3.5" becomes
                // "3.50". Formatting the number would drop that zero.
                if (Result.Contains(".") &&
                    newValue == 0)
                {
                    Result += newValue.ToString(CultureInfo.InvariantCulture);
                    return;
                }
                if (Result.Contains(".") &&
                    newValue != 0)
                {
                    double tmp;
                    // Example: "3.50" and 2 give 3.502.
                    if (double.TryParse(Result + newValue.ToString(CultureInfo.InvariantCulture),
                                        NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture,
                                        out tmp))
                    {
                        newValue = tmp;
                    }
                }
                else
                {
                    // only one represented zero at a time; 
                    double tmp;
                    // With a value of 0 the digit replaces the shown zero, so 7 gives 7 and not
                    // "07". Otherwise it is appended, e.g. "12" and 3 give 123.
                    if (ResultValue != 0 &&
                        double.TryParse(Result + newValue.ToString(CultureInfo.InvariantCulture),
                                        NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture,
                                        out tmp))
                    {
                        newValue = tmp;
                    }
                }

            }
            if (IsValueInRange(newValue))
            {
                ResultValue = newValue;
                ResultIsValid = true;
            }
            else
            {
                // i.e. just display the normal value, but the result is wrong. 
                // The input wont matter, once dialog is closed. Result will not be assigned
                ResultIsValid = false;
            }
            // This always assigns the value, which re-formats Result from the number, e.g. 3.502
            // shows as "3.502". An out-of-range value still shows, with ResultIsValid false.
            ResultValue = newValue;
        }

        #region eventhandler
        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOfPropertyChange([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
