/*
 * Shows and edits a training load in one of two layouts picked at construction. The General layout
 * shows the external load as four digit blocks with up/down buttons, plus a total that adds a
 * share of the person's latest weight. The DynaSpeed layout holds a concentric load and an
 * eccentric load, the latter also as a percentage. Assigning ProtocolStep reads the template's
 * condition, load type and body-weight fields, sets visibility, then either renders the digits and
 * total (General) or loads OutwardsLoad/TowardsLoad and publishes the matching forces (DynaSpeed).
 * DynaSpeed edits go through the event aggregator: a button click publishes a request tagged with
 * this instance's id, and HandleAsync applies only replies that carry the same id and republishes
 * forces. Person should be set before ProtocolStep, and CleanUp ends the subscription.
 */
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Privivia.ObdeRex.Controls.Annotations;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Caliburn.Micro;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Windows.Markup;
using Privivia.ObdeRex.Domain.Entities.Template;



namespace Privivia.ObdeRex.Controls.UserControls
{
	/// <summary>
	/// Interaction logic for ExternalLoadControl.xaml
	/// </summary>
	public partial class ExternalLoadControl : IHandle<MessageForLoadControl>,INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Template protocolStep
        /// </summary>
        private TemplateProtocolStep _protocolStep;

        /// <summary>
        /// Reference to the individual
        /// </summary>
        private IPerson _person;

        /// <summary>
        /// Test condition code for switching between different modes
        /// </summary>
        private TestConditionCode _testCondition;

        /// <summary>
        /// Control type, based on which the control changes look and functionality
        /// </summary>
        private ControlType _controlType = ControlType.General;

        /// <summary>
        /// Text value of the mass unit
        /// </summary>
        private string _unitOfMassText;

        /// <summary>
        /// Current culture decimal separator
        /// </summary>
        private string _separator;

        /// <summary>
        /// Concentric load value
        /// </summary>
        private double _concentricLoad;
        /// <summary>
        /// Eccentric load value
        /// </summary>
        private double _eccentricLoad;
        /// <summary>
        /// Eccentric load as a percentage relative to concentric
        /// </summary>
        private double _eccentricPercentageLoad;
        /// <summary>
        /// Visibility of the Eccentric load value
        /// </summary>
        private Visibility _eccentricKgIsVisible;
        /// <summary>
        /// Visibility of the eccentric load percentage
        /// </summary>
        private Visibility _eccentricPercentIsVisible;
        /// <summary>
        /// Enabled flags for the two DynaSpeed inputs; the constructor sets both true, and Test,
        /// TestOnPropertyChanged and LoadButtonMouseEnter later derive them from the test's
        /// CanChangeLoad.
        /// </summary>
        private bool _concentricIsEnabled;
        private bool _eccentricIsEnabled;

        /// <summary>
        /// Header texts filled by ChangeLoadHeadersText; conditions other than UnidirectionF and
        /// DFGind leave them unchanged.
        /// </summary>
        private string _eccentricLoadKgText;
        private string _eccentricLoadPercentText;
        private string _concentricLoadText;


        /// <summary>
        /// Current test
        /// </summary>
        private ITestBase _test;
        /// <summary>
        /// Indicates whether the numbers on the right side should be visible
        /// </summary>
        private bool _isNumControlVisible;
        /// <summary>
        /// Is used to determine whether its initialization and therefore for how to set external load
        /// </summary>
        private bool _initializing;
        /// <summary>
        /// Minimum assigned load
        /// </summary>
        private float _minimum;
        /// <summary>
        /// Assembly instance of the calling assembly in the application
        /// </summary>
        private readonly Assembly _assembly;

        /// <summary>
        /// External load of the General layout; the ExternalLoadSummary setter also copies it into
        /// Test, while UpdateExternalLoad(float) writes this field directly.
        /// </summary>
        private float _externalLoadSummary;
        /// <summary>
        /// Random per instance; stamped on each outgoing SetParameterForLoadControl request and
        /// compared in HandleAsync, so with several subscribed controls only the one that asked
        /// applies a reply.
        /// </summary>
        private Guid _controlId = Guid.NewGuid();
        /// <summary>
        /// Last Guid received with a MessageActions.Test message; UpdateDfgLoad republishes forces
        /// when a different table id is passed in.
        /// </summary>
        private Guid _dynaTableId = Guid.Empty;
        private readonly ISystemSettings _systemSettings;
        /// <summary>
        /// Not readonly because CleanUp sets it to null after unsubscribing.
        /// </summary>
        private IEventAggregator _eventAggregator;
        #endregion

        #region Constructors
        /// <summary>
        /// Default constructor of the control
        /// </summary>
		public ExternalLoadControl(ControlType controlType = ControlType.General)
        {
            // Must run first, since the following steps touch named elements such as
            // GeneralLoadControl and DynaSpeedLoadControl.
            InitializeComponent();

            _eventAggregator = IoC.Get<IEventAggregator>();
            // Subscribing on the UI thread makes HandleAsync run on the dispatcher, where it
            // changes bound properties.
            _eventAggregator.SubscribeOnUIThread(this);
            _controlType = controlType;

            _systemSettings = IoC.Get<IAppDataManager>().GetSettings();

            // Only the DynaSpeed layout sets DataContext to this control and starts with 0.5
            // concentric, 0.5 eccentric and a 0 percent difference.
            if(_controlType == ControlType.General)
                DynaSpeedLoadControl.Visibility = Visibility.Collapsed;
            else
            {
                GeneralLoadControl.Visibility = Visibility.Collapsed;
                DataContext = this;
                ConcentricLoad = 0.5;
                EccentricLoad = 0.5;
                EccentricPercentageLoad = 0;
            }

            // Starts with the UnidirectionF header texts.
            ChangeLoadHeadersText(TestConditionCode.UnidirectionF);

            // Decimal separator of the configured UI culture; Dot shows it and LoadChanged splits
            // and rebuilds numbers with it.
            _separator = CultureInfo.GetCultureInfo(IoC.Get<ISystemSettings>().UiCulture.Name).NumberFormat.NumberDecimalSeparator;
            // ChangeTheme looks up theme resources in the assembly that called this constructor.
            _assembly = Assembly.GetCallingAssembly();
            
            var assembly = Assembly.GetCallingAssembly();
            // Requires the calling assembly to contain a type named Settings with a static Default
            // property that is a SettingsBase.
            var settings = (SettingsBase)Assembly.Load(assembly.GetName()).GetTypes().FirstOrDefault(t => t.Name == "Settings").GetProperty("Default").GetValue(null, null);

            var savedThemeFileName = settings["TestViewThemeFile"];

            // The TestViewThemeFile setting names the theme resource that ChangeTheme loads.
            ChangeTheme(savedThemeFileName.ToString());
            ConcentricIsEnabled = true;
            EccentricIsEnabled = true;
        }


