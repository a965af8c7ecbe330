using System;
using System.Timers;
using System.Windows;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using Privivia.ObdeRex.Controls.Annotations;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Units;
using Common = Privivia.ObdeRex.Domain.Entities.Common;
using Events = Privivia.ObdeRex.Domain.Entities.Events;

namespace Privivia.ObdeRex.Controls.UserControls
{
    /// <summary>
    ///     Interaction logic for DynaSpeedControl.xaml
    /// </summary>
    public partial class DynaSpeedControl : INotifyPropertyChanged
    {
        #region Fields

        private DynaSpeedUnit _dynaSpeedUnit;
        private string _ctrlBtnText;
        private bool _ctrlBtnIsEnabled;
        private bool _playBtnIsEnabled;
        private bool _pauseBtnIsEnabled;
        private bool _tableOk;
        private Timer _buttonTimer = new Timer(3000) {AutoReset = false};
        private Timer _ledChangeTimer = new Timer {Interval = (400), AutoReset = false};
        private bool _startButtonBlinking;
        private bool _dynaIsPaused;
        private int _ledIndicator;
        private Common.TestViewLedColors _lastLedValue;
        private float _dynaMinStartLoad;
        private string _loadUnits;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler RequestingTableSending;
        public event EventHandler DynaPauseModeChanged;

        #endregion

        #region Properties

        public DynaSpeedUnit DynaSpeedUnit
        {
            get { return _dynaSpeedUnit; }
            set
            {
                if (value == null)
                {
                    if (_dynaSpeedUnit != null)
                    {
                        // Before detaching, this sends the same register write that the control
                        // button sends for a running unit.
                        _dynaSpeedUnit.RequestData(MpuCommands.SetDynaLoad24BitReg, MpuActions.Write, (byte) 0, (byte) 1);
                        _dynaSpeedUnit.DynaStatus.StatusChanged -= DynaStatusOnStatusChanged;
                        _dynaSpeedUnit.PropertyChanged -= DynaOnPropertyChanged;
                    }
                    // Order matters here. PlayBtnIsEnabled = false can enable Pause through its
                    // setter, so PauseBtnIsEnabled = false must come after it. _dynaSpeedUnit
                    // still holds the old unit at this point, and DynaUpToDate reads it.
                    CtrlBtnText = "Not Available";
                    PlayBtnIsEnabled = false;
                    PauseBtnIsEnabled = false;
                    CtrlBtnIsEnabled = false;
                    UpdateLedIndicator(Common.TestViewLedColors.Off);
                    _dynaSpeedUnit = null;
                    return;
                }

                var previousUnit = _dynaSpeedUnit;
                // This is assigned before the calls below because DynaUpToDate and
                // OnRequestingTableSending read DynaSpeedUnit, and the latter dereferences it.
                _dynaSpeedUnit = value;
                CtrlBtnIsEnabled = true;
                value.DynaStatus.ClearAllStatuses();
                OnRequestingTableSending();

                IoC.Get<Castle.Core.Logging.ILogger>().Info("DSC --- Adding dynaSpeed unit --- Sending request DYNA TABLE");

                if (!value.DynaStatus.HasAnyDfxError().Item1)
                {
                    var isPaused = value.DynaStatus.GetStatus(DfgStatus.DfgStatusType.RaspberryStatus, DfgStatus.Raspberry.Pause) == 1;
                    CtrlBtnText = isPaused ? "Resume" : "Pause";
                    PlayBtnIsEnabled = isPaused;
                    StartButtonBlinking = isPaused;
                }
                else
                {
                    CtrlBtnText = "Fail";
                    PlayBtnIsEnabled = false;
                    PauseBtnIsEnabled = false;
                    CtrlBtnIsEnabled = false;
                }

                // Handlers come off the previous unit so its events no longer drive this control.
                // They are then attached to the new unit exactly once.
                if (previousUnit != null)
                {
                    previousUnit.DynaStatus.StatusChanged -= DynaStatusOnStatusChanged;
                    previousUnit.PropertyChanged -= DynaOnPropertyChanged;
                }
                value.DynaStatus.StatusChanged += DynaStatusOnStatusChanged;
                value.PropertyChanged += DynaOnPropertyChanged;

                {
                    var dynaStatus = value.DynaStatus;
                    var speedTargetReached = dynaStatus.GetStatus(DfgStatus.DfgStatusType.RaspberryStatus, DfgStatus.Raspberry.SpeedTargetReached) == 1;
                    var mainTableFinished = dynaStatus.GetStatus(DfgStatus.DfgStatusType.RaspberryStatus, DfgStatus.Raspberry.TableFinished) == 1;

                    // LED priority: a reached speed target gives Red, otherwise a finished table
                    // gives Blue, otherwise Blink. The status handler follows the same order.
                    if (speedTargetReached)
                         UpdateLedIndicator(Common.TestViewLedColors.Red);
                    else if (mainTableFinished)
                        UpdateLedIndicator(Common.TestViewLedColors.Blue);
                    else
                        UpdateLedIndicator(Common.TestViewLedColors.Blink);
                }
            }
        }

