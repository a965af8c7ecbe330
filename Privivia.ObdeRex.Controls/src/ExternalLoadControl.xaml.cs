using Caliburn.Micro;
using Privivia.ObdeRex.Controls.Converters;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ISystemSettings = Privivia.ObdeRex.Domain.Interfaces.Shared.ISystemSettings;

namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// Interaction logic for ExternalLoadControl.xaml
    /// </summary>
    public partial class ExternalLoadControl : UserControl, INotifyPropertyChanged
    {
        private TemplateProtocolStep _protocolStep;

        private TestConditionCode _testCondition;
        private string _unitOfMassText;
        private string _separator;
        private readonly ISystemSettings _systemSettings = IoC.Get<ISystemSettings>();
        private bool _isNumControlVisible;
        private bool _initializing;
        private float _minimum;
        private Assembly _assembly;
        private IPerson _person;



        // Summary of the external load.
        private float _externalLoadSummary;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public ExternalLoadControl()
        {
            InitializeComponent();
            // The decimal separator of the UI culture is shown between the digit boxes and is used
            // to split and rebuild the load when a digit button is pressed.
            _separator =
                CultureInfo.GetCultureInfo(IoC.Get<ISystemSettings>().UiCulture.Name)
                    .NumberFormat.NumberDecimalSeparator;
            _assembly = Assembly.GetCallingAssembly();
            // The calling assembly has to contain a type named Settings whose static Default
            // property is a SettingsBase holding a TestViewThemeFile entry.
            var bindableType =
                Assembly.Load(Assembly.GetCallingAssembly().GetName())
                    .GetTypes()
                    .FirstOrDefault(t => t.Name == "Settings");
            var currThemeSetting = bindableType.GetProperty("Default").GetValue(null, null);
            var currTheme = ((SettingsBase)currThemeSetting)["TestViewThemeFile"];
            ChangeTheme(currTheme.ToString());
        }

        public IPerson Person
        {
            get { return _person; }
            set
            {
                _person = value;
                // Percent of body weight and total load depend on the person's weight, so the
                // labels are refreshed whenever the person changes.
                UpdateLoadInfo();
            }
        }

        /// <summary>
        ///     Does this control get the biofeedback load or is it set in the protocol step
        /// </summary>
        public bool BiofeedbackEnabled { get; set; }

        /// <summary>
        ///     The protocol step for this control.
        /// </summary>
        public IProtocolStep ProtocolStep
        {
            get { return _protocolStep; }
            set
            {

                // A null step is ignored and the previous step stays in effect.
                if (value == null)
                    return;

                _protocolStep = (TemplateProtocolStep)value;
                _minimum = 0f;
                _testCondition = _protocolStep.Template.Condition != null
                    ? _protocolStep.Template.Condition.TestConditionId
                    : default(TestConditionCode);

                // The first matching branch wins. A body-weight walking step therefore never
                // reaches the constant or formula load rules below.
                if (_protocolStep.Template.Condition != null &&
                    _testCondition == TestConditionCode.BodyWeightWalking)
                {
                    ExternalLoadLabel.Visibility = Visibility.Visible;
                    ExternalLoadGrid.Visibility = Visibility.Visible;
                    TotalLoadTextStack.Visibility = Visibility.Hidden;
                }
                else if (_protocolStep.Template.LoadType == TestLoadType.ConstantLoad ||
                         _protocolStep.Template.LoadType == TestLoadType.FormulaBasedLoad ||
                         _protocolStep.Template.BodyWeightPercentage > 0) //User can not change load the load is either a fixed load for every step or weight relative
                {
                    ExternalLoadLabel.Visibility = Visibility.Visible;
                    ExternalLoadGrid.Visibility = Visibility.Visible;
                    TotalLoadTextStack.Visibility = Visibility.Hidden;
                                     
                    // This has to run before ConvertToTextBox, which reads Template.ExternalLoad.
                    // Person must already be set, otherwise the template load is left as it was.
                    if (_protocolStep.Template.BodyWeightPercentage > 0)
                        UpdateExternalLoad();

                    // Without a body-weight share, a percent-based load cannot be stepped below
                    // 0.1.
                    if (_protocolStep.Template.BodyWeightIncluded == 0 && _protocolStep.Template.BodyWeightPercentage > 0)
                        _minimum = 0.1f;

                    if (!IsNumControlVisible)
                        IsNumControlVisible = true;
                }
                else if (_protocolStep.Template.LoadType == TestLoadType.NoDynamicLoad &&
                         _protocolStep.Template.BodyWeightIncluded > 0)
                {
                    ExternalLoadLabel.Visibility = Visibility.Collapsed;
                    ExternalLoadGrid.Visibility = Visibility.Collapsed;
                    TotalLoadTextStack.Visibility = Visibility.Visible;
                }
                else if (_protocolStep.Template.TestType.TestTypeId == TypeOfTest.StrengthTest && 
                    _testCondition == TestConditionCode.BodyWeight)
                {
                    ExternalLoadLabel.Visibility = Visibility.Visible;
                    ExternalLoadGrid.Visibility = Visibility.Visible;
                    TotalLoadTextStack.Visibility = Visibility.Hidden;
                }
                else if (_testCondition == TestConditionCode.Biofeedback && BiofeedbackEnabled) //User can change the load on the start test page if biofeedback is enabled
                {
                    ExternalLoadLabel.Visibility = Visibility.Visible;
                    ExternalLoadGrid.Visibility = Visibility.Visible;
                    TotalLoadTextStack.Visibility = Visibility.Visible;

                    IsNumControlVisible = true;
                }
                else if (_testCondition == TestConditionCode.InclinedSkiing)
                {
                    IsNumControlVisible = true;
                }
                else
                {
                    ExternalLoadLabel.Visibility = Visibility.Collapsed;
                    ExternalLoadGrid.Visibility = Visibility.Collapsed;
                    TotalLoadTextStack.Visibility = Visibility.Collapsed;

                    if (IsNumControlVisible)
                        IsNumControlVisible = false;
                }

                // Any step that includes body weight shows the total, whatever the branch above
                // decided.
                if (_protocolStep.Template.BodyWeightIncluded > 0)
                    TotalLoadTextStack.Visibility = Visibility.Visible; ;


                // This makes ConvertToTextBox take the step's template load first, and that value
                // is also pushed into Test.
                _initializing = true;
                ConvertToTextBox();

                UpdateLoadInfo();
            }
        }

        /// <summary>
        ///     The reference to the test object which is used by this control.
        /// </summary>
        public ITestBase Test { get; set; }

        /// <summary>
        ///     Is the Num control visible on the tested?
        /// </summary>
        public bool IsNumControlVisible
        {
            get { return _isNumControlVisible; }
            private set
            {
                _isNumControlVisible = value;
                NotifyOnPropertyChanged("IsNumControlVisible");
            }
        }

        /// <summary>
        ///     Text of the load control.
        /// </summary>
        public string TotalLoadSummary
        {
            get { return TotalLoad.Text; }
            set
            {
                TotalLoad.Text = value;
                NotifyOnPropertyChanged("TotalLoadSummary");
            }
        }

        /// <summary>
        /// Gets or sets ExternalLoadSummary.
        /// </summary>
        public float ExternalLoadSummary
        {
            get { return _externalLoadSummary; }

            set
            {
                _externalLoadSummary = value;
                NotifyOnPropertyChanged("ExternalLoadSummary");
                // Every assignment through this setter is written through to the test.
                if (Test!=null)
                    Test.ExternalLoad = value;
            }
        }

        /// <summary>
        ///     Give the test page a new theme .
        /// </summary>
        /// <param name="themeFileName"></param>
        public void ChangeTheme(string themeFileName)
        {
            var path = "Privivia.ObdeRex.Themes.TestViewTheme." + themeFileName;

            // If the resource is missing, the current theme stays.
            using (Stream stream = _assembly.GetManifestResourceStream(path))
            {
                if (stream != null)
                {
                    ResourceDictionary resource = (ResourceDictionary)XamlReader.Load(stream);
                    // Clearing first keeps only one theme dictionary merged.
                    Resources.MergedDictionaries.Clear();
                    Resources.MergedDictionaries.Add(resource);
                }

            }
        }

        /// <summary>
        ///     Updates all controls related to the external load control.
        /// </summary>
        /// <param name="newLoad"></param>
        public void UpdateExternalLoad(float newLoad)
        {
            // This assigns the field directly, so no change notification is raised and
            // Test.ExternalLoad is not updated.
            _externalLoadSummary = newLoad;
            ConvertToTextBox();
            UpdateLoadInfo();
        }

        /// <summary>
        ///     Formats the load to have four numbers and a period sign.
        /// </summary>
        private void ConvertToTextBox()
        {
            if (_initializing)
            {
                ExternalLoadSummary = _protocolStep.Template.ExternalLoad;
                _initializing = false;
            }

            // Digits are taken around the dot of the invariant string. 123.4 gives Num1 1, Num2 2,
            // Num3 3, Num4 4. 12.35 shows only the first decimal, 2.3 after the leading digits 1
            // and 2. A whole number such as 5 shows 5 with a 0 decimal and empty leading boxes.
            string[] chars = ExternalLoadSummary.ToString(CultureInfo.InvariantCulture).Select(c => c.ToString(CultureInfo.InvariantCulture)).ToArray();
            var index = Array.IndexOf(chars, ".");
            var length = chars.Length;

            if (index != -1)
            {
                Num4.Text = chars[index + 1];
                Num3.Text = chars[index - 1];
                Num2.Text = (index - 2 > -1) ? chars[index - 2] : "";
                Num1.Text = (index - 3 > -1) ? chars[index - 3] : "";
            }
            else
            {
                Num4.Text = "0";
                Num3.Text = chars[length - 1];
                Num2.Text = (length - 2 > -1) ? chars[length - 2] : "";
                Num1.Text = (length - 3 > -1) ? chars[length - 3] : "";
            }


            Dot.Text = _separator;
        }

        /// <summary>
        ///     Handles the event invoked when a button is pressed.
        /// </summary>
        /// <param name="sender">The sending object</param>
        /// <param name="e">The event arguments</param>
        private void LoadChanged(object sender, RoutedEventArgs e)
        {
            // A dynamic strength test that refuses load changes ignores every button.
            if (Test != null && ProtocolStep != null && Test is DynamicStrengthTest && !Test.CanChangeLoad())
            {
                return;
            }

            // Buttons are told apart by their XAML names. Up1/Down1 step the tenths digit,
            // Up2/Down2 the ones, Up3/Down3 the tens and Up4/Down4 the hundreds.
            string button = ((Button)(sender)).Name;

            var strSep = new string[2];
            strSep[0] = "0";
            strSep[1] = "0";

            var str = ExternalLoadSummary.ToString().Split((Convert.ToChar(_separator)));

            var temp = ExternalLoadSummary;

            // A whole number has no separator, so the decimal part defaults to "0".
            if (str.Length == 1)
                strSep[0] = str[0];
            else
                strSep = str;


            var endLoad = strSep[1].Substring(0, 1);
            var midLoad = strSep[0];

            switch (button)
            {
                case "Up1":
                    // The tenths carry into the whole part, so 12.9 becomes 13.0.
                    if (endLoad == "9")
                    {
                        midLoad = (Convert.ToInt16(midLoad) + 1).ToString();
                        endLoad = "0";
                    }
                    else
                    {
                        endLoad = (Convert.ToInt16(endLoad) + 1).ToString();
                    }
                    // The text is parsed with the thread's current culture, which has to use the
                    // same decimal separator as the UI culture.
                    temp = (float)Convert.ToDouble(midLoad + _separator + endLoad);
                    break;

                case "Up2":
                    // The up buttons have no upper limit.
                    temp++;
                    break;
                case "Up3":
                    temp += 10;
                    break;
                case "Up4":
                    temp += 100;
                    break;
                case "Down1":
                    // Going down borrows from the whole part, so 13.0 becomes 12.9. At 0.0 it
                    // gives -1.9, which is then clamped to _minimum.
                    if (endLoad == "0")
                    {
                        midLoad = (Convert.ToInt16(midLoad) - 1).ToString();
                        endLoad = "9";
                    }
                    else
                    {
                        endLoad = (Convert.ToInt16(endLoad) - 1).ToString();
                    }

                    temp = (float)Convert.ToDouble(midLoad + _separator + endLoad);

                    if (temp < _minimum)
                        temp = _minimum;

                    break;
                case "Down2":
                    temp -= 1;

                    if (temp < _minimum)
                        temp = _minimum;

                    break;
                case "Down3":
                    temp -= 10;

                    if (temp < _minimum)
                        temp = _minimum;

                    break;

                case "Down4":
                    temp -= 100;

                    if (temp < _minimum)
                        temp = _minimum;

                    break;
            }

            // The setter stores the value in Test before the digits and labels are redrawn.
            ExternalLoadSummary = temp;
            ConvertToTextBox();
            UpdateLoadInfo();
        }

        /// <summary>
        ///     Updates all labels that use the load.
        /// </summary>
        private void UpdateLoadInfo()
        {
            if (ProtocolStep != null)
            {
                var massConverter = new MassConverter();
                var load = ExternalLoadSummary;
                var weightInSystemOfMeasurement = 0f;

                if (Person != null && Person.Biometrics.Count > 0)
                {
                    // The latest biometrics entry that has a weight is used.
                    var lastCompleteBiometrics = Person.Biometrics.OrderBy(t => t.DateAndTime).LastOrDefault(t => t.Weight != null);
                    if (lastCompleteBiometrics != null)
                    {
                        if (lastCompleteBiometrics.Weight.HasValue)
                        {
                            weightInSystemOfMeasurement = lastCompleteBiometrics.Weight.Value;
                        }

                      
                    }

                    // Body weight share is added to the load. External 20 with weight 80 and 50
                    // included gives 20 + 40 = 60, shown as 75% of body weight.
                    if (_protocolStep.Template.BodyWeightIncluded > 0)
                        load += weightInSystemOfMeasurement * _protocolStep.Template.BodyWeightIncluded / 100;

                   
                }

                if (load <= 0)
                    PercentageLoad.Text = "0% of bodyweight";
                else
                    PercentageLoad.Text = weightInSystemOfMeasurement > 0 ? Math.Round(load / weightInSystemOfMeasurement * 100, 0) + "% of bodyweight" : "";


                // The converted load is shown with two decimals, followed by the unit and a
                // period.
                TotalLoadSummary = string.Format("{0:F2} {1}.",  massConverter.Convert(load, null, null, null), UnitOfMassText);
            }
        }

        private void UpdateExternalLoad()
        {
            var weightInSystemOfMeasurement = 0f;

            if (Person != null && Person.Biometrics.Count > 0)
            {
                var lastCompleteBiometrics =
                    Person.Biometrics.OrderBy(t => t.DateAndTime).LastOrDefault(t => t.Weight != null);
                if (lastCompleteBiometrics != null)
                {
                    if (lastCompleteBiometrics.Weight.HasValue)
                    {
                        weightInSystemOfMeasurement = lastCompleteBiometrics.Weight.Value;
                    }
                }

                if (_protocolStep.Template.BodyWeightPercentage > 0)
                    _protocolStep.Template.ExternalLoad = weightInSystemOfMeasurement * _protocolStep.Template.BodyWeightPercentage / 100;
            }
        }

        /// <summary>
        ///     Gets a string for the unit of load.
        /// </summary>
        public string UnitOfMassText
        {
            get
            {
                // The text is cached after the first successful lookup. ISU means kilograms; any
                // other system means pounds.
                if (string.IsNullOrEmpty(_unitOfMassText))
                {
                    UnitOfMass unitOfMass = (_systemSettings.SystemOfMeasurement == SystemOfMeasurement.Meters) ? UnitOfMass.Kilogram : UnitOfMass.Pound;



                    string description = unitOfMass.ToString();
                    var fi = typeof(UnitOfMass).GetField(description);

                    var attributes = fi.GetCustomAttributes(typeof(DescriptionAttribute), true);

                    if (attributes.Length > 0)
                    {
                        var attribute = attributes[0] as DescriptionAttribute;
                        _unitOfMassText = (attribute == null) ? "" : attribute.Description;
                    }
                    else
                    {
                        // A unit without a Description returns an empty text and is looked up
                        // again on the next call.
                        return "";
                    }
                }

                return _unitOfMassText;
            }
        }

        protected virtual void NotifyOnPropertyChanged(string propertyName)
        {
            // The handler is copied so that an unsubscribe between the check and the call cannot
            // leave it null.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