        #endregion

        #region Properties

        /// <summary>
        /// Setting a person recomputes the total, but UpdateLoadInfo does nothing while
        /// ProtocolStep is unset; the ProtocolStep setter uses Person for body-weight-percentage
        /// templates, so Person must be set first.
        /// </summary>
        public IPerson Person
        {
            get { return _person; }
            set
            {
                _person = value;
                UpdateLoadInfo();
            }
        }

        public bool BiofeedbackEnabled { get; set; }

        /// <summary>
        /// A null value is ignored and keeps the current step.
        /// </summary>
        public IProtocolStep ProtocolStep
        {
            get { return _protocolStep; }
            set
            {
	            if (value == null)
	            {
		            return;
	            }

	            // Requires a TemplateProtocolStep; any other IProtocolStep fails the cast.
	            _protocolStep = (TemplateProtocolStep)value;

				// A template without a condition falls back to the enum's default value.
				_testCondition = _protocolStep.Template.Condition != null ? _protocolStep.Template.Condition.TestConditionId : default(TestConditionCode);

                var template = _protocolStep.Template;
                // Reset on every assignment; only the branch for body-weight-percentage templates
                // without included body weight raises it to 0.1, and LoadChanged clamps the Down
                // buttons at it.
                _minimum = 0f;


                #region switching between controls

                // The General branches are tested in order and the first match wins, so
                // StaticBogfogStyrke is handled before any load-type check.
                if (_controlType == ControlType.General)
                {
                    #region handlestatic

                    #region bogfogstatic


                    if (template.Condition != null && _testCondition == TestConditionCode.StaticBogfogStyrke)
                    {
                        ExternalLoadLabel.Visibility = Visibility.Visible;
                        ExternalLoadGrid.Visibility = Visibility.Visible;
                        TotalLoadTextStack.Visibility = Visibility.Collapsed;
                    }
                    else if ((template.LoadType == TestLoadType.OnlyEccentric ||
                              template.LoadType == TestLoadType.ConcentricAndEccentric ||
                              template.BodyWeightPercentage > 0) &&
                             _testCondition != TestConditionCode.UnidirectionF)
                    {
                        // Eccentric or concentric-and-eccentric loads, or a body-weight
                        // percentage, outside UnidirectionF show the digit editor instead of the
                        // total.
                        ExternalLoadLabel.Visibility = Visibility.Visible;
                        ExternalLoadGrid.Visibility = Visibility.Visible;
                        TotalLoadTextStack.Visibility = Visibility.Collapsed;

                        if (template.BodyWeightPercentage > 0)
                        {
                            // Writes the template's ExternalLoad from the person's weight before
                            // ConvertToTextBox reads it below; weight 80 and 25 percent give 20.
                            UpdateExternalLoad();
                        }

                        if (template.BodyWeightIncluded == 0 && template.BodyWeightPercentage > 0)
                            _minimum = 0.1f;

                        if (!IsNumControlVisible)
                            IsNumControlVisible = true;
                    }
                    else if (template.LoadType == TestLoadType.None && template.BodyWeightIncluded > 0)
                    {
                        // A template with no load type but body weight included shows only the
                        // total.
                        ExternalLoadLabel.Visibility = Visibility.Collapsed;
                        ExternalLoadGrid.Visibility = Visibility.Collapsed;
                        TotalLoadTextStack.Visibility = Visibility.Visible;
                    }
                    else if (template.TestType.TestTypeId == Domain.Entities.Enums.TypeOfTest.DynamicStregthTest &&
                             _testCondition == TestConditionCode.BogfogStyrke)
                    {
                        ExternalLoadLabel.Visibility = Visibility.Visible;
                        ExternalLoadGrid.Visibility = Visibility.Visible;
                        TotalLoadTextStack.Visibility = Visibility.Collapsed;
                    }

                    #endregion
                    #region unidirectionfstatic
                    else if (_testCondition == TestConditionCode.UnidirectionF)
                    {
                        // Under UnidirectionF with OnlyConcentric, a body-weight percentage shows
                        // everything; a fixed ExternalLoad shows the editor only when body weight
                        // is included and otherwise hides all parts; with neither, visibility
                        // stays as it was.
                        if (template.LoadType == TestLoadType.OnlyConcentric)
                        {
                            if (template.BodyWeightPercentage > 0)
                            {
                                ExternalLoadLabel.Visibility = Visibility.Visible;
                                ExternalLoadGrid.Visibility = Visibility.Visible;
                                TotalLoadTextStack.Visibility = Visibility.Visible;
                                IsNumControlVisible = true;
                            }
                            else if (template.ExternalLoad > 0)
                            {
                                ExternalLoadLabel.Visibility = Visibility.Collapsed;
                                ExternalLoadGrid.Visibility = Visibility.Collapsed;

                                if (template.BodyWeightIncluded > 0)
                                {
                                    IsNumControlVisible = true;
                                    ExternalLoadLabel.Visibility = Visibility.Visible;
                                    ExternalLoadGrid.Visibility = Visibility.Visible;
                                    TotalLoadTextStack.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    IsNumControlVisible = false;

                                    ExternalLoadLabel.Visibility = Visibility.Collapsed;
                                    ExternalLoadGrid.Visibility = Visibility.Collapsed;
                                    TotalLoadTextStack.Visibility = Visibility.Collapsed;

                                }

                            }
                        }
                        else if (template.LoadType == TestLoadType.ConcentricAndEccentric)
                        {
                            // Concentric-and-eccentric under UnidirectionF shows the editor and
                            // digits and leaves the total stack as it was.
                            ExternalLoadLabel.Visibility = Visibility.Visible;
                            ExternalLoadGrid.Visibility = Visibility.Visible;
                            IsNumControlVisible = true;
                        }
                    }

                    #endregion

                    #region forceholdstatic

                    else if (_testCondition == TestConditionCode.ForceHold)
                    {
                        // ForceHold only turns the digits on and keeps the other visibilities.
                        IsNumControlVisible = true;
                    }

                    #endregion
                    #region Default
                    else
                    {
                        // Any other combination hides the editor, the total and the digits.
                        ExternalLoadLabel.Visibility = Visibility.Collapsed;
                        ExternalLoadGrid.Visibility = Visibility.Collapsed;
                        TotalLoadTextStack.Visibility = Visibility.Collapsed;


                        if (IsNumControlVisible)
                            IsNumControlVisible = false;

                    }
                    #endregion

                    // Included body weight always shows the total, whichever branch ran above.
                    if (template.BodyWeightIncluded > 0)
                    {
                        TotalLoadTextStack.Visibility = Visibility.Visible;
                    }
                    #endregion
                    

                    // The flag makes ConvertToTextBox first copy the template's ExternalLoad into
                    // ExternalLoadSummary (and so into Test) before rendering digits;
                    // UpdateLoadInfo then recomputes total and percentage.
                    _initializing = true;
                    ConvertToTextBox();
                    UpdateLoadInfo();

                }
                else if (_controlType == ControlType.DynaSpeed)
                {
                    // DynaSpeed hides the General editor and decides whether the eccentric part is
                    // visible and whether the concentric input is enabled.
                    ExternalLoadLabel.Visibility = Visibility.Collapsed;
                    ExternalLoadGrid.Visibility = Visibility.Collapsed;

                    // DFGind always shows the eccentric part and leaves the concentric enabled
                    // state unchanged.
                    if (_testCondition == TestConditionCode.DFGind)
                        ChangeControlVisibility(ControlPart.Eccentric, true);
                    else if (_testCondition != TestConditionCode.UnidirectionF)
                    {
                        ChangeControlVisibility(ControlPart.Eccentric, false);
                        // For other non-UnidirectionF conditions the concentric input is enabled
                        // only when the template involves body weight or an eccentric load type.
                        if (template.BodyWeightIncluded > 0 || template.BodyWeightPercentage > 0 ||
                            template.LoadType == TestLoadType.OnlyEccentric ||
                            template.LoadType == TestLoadType.ConcentricAndEccentric)
                        {
                            if (template.BodyWeightPercentage > 0)
                            {
                                UpdateExternalLoad();
                            }

                            ConcentricIsEnabled = true;
                        }
                        else
                            ConcentricIsEnabled = false;
                    }
                    else
                    {
                        // Under UnidirectionF the eccentric part appears only for
                        // concentric-and-eccentric templates; otherwise the concentric input is
                        // enabled only when body weight is involved.
                        if (template.LoadType == TestLoadType.ConcentricAndEccentric)
                        {
                            ChangeControlVisibility(ControlPart.Eccentric, true);

                            if (template.BodyWeightIncluded > 0 || template.BodyWeightPercentage > 0)
                                UpdateExternalLoad();

                            ConcentricIsEnabled = true;
                        }
                        else
                        {
                            ChangeControlVisibility(ControlPart.Eccentric, false);
                            if (template.BodyWeightIncluded > 0 || template.BodyWeightPercentage > 0)
                            {
                                UpdateExternalLoad();
                                ConcentricIsEnabled = true;
                            }
                            else
                                ConcentricIsEnabled = false;
                        }
                    }

                    // Runs after any UpdateExternalLoad call so its values and published forces
                    // follow the updated template.
                    InitializeDfgLoad();
                }

                #endregion

            }
        }