        public string CtrlBtnText
        {
            get { return _ctrlBtnText; }
            set
            {
                _ctrlBtnText = value;
                OnPropertyChanged();
            }
        }

        public bool CtrlBtnIsEnabled
        {
            get { return _ctrlBtnIsEnabled; }
            set
            {
                _ctrlBtnIsEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Turning blinking on is ignored while Play is disabled, so Play must be enabled first.
        /// </summary>
        public bool StartButtonBlinking
        {
            get { return _startButtonBlinking; }
            set
            {
                if (value && !PlayBtnIsEnabled)
                    return;
                _startButtonBlinking = value;
                OnPropertyChanged();
            }
        }

        public bool DynaIsPaused => _dynaIsPaused;

        /// <summary>
        /// Setting Play always drives Pause to the opposite value. Both go false while no unit is
        /// attached or the unit is not up to date. Code that needs a particular Pause state must
        /// set it after Play.
        /// </summary>
        public bool PlayBtnIsEnabled
        {
            get { return _playBtnIsEnabled; }
            set
            {
                if (!DynaUpToDate)
                {
                    _playBtnIsEnabled = false;
                    PauseBtnIsEnabled = false;
                }
                else
                {
                    _playBtnIsEnabled = value;
                    PauseBtnIsEnabled = !value;
                }
                OnPropertyChanged();
            }
        }

        public bool PauseBtnIsEnabled
        {
            get { return _pauseBtnIsEnabled; }
            set
            {
                _pauseBtnIsEnabled = value;
                OnPropertyChanged();
            }
        }

        public int LedIndicator
        {
            get { return _ledIndicator; }
            set
            {
                _ledIndicator = value;
                OnPropertyChanged();
            }
        }


        public bool DynaUpToDate => DynaSpeedUnit != null && DynaSpeedUnit.DynaUpToDate;

        public float DynaMinStartLoad
        {
            get { return _dynaMinStartLoad; }
            set
            {
                _dynaMinStartLoad = value;
                OnPropertyChanged();
            }
        }

        public string LoadUnits
        {
            get { return _loadUnits; }
            set
            {
                if (value != _loadUnits)
                {
                    _loadUnits = value;
                    OnPropertyChanged();
                }
            }
        }

        #endregion

        #region DynaSpeedControl

        public DynaSpeedControl()
        {
            InitializeComponent();
            CtrlBtnText = "Waiting";

            // The converter result is unboxed as double before narrowing, so it must return a
            // boxed double or the cast throws.
            DynaMinStartLoad = (float) (double) new MassConverter().Convert(0.5f, null, null, null);
            LoadUnits = (string) new MassConverter().Convert(0, null, "onlyUnits|spaced", null);

            // Single-shot 3 s fallback after a button click. If no MovementPaused status has
            // replaced "Wait" by then, the buttons are rebuilt from the current paused flag. It
            // does nothing when no unit is attached or a Dfx error is present.
            _buttonTimer.Elapsed += (sender, args) =>
            {
                if (DynaSpeedUnit == null)
                    return;
                var dynaStatus = DynaSpeedUnit.DynaStatus;
                if (dynaStatus.HasAnyDfxError().Item1)
                    return;

                if (CtrlBtnText != "Wait")
                    return;

                var isPaused = dynaStatus.GetStatus(DfgStatus.DfgStatusType.RaspberryStatus,
                    DfgStatus.Raspberry.Pause) == 1;
                PlayBtnIsEnabled = isPaused;

                if (isPaused)
                {
                    CtrlBtnText = "Resume";
                    StartButtonBlinking = true;
                }
                else
                {
                    CtrlBtnText = "Pause";
                    StartButtonBlinking = false;
                }
            };
            // AutoReset is false, so the timer is no longer enabled when Elapsed runs.
            // UpdateLedIndicator therefore applies the stored value instead of storing it again.
            _ledChangeTimer.Elapsed += (sender, args) => {
                if (_lastLedValue < Common.TestViewLedColors.Off)
                    return;
                UpdateLedIndicator(_lastLedValue);
            };
        }

        #endregion

        /// <summary>
        /// Applies a LED colour, with a short visible gap before some changes. Red from any lit
        /// state shows Off first. Blink from Red also shows Off first, and Blink from Off shows
        /// steady Blue first. The target waits in _lastLedValue until the 400 ms timer fires.
        /// Example: the LED is Blue and Red is requested, so Off shows now and Red 400 ms later.
        /// </summary>
        private void UpdateLedIndicator(Common.TestViewLedColors newState) {
            if (newState < Common.TestViewLedColors.Off)
                return;
            // While a delayed change is pending, only the newest request is kept and the timer is
            // not restarted.
            if (_ledChangeTimer.Enabled) {
                _lastLedValue = newState;
                return;
            }

            // The XAML triggers map only the values 0 to 3 to the LedOff, RedLedOn, BlueLedOn and
            // BlueLedBlink states.
            var currentState = (Common.TestViewLedColors) LedIndicator;
            if (newState > Common.TestViewLedColors.Off) {
                if (newState == Common.TestViewLedColors.Red) {
                    if (currentState != Common.TestViewLedColors.Off && currentState != Common.TestViewLedColors.Red) {
                        _lastLedValue = Common.TestViewLedColors.Red;
                        // This call runs before Start, while the timer is still stopped, so Off is
                        // written at once instead of being stored as pending.
                        UpdateLedIndicator(Common.TestViewLedColors.Off);
                        _ledChangeTimer.Start();
                    } else {
                        LedIndicator = (int) Common.TestViewLedColors.Red;
                    }
                } else if (newState == Common.TestViewLedColors.Blue) {
                    LedIndicator = (int) newState;
                } else {
                    if (currentState == Common.TestViewLedColors.Red) {
                        _lastLedValue = newState;
                        UpdateLedIndicator(Common.TestViewLedColors.Off);
                        _ledChangeTimer.Start();
                    } else if (currentState == Common.TestViewLedColors.Off) {
                        _lastLedValue = newState;
                        UpdateLedIndicator(Common.TestViewLedColors.Blue);
                        _ledChangeTimer.Start();
                    } else {
                        LedIndicator = (int)Common.TestViewLedColors.Blink;
                    }
                }
            } else {
                LedIndicator = (int) Common.TestViewLedColors.Off;
            }
        }

        private void DynaStatusOnStatusChanged(object sender, Events.EventArgs.DynaStatusEventArgs args)
        {
            var dynaStatus = sender as DfgStatus;
            var value = args.StatusValue;
            DfgStatus.DfgStatusType mainStatus;
            // If a name does not parse, TryParse leaves the enum's default value in the variable.
            Enum.TryParse(args.MainStatusName, out mainStatus);

            switch (mainStatus)
            {
                case DfgStatus.DfgStatusType.RaspberryHeader:
                    return;
                case DfgStatus.DfgStatusType.RaspberryCommand:
                    return;
                case DfgStatus.DfgStatusType.RaspberryStatus:
                {
                    DfgStatus.Raspberry status;
                    Enum.TryParse(args.StatusName, out status);
                    IoC.Get<Castle.Core.Logging.ILogger>().InfoFormat("DSC --- {0} --- {1}", mainStatus, status);
                    switch (status)
                    {
                        case DfgStatus.Raspberry.lowBattery:
                            return;
                        case DfgStatus.Raspberry.mediumBattery:
                            return;
                        case DfgStatus.Raspberry.hiBattery:
                            return;
                        case DfgStatus.Raspberry.Pause:
                        {
                            // Play is set before blinking so the blink is not rejected.
                            // _dynaIsPaused changes only through this event.
                            PlayBtnIsEnabled = value == 1;

                            if (value == 1)
                            {
                                CtrlBtnText = "Resume";
                                StartButtonBlinking = true;
                            }
                            else
                            {
                                CtrlBtnText = "Pause";
                                StartButtonBlinking = false;
                            }
                            _dynaIsPaused = value == 1;
                            OnDynaPauseModeChanged();
                            return;
                        }
                        case DfgStatus.Raspberry.DynaWarning:
                        {
                            if (dynaStatus != null)
                            {
                                var message = new MessageForTestView(Common.MessageActions.ShowDynaWarning, value,
                                    dynaStatus.Unit);
                                IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(message);
                            }
                            return;
                        }
                        case DfgStatus.Raspberry.SpeedTargetReached:
                        {
                            if (value == 1)
                                UpdateLedIndicator(Common.TestViewLedColors.Red);
                            else if (dynaStatus.GetStatus(DfgStatus.DfgStatusType.RaspberryStatus, DfgStatus.Raspberry.TableFinished) == 1)
                                UpdateLedIndicator(Common.TestViewLedColors.Blue);
                            else
                                UpdateLedIndicator(Common.TestViewLedColors.Blink);
                            return;
                        }
                        case DfgStatus.Raspberry.TableFinished:
                        {
                            if (value == 1)
                                UpdateLedIndicator(Common.TestViewLedColors.Blue);
                            else if (dynaStatus.GetStatus(DfgStatus.DfgStatusType.RaspberryStatus, DfgStatus.Raspberry.SpeedTargetReached) != 1)
                                UpdateLedIndicator(Common.TestViewLedColors.Blink);
                            return;
                        }
                        case DfgStatus.Raspberry.TableRepeats:
                            return;
                    }
                    // Raspberry statuses not listed above fall through to the common error and
                    // table checks below. The listed ones return and skip those checks.
                    break;  
                }
                case DfgStatus.DfgStatusType.DfxStatus:
                {
                    DfgStatus.Dfx status;
                    Enum.TryParse(args.StatusName, out status);
                    IoC.Get<Castle.Core.Logging.ILogger>().InfoFormat("DSC --- {0} --- {1}", mainStatus, status);
                    switch (status)
                    {
                        case DfgStatus.Dfx.XilinxLocked:
                            break;
                        case DfgStatus.Dfx.DfgOnline:
                            break;
                        case DfgStatus.Dfx.BootWarning:
                            break;
                        case DfgStatus.Dfx.SignalError:
                        {
                            // A value of 1 locks every button under "Emg STOP". The return skips
                            // the error and table checks below.
                            if (value == 1)
                            {
                                CtrlBtnText = "Emg STOP";
                                PlayBtnIsEnabled = false;
                                PauseBtnIsEnabled = false;
                                CtrlBtnIsEnabled = false;
                                StartButtonBlinking = true;
                                return;
                            }
                            else
                            {
                                // When the signal error clears, the checks below can still turn
                                // "Resume" into "Fail" if another Dfx error remains.
                                CtrlBtnText = "Resume";
                                PlayBtnIsEnabled = true;
                            }
                            break;
                        }
                        case DfgStatus.Dfx.CanError:
                            break;
                        case DfgStatus.Dfx.TableOk:
                        {
                            _tableOk = value == 1;
                            if (value == 1)
                            {
                                CtrlBtnIsEnabled = true;
                            }
                            else
                            {
                                CtrlBtnIsEnabled = false;
                            }
                            break;
                        }
                    }
                    break;
                }
            }

            // Runs after every Dfx status and every unlisted Raspberry status. A Dfx error
            // replaces only "Pause" or "Resume" with "Fail", so "Wait" and "Emg STOP" stay
            // visible.
            if (dynaStatus != null && dynaStatus.HasAnyDfxError().Item1)
            {
                if (CtrlBtnText == "Pause" || CtrlBtnText == "Resume")
                {
                    CtrlBtnText = "Fail";
                    PlayBtnIsEnabled = false;
                    PauseBtnIsEnabled = false;
                    StartButtonBlinking = true;
                }
                CtrlBtnIsEnabled = false;
            }
            else if (!_tableOk)
            {
                OnRequestingTableSending();
                IoC.Get<Castle.Core.Logging.ILogger>().Info("DSC --- Table not Ok --- Sending request DYNA TABLE");
            }
            else if (CtrlBtnText == "Fail")
            {
                var isPaused = dynaStatus != null && dynaStatus.GetStatus(DfgStatus.DfgStatusType.RaspberryStatus, DfgStatus.Raspberry.Pause) == 1;
                CtrlBtnText = isPaused ? "Resume" : "Pause";
                CtrlBtnIsEnabled = true;
                if (isPaused)
                {
                    PlayBtnIsEnabled = true;
                }
                else
                {
                    PlayBtnIsEnabled = false;
                }
            }
        }

        private void DynaOnPropertyChanged(object o, PropertyChangedEventArgs args) {
            // Only heavy-load changes affect the buttons; all other unit properties are ignored.
            if(args.PropertyName != nameof(DynaSpeedUnit.HeavyLoad) && args.PropertyName != nameof(DynaSpeedUnit.HeavyLoadState))
                return;

            UpdateControlButtons();
        }

        /// <summary>
        /// An exceeded heavy load disables both buttons. An ongoing one leaves them as they are.
        /// Otherwise the paused flag decides.
        /// </summary>
        private void UpdateControlButtons() {
            if (DynaSpeedUnit.HeavyLoad && DynaSpeedUnit.HeavyLoadState == Common.DynaHeavyLoadStates.Exceeded) {
                PlayBtnIsEnabled = false;
                StartButtonBlinking = false;
                PauseBtnIsEnabled = false;
                return;
            }
            if (DynaSpeedUnit.HeavyLoadState == Common.DynaHeavyLoadStates.Ongoing)
                return;
            
            if (DynaSpeedUnit.DynaStatus.GetStatus(DfgStatus.DfgStatusType.RaspberryStatus,
                    DfgStatus.Raspberry.Pause) == 1) {
                PlayBtnIsEnabled = true;
                StartButtonBlinking = true;
                PauseBtnIsEnabled = false;
            }
            else {
                PlayBtnIsEnabled = false;
                StartButtonBlinking = false;
                PauseBtnIsEnabled = true;
            }
        }

        #region Event Listeners

        private void DynaSpeedCtrlBtn_OnClick(object sender, RoutedEventArgs e)
        {
            if (DynaSpeedUnit == null)
                return;
            var dynaStatus = DynaSpeedUnit.DynaStatus;
            if (dynaStatus.HasAnyDfxError().Item1)
                return;

            // "Wait" marks a pending command. The MovementPaused handler or the 3 s timer replaces
            // it.
            CtrlBtnText = "Wait";

            var isPaused = dynaStatus.GetStatus(DfgStatus.DfgStatusType.RaspberryStatus,
                DfgStatus.Raspberry.Pause) == 1;
            // A paused unit is sent 0 and a running one is sent 1. The choice rests only on the
            // reported MovementPaused flag.
            if (isPaused)
            {
                DynaSpeedUnit.RequestData(MpuCommands.SetDynaLoad24BitReg, MpuActions.Write, (byte) 0, (byte) 0);
            }
            else
            {
                DynaSpeedUnit.RequestData(MpuCommands.SetDynaLoad24BitReg, MpuActions.Write, (byte) 0, (byte) 1);
            }

            _buttonTimer.Start();
        }

        #endregion Event Listeners

        #region Event Invocators

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnRequestingTableSending() {
            // No table request is raised while the heavy load is exceeded.
            if (DynaSpeedUnit.HeavyLoad && DynaSpeedUnit.HeavyLoadState == Common.DynaHeavyLoadStates.Exceeded)
                return;

            var handler = RequestingTableSending;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected virtual void OnDynaPauseModeChanged()
        {
            var handler = DynaPauseModeChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion Event Invocators
    }
}