        public ITestBase Test
        {
            get { return _test; }
            set
            {
                // The equality check keeps the handler from being attached twice to the same test.
                if (_test == value)
                    return;

                // Releasing or replacing the test unhooks its change handler before the reference is replaced.
                if (_test != null) {
                    _test.PropertyChanged -= TestOnPropertyChanged;
                }

                _test = value;
                if (_test != null) {
                    _test.PropertyChanged += TestOnPropertyChanged;

                    // A test decides both enabled flags through CanChangeLoad; without a test both
                    // inputs stay enabled.
                    ConcentricIsEnabled = _test.CanChangeLoad();
                    EccentricIsEnabled = _test.CanChangeLoad();
                }
                else {
                    ConcentricIsEnabled = true;
                    EccentricIsEnabled = true;
                }

            }
        }

        /// <summary>
        /// The setter raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public bool IsNumControlVisible
        {
            get { return _isNumControlVisible; }
            private set
            {
                _isNumControlVisible = value;
                NotifyOnPropertyChanged();
            }
        }

        /// <summary>
        /// The getter reads the TotalLoad text block directly, so it needs the UI thread; the
        /// setter marshals the write there.
        /// </summary>
        public string TotalLoadSummary
        {
            get { return TotalLoad.Text; }
            set
            {
                Execute.OnUIThread(() => TotalLoad.Text = value);
                NotifyOnPropertyChanged();
            }
        }

        public float ExternalLoadSummary
        {
            get { return _externalLoadSummary; }
            set
            {
                _externalLoadSummary = value;
                NotifyOnPropertyChanged();

                // Keeps the test's external load in step with each value assigned through this
                // setter.
                if (Test != null)
                {
                    Test.ExternalLoad = value;
                }
            }
        }

        public ControlType LoadControlType
        {
            get { return _controlType; }
        }

        public bool IsDfgControl
        {
            get { return _controlType == ControlType.DynaSpeed; }
        }

        public double ConcentricLoad
        {
            get { return _concentricLoad; }
            set
            {
                // Exact equality guards here and in the sibling setters suppress repeated
                // notifications for an unchanged value.
                if (value == _concentricLoad)
                    return;

                _concentricLoad = value;
                NotifyOnPropertyChanged();
            }
        }

        public double EccentricLoad
        {
            get { return _eccentricLoad; }
            set
            {
                if (value == _eccentricLoad)
                    return;

                _eccentricLoad = value;
                NotifyOnPropertyChanged();
            }
        }

        public double EccentricPercentageLoad
        {
            get { return _eccentricPercentageLoad; }
            set
            {
                if (value == _eccentricPercentageLoad)
                    return;

                _eccentricPercentageLoad = value;
                NotifyOnPropertyChanged();
            }
        }

        public bool EccentricIsVisible
        {
            // True only when both eccentric parts are visible; with the kg value visible and the
            // percent hidden it reads false, and HandleAsync then treats the eccentric part as
            // hidden.
            get { return _eccentricKgIsVisible == Visibility.Visible && _eccentricPercentIsVisible == Visibility.Visible; }
            set
            {
                // Setting it drives both parts at once, each raising its own notification before
                // this one.
                var visibility = value ? Visibility.Visible : Visibility.Collapsed;
                EccentricKgIsVisible = visibility;
                EccentricPercentIsVisible = visibility;
                NotifyOnPropertyChanged();
            }
        }

        public Visibility EccentricKgIsVisible
        {
            get { return _eccentricKgIsVisible; }
            set
            {
                if (_eccentricKgIsVisible == value)
                    return;

                _eccentricKgIsVisible = value;
                NotifyOnPropertyChanged();
            }
        }

        public Visibility EccentricPercentIsVisible
        {
            get { return _eccentricPercentIsVisible; }
            set
            {
                if (_eccentricPercentIsVisible == value)
                    return;
                _eccentricPercentIsVisible = value;
                NotifyOnPropertyChanged();
            }
        }

        public bool ConcentricIsEnabled
        {
            get { return _concentricIsEnabled; }
            set
            {
                if (_concentricIsEnabled == value) return;
                _concentricIsEnabled = value;
                NotifyOnPropertyChanged();
            }
        }

        public bool EccentricIsEnabled
        {
            get { return _eccentricIsEnabled; }
            set
            {
                if (_eccentricIsEnabled == value) return;
                _eccentricIsEnabled = value;
                NotifyOnPropertyChanged();
            }
        }

        public string EccentricLoadKgText
        {
            get { return _eccentricLoadKgText; }
            set
            {
                if (_eccentricLoadKgText == value)
                    return;

                _eccentricLoadKgText = value;
                NotifyOnPropertyChanged();
            }
        }

        public string EccentricLoadPercentText
        {
            get { return _eccentricLoadPercentText; }
            set
            {
                if (_eccentricLoadPercentText == value)
                    return;

                _eccentricLoadPercentText = value;
                NotifyOnPropertyChanged();
            }
        }

        public string ConcentricLoadText
        {
            get { return _concentricLoadText; }
            set
            {
                if (_concentricLoadText == value)
                    return;

                _concentricLoadText = value;
                NotifyOnPropertyChanged();
            }
        }

        #endregion

        public string UnitOfMassText
        {
            get
            {
                // The description is looked up once and cached; Meters maps to Kilogram and any
                // other system to Pound.
                if (string.IsNullOrEmpty(_unitOfMassText))
                {
                    var systemOfMeasurement = _systemSettings.SystemOfMeasurement == SystemOfMeasurement.Meters
                                                  ? UnitOfMass.Kilogram
                                                  : UnitOfMass.Pound;
                    var attributes = (typeof(UnitOfMass)).GetField(systemOfMeasurement.ToString()).
                        GetCustomAttributes(typeof(DescriptionAttribute), true);

                    // Without a Description attribute the empty result is not cached, so the
                    // lookup repeats on the next read.
                    if (attributes.Length == 0)
                        return "";

                    var attribute = attributes[0] as DescriptionAttribute;
                    _unitOfMassText = attribute == null ? "" : attribute.Description;
                }
                return _unitOfMassText;
            }
        }

        public void ChangeTheme(string themeFileName)
        {
            // Manifest resource name is the fixed theme prefix followed by the file name.
            var lBaseUri = String.Format("Privivia.ObdeRex.Themes.TestViewTheme.{0}", themeFileName);

            using (var s = _assembly.GetManifestResourceStream(lBaseUri))
            {
                if (s == null)
                    return;

                var theme = (ResourceDictionary)XamlReader.Load(s);
                // A found theme replaces every merged dictionary; a missing resource leaves the
                // current theme in place.
                Resources.MergedDictionaries.Clear();
                Resources.MergedDictionaries.Add(theme);
            }
        }

        /// <summary>
        /// Updates the external load of the control and reassigns the page and numbers
        /// </summary>
        /// <param name="newLoad"></param>
        public void UpdateExternalLoad(float newLoad)
        {
            // Writes the field directly, so no PropertyChanged is raised and Test.ExternalLoad is
            // not updated, then rerenders digits and total.
            _externalLoadSummary = newLoad;
            ConvertToTextBox();
            UpdateLoadInfo();
        }

        public void UpdateDfgLoad(Guid tableId, double concentricLoad = 0,double eccentricLoad = 0)
        {

            // Needs ProtocolStep set; for body-weight-percentage templates the loads are left
            // unchanged and the current forces are republished only when the arguments differ from
            // the stored loads or the table id changed.
            if (_protocolStep.Template.BodyWeightPercentage > 0)
            {
                if (concentricLoad != ConcentricLoad || eccentricLoad != EccentricLoad ||
                    _dynaTableId != tableId)
                {
                    var message = new MessageForTestView(MessageActions.DfgLoadControl,
                        new LoadParametersStruct()
                        {
                            DynaForceOut = (float)ConcentricLoad * Constants.GRAVITY,
                            DynaForceIn = (float)EccentricLoad * Constants.GRAVITY
                        });

                    IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(message);

                }

                return;
            }

            // Otherwise the concentric load is capped at 30 and rounded to one decimal.
            if (concentricLoad > 30d)
                concentricLoad = 30d;

            ConcentricLoad = Math.Round(concentricLoad, 1);

            if (ConcentricLoad > 0)
            {
                // The eccentric load may lie within 30 percent either side of the concentric load,
                // the upper bound capped at 30; concentric 10 gives bounds near 7 and 13.
                var minLoad = (ConcentricLoad - (ConcentricLoad * 30 / 100d)).TruncateDouble(1);
                var maxLoad = (ConcentricLoad + (ConcentricLoad * 30 / 100d)).TruncateDouble(1);

                if (maxLoad > 30) maxLoad = 30;

                EccentricLoad = Math.Round(eccentricLoad, 1);

                // An eccentric value outside the bounds falls back to the concentric value; with
                // concentric 10, 14 becomes 10 while 12 is kept.
                if (EccentricLoad < minLoad || EccentricLoad > maxLoad)
                    EccentricLoad = ConcentricLoad;

                // The int cast truncates; eccentric 12 over concentric 10 gives 20, and a
                // concentric load of 0 leaves eccentric and percentage untouched.
                EccentricPercentageLoad = (int)((EccentricLoad - ConcentricLoad) / ConcentricLoad * 100d);
            }
        }

        #region Implementation of IHanlde<MessageForLoadControl>
        /// <summary>
        /// Sets desired property values set by the UC for the controls changes
        /// </summary>
        /// <param name="message">The message.</param>
        public async Task HandleAsync(MessageForLoadControl message, CancellationToken cancellationToken)
        {

            // Parameters are cast to an object array; only its first element is read.
            switch (message.Action)
            {
                case MessageActions.SetParameterForLoadControl:
                    // An empty array is ignored; otherwise the first element must be a
                    // LoadParametersStruct.
                    if (!((object[])message.Parameters).Any())
                        return;

                    var loadParameters = (LoadParametersStruct)((object[])message.Parameters)[0];

                    if (loadParameters.IsDefault())
                        return;

                    // Replies addressed to another control instance are ignored.
                    if (loadParameters.Id != _controlId)
                        return;

                    switch (loadParameters.LoadType)
                    {
                        // A new concentric load keeps the eccentric percentage when the eccentric
                        // part is visible and re-derives the absolute eccentric load from it.
                        case LoadType.Concentric:

                            ConcentricLoad = Math.Round(loadParameters.Load, 1);

                            if (EccentricIsVisible)
                            {
                                var eccentricLoad = Math.Round(ConcentricLoad + (ConcentricLoad * _eccentricPercentageLoad / 100), 1);

                                // The derived eccentric load is clamped to 0.5 through 30 and the
                                // percentage recomputed to match; concentric 25 at 30 percent
                                // gives 32.5, clamped to 30 with the percentage becoming 20.
                                if (eccentricLoad > 30)
                                {
                                    eccentricLoad = 30;
                                    EccentricPercentageLoad = (int)(((eccentricLoad - ConcentricLoad) / ConcentricLoad) * 100d);
                                }
                                else if (eccentricLoad <= 0.5)
                                {
                                    // Concentric 0.5 at -20 percent gives 0.4, raised to 0.5 with
                                    // the percentage becoming 0; a concentric load of 0 sets the
                                    // percentage to 0 directly.
                                    eccentricLoad = 0.5;
                                    if (ConcentricLoad > 0)
                                        EccentricPercentageLoad = (int)(((eccentricLoad - ConcentricLoad) / ConcentricLoad) * 100d);
                                    else
                                        EccentricPercentageLoad = 0;
                                }

                                EccentricLoad = eccentricLoad;
                            }
                            else
                            {
                                // With the eccentric part hidden, eccentric simply mirrors
                                // concentric.
                                EccentricLoad = ConcentricLoad;
                                EccentricPercentageLoad = 0;
                            }

                            // The forces are each load multiplied by Constants.GRAVITY, concentric
                            // as DynaForceOut and eccentric as DynaForceIn.
                            var outMessage = new MessageForTestView(MessageActions.DfgLoadControl,
                                new LoadParametersStruct()
                                {
                                    DynaForceOut = (float)ConcentricLoad * Constants.GRAVITY,
                                    DynaForceIn = (float)EccentricLoad * Constants.GRAVITY
                                });


                            IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(outMessage);

                            return;

                        case LoadType.Eccentric:

                            EccentricLoad = Math.Round(loadParameters.Load, 1);
                            // Percentage from the ratio, truncated before subtracting 100:
                            // eccentric 12 over concentric 10 gives 20, and 11.55 over 10 gives
                            // 115 minus 100, so 15.
                            var eccentricPercent = (int)((EccentricLoad / ConcentricLoad) * 100) - 100;
                            EccentricPercentageLoad = eccentricPercent;
                            var outMessageEccentric = new MessageForTestView(MessageActions.DfgLoadControl,
                                new LoadParametersStruct()
                                {
                                    DynaForceOut = (float)ConcentricLoad * Constants.GRAVITY,
                                    DynaForceIn = (float)EccentricLoad * Constants.GRAVITY
                                });


                            IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(outMessageEccentric);

                            return;

                        case LoadType.EccentricPercentage:

                            // The incoming percentage is truncated to an int, and the eccentric
                            // load follows from it; concentric 10 at 15 percent gives 11.5.
                            EccentricPercentageLoad = (int)loadParameters.Load;
                            var eccentricLoadAbs =
                                (ConcentricLoad + (ConcentricLoad * EccentricPercentageLoad / 100)).TruncateDouble(1);
                            EccentricLoad = eccentricLoadAbs;

                            var outmessageEccentricPercentage = new MessageForTestView(MessageActions.DfgLoadControl,
                                new LoadParametersStruct()
                                {
                                    DynaForceOut = (float)ConcentricLoad * Constants.GRAVITY,
                                    DynaForceIn = (float)EccentricLoad * Constants.GRAVITY
                                });


                            IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(outmessageEccentricPercentage);

                            return;

                    }

                    break;

                // A Guid as first parameter becomes the table id that UpdateDfgLoad compares
                // against; any other value is ignored.
                case MessageActions.Test:

                    if (((object[])message.Parameters).Any())
                    {
                        var tableId = Guid.Empty;
                        object id = ((object[])message.Parameters)[0];

                        if (id is Guid)
                        {
                            tableId = (Guid)id;
                            _dynaTableId = tableId;
                        }
                    }

                    break;

            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Cleans up properties and other references
        /// </summary>
        public void CleanUp()
        {
            // Clearing Person recomputes the total without body weight while the step is still
            // set; ProtocolStep = null is then ignored by its setter.
            Person = null;

            ProtocolStep = null;
            Test = null;
            // After this the aggregator reference is null, so CleanUp must be called at most once.
            _eventAggregator.Unsubscribe(this);
            _eventAggregator = null;
        }

        public void ChangeControlVisibility(ControlPart controlPart, bool toVisible)
        {
            switch (controlPart)
            {
                // None leaves every visibility as it is.
                case ControlPart.None:
                    return;

                case ControlPart.Eccentric:
                    EccentricIsVisible = toVisible;
                    break;

                case ControlPart.EccentricKg:
                    var visibility = toVisible ? Visibility.Visible : Visibility.Collapsed;
                    EccentricKgIsVisible = visibility;
                    break;

                case ControlPart.EccentricPercent:
                    var percentVisibility = toVisible ? Visibility.Visible : Visibility.Collapsed;
                    EccentricPercentIsVisible = percentVisibility;
                    break;

            }
        }

        public void ChangeLoadHeadersText(TestConditionCode condition)
        {
            if (condition == TestConditionCode.UnidirectionF)
            {
                ConcentricLoadText = "Concentric Load";
                EccentricLoadPercentText = "Eccentric Load %";
                EccentricLoadKgText = "Eccentric Load Kg.";
            } else if (condition == TestConditionCode.DFGind)
            {
                ConcentricLoadText = "Outwards Load";
                EccentricLoadPercentText = "Towards Load %";
                EccentricLoadKgText = "Towards Load Kg.";
            }
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Should be called when the DFG control is being initialized in order to set up the intial values
        /// </summary>
        private void InitializeDfgLoad()
        {
            // Loads the DynaSpeed values from the template's OutwardsLoad and TowardsLoad
            // properties, parsed with the current culture.
            double outwardsLoad = 0,
                towardsLoad = 0,
                eccentricPercentageLoad = 0;

            var template = _protocolStep.Template;

            if (double.TryParse(template.GetProperty("OutwardsLoad"), out outwardsLoad))
            {
                if (double.TryParse(template.GetProperty("TowardsLoad"), out towardsLoad))
                {
                    // Equals (towards - outwards) / outwards * 100; outwards 10 and towards 12
                    // give 20; if TowardsLoad fails to parse, the current values are kept.
                    eccentricPercentageLoad = ((outwardsLoad - towardsLoad) / outwardsLoad) * -100d;

                    ConcentricLoad = Math.Round(outwardsLoad, 1);
                    EccentricPercentageLoad = Math.Round(eccentricPercentageLoad, 0);
                    EccentricLoad = Math.Round(towardsLoad, 1);
                }
            }
            else
            {
                // A failed parse leaves outwardsLoad at 0, so concentric becomes 0.5 and eccentric
                // matches it at 0 percent.
                ConcentricLoad = outwardsLoad <= 0 ? 0.5 : outwardsLoad;

                EccentricPercentageLoad = 0;
                EccentricLoad = ConcentricLoad;
            }

            // Always publishes the resulting forces, even when neither property parsed.
            var message = new MessageForTestView(MessageActions.DfgLoadControl,
                new LoadParametersStruct()
                {
                    DynaForceOut = (float)ConcentricLoad * Constants.GRAVITY,
                    DynaForceIn = (float)EccentricLoad * Constants.GRAVITY
                });

            IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(message);
        }


        /// <summary>
        /// Convert an TextBlocks to clicked value and format number so it displays correctly
        /// </summary>
        private void ConvertToTextBox()
        {
            // Only the first render after a ProtocolStep assignment takes the value from the
            // template; the flag is cleared straight away.
            if (_initializing)
            {
                ExternalLoadSummary = _protocolStep.Template.ExternalLoad;
                _initializing = false;
            }

            // Invariant culture guarantees a '.' to search for, whatever the UI culture; Dot still
            // shows the culture's separator.
            var characters = ExternalLoadSummary.ToString(CultureInfo.InvariantCulture).Select(c => c.ToString(CultureInfo.InvariantCulture)).ToArray();
            var dotIndex = Array.IndexOf(characters, ".");

            var len = characters.Length;
            if (dotIndex != -1)
            {

                // Num4 gets the first decimal digit and Num3, Num2, Num1 the units, tens and
                // hundreds, blank when absent; 123.45 shows 1, 2, 3 and 4, dropping the second
                // decimal.
                Num4.Text = characters[dotIndex + 1];
                Num3.Text = characters[dotIndex - 1];
                Num2.Text = dotIndex - 2 > -1 ? characters[dotIndex - 2] : "";
                Num1.Text = dotIndex - 3 > -1 ? characters[dotIndex - 3] : "";
            }
            else
            {
                // A whole number shows 0 as the decimal; 7 shows blank, blank, 7 and 0.
                Num4.Text = "0";
                Num3.Text = characters[len - 1];
                Num2.Text = len - 2 > -1 ? characters[len - 2] : "";
                Num1.Text = len - 3 > -1 ? characters[len - 3] : "";


            }

            Dot.Text = _separator;
        }

        /// <summary>
        /// Clicked event on control. Change internal value
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void LoadChanged(object sender, RoutedEventArgs e)
        {
            // A DynamicStrengthTest that forbids load changes blocks the buttons; any other test
            // or no test lets them work.
            if (Test != null
                && ProtocolStep != null
                && Test is DynamicStrengthTest
                && !Test.CanChangeLoad())
                return;

            var btName = ((Button)sender).Name;
            var parts = new[] { "0", "0" };
            // Splits the current-culture text of the load on the UI-culture separator into whole
            // and decimal parts; a missing decimal part counts as 0.
            var wholeParts = ExternalLoadSummary.ToString().Split(Convert.ToChar(_separator));
            var newLoad = ExternalLoadSummary;

            if (wholeParts.Length == 1)
            {
                parts[0] = wholeParts[0];
            }
            else
                parts = wholeParts;

            // Only the first decimal digit takes part in the tenths step, so Up1 on 2.35 gives
            // 2.4.
            var expectations = parts[1].Substring(0, 1);
            var dot = parts[0];

            switch (btName)
            {
                /* Up Buttons */
                case "Up1":
                    // Up1 carries into the whole part: 2.9 becomes 3.0.
                    if (expectations == "9")
                    {
                        dot = (Convert.ToInt16(dot) + 1).ToString();
                        expectations = "0";
                    }
                    else
                        expectations = (Convert.ToInt16(expectations) + 1).ToString();
                    newLoad = (float)Convert.ToDouble(dot + _separator + expectations);
                    break;

                case "Up2":
                    // Up2, Up3 and Up4 add 1, 10 and 100 to the whole load.
                    newLoad++;
                    break;

                case "Up3":
                    newLoad = newLoad + 10;
                    break;

                case "Up4":
                    newLoad = newLoad + 100;
                    break;

                /* Down Buttons */
                case "Down1":
                    // Down1 borrows from the whole part: 3.0 becomes 2.9; every Down result is
                    // raised to _minimum.
                    if (expectations == "0")
                    {
                        dot = (Convert.ToInt16(dot) - 1).ToString();
                        expectations = "9";
                    }
                    else
                        expectations = (Convert.ToInt16(expectations) - 1).ToString();
                    newLoad = (float)Convert.ToDouble(dot + _separator + expectations);
                    if (newLoad < _minimum)
                        newLoad = _minimum;
                    break;

                case "Down2":
                    newLoad = ExternalLoadSummary - 1;
                    if (newLoad < _minimum)
                        newLoad = _minimum;
                    break;

                case "Down3":
                    newLoad = ExternalLoadSummary - 10;
                    if (newLoad < _minimum)
                        newLoad = _minimum;
                    break;

                case "Down4":
                    newLoad = ExternalLoadSummary - 100;
                    if (newLoad < _minimum)
                        newLoad = _minimum;
                    break;
            }
            // The setter raises PropertyChanged and copies the value into Test before digits and
            // total are refreshed; an unknown button name keeps the load but still refreshes.
            ExternalLoadSummary = newLoad;
            ConvertToTextBox();
            UpdateLoadInfo();
        }

        /// <summary>
        /// Handle the updating of load results based on the body weight and other factors
        /// </summary>
        private void UpdateLoadInfo()
        {
            // Needs a protocol step, since the included body-weight share comes from its template.
            if (ProtocolStep == null)
                return;

            var massConverter = new MassConverter();
            var load = ExternalLoadSummary;
            float weight = 0;
            if (Person != null && Person.Biometrics.Count > 0)
            {
                // The person's latest biometric record with a weight, ordered by DateAndTime,
                // supplies the weight; none leaves it at 0.
                var biometric =
                    Person.Biometrics.OrderBy(t => t.DateAndTime).Where(t => t.Weight.HasValue).LastOrDefault();
                if (biometric != null)
                {
                    if (biometric.Weight.HasValue)
                        weight = biometric.Weight.Value;
                }

                // Adds the included share of body weight: external 20, weight 80 and 50 percent
                // give 60.
                if (_protocolStep.Template.BodyWeightIncluded > 0)
                    load += weight * _protocolStep.Template.BodyWeightIncluded / 100;
            }

            // The percentage is total load over weight: 60 of 80 shows 75% of bodyweight; without
            // a weight the text is empty, and a load of 0 or less shows 0%.
            if (load > 0)
            {
                Execute.OnUIThread(() => PercentageLoad.Text = weight > 0 ? Math.Round(load / weight * 100, 0) + "% of bodyweight" : "");
            }
            else
            {
                Execute.OnUIThread(() => PercentageLoad.Text = @"0% of bodyweight");
            }


            // The total goes through MassConverter and is shown with two decimals and the unit
            // text.
            TotalLoadSummary = string.Format("{0:F2} {1}.", massConverter.Convert(load, null, null, null), UnitOfMassText);

        }

        /// <summary>
        /// Updates the external load based on the body weight of the user
        /// </summary>
        private void UpdateExternalLoad()
        {
            // Writes the template's ExternalLoad as the body-weight percentage of the latest
            // recorded weight; without biometrics nothing changes, and with no weighted record the
            // load becomes 0.
            float weight = 0;

            if (Person != null && Person.Biometrics.Count > 0)
            {
                var biometric =
                    Person.Biometrics.OrderBy(t => t.DateAndTime).Where(t => t.Weight.HasValue).LastOrDefault();
                if (biometric != null)
                {
                    if (biometric.Weight.HasValue)
                        weight = biometric.Weight.Value;
                }

                // Both layouts apply the same formula: weight 70 and 30 percent give 21.
                if (_controlType == ControlType.General)
                {
                    if (_protocolStep.Template.BodyWeightPercentage > 0)
                        _protocolStep.Template.ExternalLoad = weight * _protocolStep.Template.BodyWeightPercentage / 100;
                }
                else if (_controlType == ControlType.DynaSpeed)
                {
                    if (_protocolStep.Template.BodyWeightPercentage > 0)
                        _protocolStep.Template.ExternalLoad = weight * _protocolStep.Template.BodyWeightPercentage / 100;
                }
            }
        }

        private void LoadButtonClicked(object sender, RoutedEventArgs e)
        {
            var bt = sender as Button;

            if (bt != null)
            {
                // Button names are lower-cased before matching, so the comparison ignores case.
                switch (bt.Name.ToLower())
                {
                    case "concentricloadbutton":

                        // Asks for a new concentric value with the current value and a 0.5 to 30
                        // range; HandleAsync applies the reply carrying this _controlId.
                        var messageForConcentric = new MessageForTestView(MessageActions.SetParameterForLoadControl,
                            new LoadParametersStruct() { Id = _controlId, LoadType = LoadType.Concentric, Load = ConcentricLoad, MinLoad = 0.5f, MaxLoad = 30 });


                        IoC.Get < IEventAggregator > ().PublishOnUIThreadAsync(messageForConcentric);
                        break;

                    case "eccentricloadbutton":

                        if (ConcentricLoad > 0)
                        {
                            // Eccentric range is 30 percent either side of concentric, the top
                            // capped at 30; concentric 25 gives about 17.5 to 30, and nothing is
                            // sent while concentric is 0 or less.
                            var minPercent = (ConcentricLoad - (ConcentricLoad * 30 / 100)).TruncateDouble(1);
                            var maxPercent = (ConcentricLoad + (ConcentricLoad * 30 / 100)).TruncateDouble(1);

                            if (maxPercent > 30) maxPercent = 30;

                            var messageForEccentric = new MessageForTestView(MessageActions.SetParameterForLoadControl,
                           new LoadParametersStruct() { Id = _controlId, LoadType = LoadType.Eccentric, Load = EccentricLoad, MinLoad = minPercent, MaxLoad = maxPercent });


                            IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(messageForEccentric);

                        }

                        break;

                    case "eccentricpercentageloadbutton":

                        if (ConcentricLoad > 0)
                        {
                            // Percentage range runs from -30 to 30, unless 30 percent above
                            // concentric exceeds 30; then the top is the percentage reaching 30,
                            // so concentric 25 gives 20.
                            var minPercentage = -30;
                            var maxPercentage = (ConcentricLoad + (ConcentricLoad * 30 / 100)).TruncateDouble(1);
                            double result = 0;

                            if (maxPercentage <= 30)
                                result = 30;
                            else
                            {
                                result = ((30 - ConcentricLoad) / ConcentricLoad * 100).TruncateDouble(1);
                            }


                            var messageForEccentric = new MessageForTestView(MessageActions.SetParameterForLoadControl,
                           new LoadParametersStruct() { Id = _controlId, LoadType = LoadType.EccentricPercentage, Load = EccentricPercentageLoad, MinLoad = minPercentage, MaxLoad = result });


                            IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(messageForEccentric);
                           
                        }

                        break;

                }
            }

        }

        private void TestOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CanChangeDynaLoad changes are handled: concentric follows CanChangeLoad() and
            // eccentric follows CanChangeDynaLoad.
            if (e.PropertyName.Equals("CanChangeDynaLoad"))
            {
                ConcentricIsEnabled = _test.CanChangeLoad();
                EccentricIsEnabled = _test.CanChangeDynaLoad;
            }
        }

        private void LoadButtonMouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering re-reads the enabled state; without a dynamic strength test and a protocol
            // step both inputs are enabled.
            if (Test != null
                && ProtocolStep != null
                && Test is DynamicStrengthTest)
            {
                ConcentricIsEnabled = Test.CanChangeLoad();
                EccentricIsEnabled = Test.CanChangeLoad();
            }
            else
            {
                ConcentricIsEnabled = true;
                EccentricIsEnabled = true;
            }
                
        }

        #endregion


        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without
        /// arguments.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the handler to a local guards against it being removed between the check and
            // the call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Chosen once in the constructor; selects the General or DynaSpeed layout and behaviour.
        /// </summary>
        public enum ControlType
        {
            General,
            DynaSpeed
        }

        /// <summary>
        /// Which part ChangeControlVisibility changes; Eccentric covers both the kg and the percent
        /// parts.
        /// </summary>
        public enum ControlPart
        {
            None,
            Eccentric,
            EccentricKg,
            EccentricPercent
        }

        /// <summary>
        /// Shared payload: requests fill Id, LoadType, Load and the optional range, while force
        /// messages fill only DynaForceOut and DynaForceIn.
        /// </summary>
        public struct LoadParametersStruct
        {
            public Guid Id;
            public LoadType LoadType;
            public double Load;
            public double? MinLoad;
            public double? MaxLoad;
            public float? DynaForceOut;
            public float? DynaForceIn;
        }

        /// <summary>
        /// Which value a reply to HandleAsync carries: concentric load, eccentric load or eccentric
        /// percentage.
        /// </summary>
        public enum LoadType
        {
            Concentric,
            Eccentric,
            EccentricPercentage
        }

        /// <summary>
        /// Raised through NotifyOnPropertyChanged for the bindable properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
