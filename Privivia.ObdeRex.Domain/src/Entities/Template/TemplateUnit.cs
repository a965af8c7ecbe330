/*
 * Holds one measuring slot of a test template: its display data, its link to a hardware unit and
 * sensor channel, and a text store of settings written as "key=value" pairs joined by '|'.
 * Assigning a sensor resolves the unit, copies the settings string onto the sensor and assigns
 * PreferredUnit. That setter subscribes to the unit's change events and pushes stored settings to
 * an online device: sample rate, pull-in speed, starter mode, sound option and volume. Unit events
 * and the async sample-rate toggle share the _settingSampleRate flag. Most user-facing setters
 * write a setting, persist the entity through the IoC data manager, then command the device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using Ceras;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Tools;
using Privivia.ObdeRex.Domain.Properties;
using NHibernate.Criterion;
using NHibernate.Linq;
using Timer = System.Timers.Timer;

namespace Privivia.ObdeRex.Domain.Entities.Template
{
    /// <summary>
    /// Marked serializable; the event fields, the volume timer and the cached event args are kept
    /// out of serialization so only the slot data and the settings string travel.
    /// </summary>
    [Serializable]
    public class TemplateUnit : ITemplateUnit
    {
        private IList<ISensor> _availableSensors;

        /// <summary>
        /// Key seperator for pairs in the string(Properties) - changed from ; for Json use.
        /// </summary>
        private const char KeySeparator = '|';

        /// <summary>
        /// Value seperator for Key/Value in the string(Properties)
        /// </summary>
        private const char ValueSeparator = '=';

        private string _name;
        private IUnitType _unitType;
        /// <summary>
        /// True only while ToggleSampleRate is waiting for the device; while it is set,
        /// UnitOnPropertyChanged stores the device's new rate as "Frequency" instead of forcing the
        /// stored rate back onto the device.
        /// </summary>
        private bool _settingSampleRate = false;
        private IUnit _preferredUnit;
        private ITemplate _template;
        private ITemplateUnit _combinedTempUnit;
        /// <summary>
        /// Used by PreferredSensor only when no PreferredUnit is set, so a slot can still show a
        /// sensor while its unit is absent.
        /// </summary>
        private ISensor _preferredOfflineSensor;
        private bool _canBeIgnored;
        private Position _position;
        /// <summary>
        /// Latest starter volume requested by SetStarterVolume(RoutedPropertyChangedEventArgs); the
        /// timer's Elapsed handler reads it when it fires.
        /// </summary>
        private double _volume;
        private bool _isPrimary;
        /// <summary>
        /// One-shot (AutoReset false), so each time it is started it calls the private
        /// SetStarterVolume once, 500 ms later, with whatever _volume holds at that moment.
        /// </summary>
        [NonSerialized] private Timer _volumeDelayTimer = new Timer(500) { AutoReset = false };

        [field: NonSerialized]
        public virtual event PropertyChangedEventHandler PropertyChanged;

        [field: NonSerialized]
        public virtual event SensorChangedEventHandler SensorChanged;

        public virtual int TemplateUnitId { get; set; }

        public virtual int Id => TemplateUnitId;

        public virtual int OldId { get; set; }

        public virtual int TypeId => UnitType.UnitTypeId;

        public virtual IUnitType UnitType
        {
            get => _unitType;

            set
            {
                _unitType = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UnitType)));
            }
        }

        public virtual ICombinedUnitType CombinedUnitType { get; set; }

        public virtual string UnitTypeName => UnitType.Name;

        public virtual string UnitTypeFullName => UnitType.FullName;

        public virtual Position Position
        {
            get => _position;
            set => _position = value;
        }

        public virtual string Name
        {
            get => _name;
            set
            {
                _name = value;

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public virtual string OptionalName { get; set; }

        public virtual bool CustomName { get; set; }

        public virtual int PreferredChannel { get; protected set; }

        /// <summary>
        /// The whole settings store as one string, for example "Frequency=200|CompNeg=True". It is
        /// private, so [Include] is what makes Ceras serialize it. All reads and writes go through
        /// SetProperty, GetProperty and GetProperties.
        /// </summary>
        [Include]
        private string Properties { get; set; }

        /// <summary>
        /// Excluded from Ceras serialization because it points at live hardware. The setter does
        /// more than store the value: it manages the event subscription, resets a detached sprint
        /// starter and pushes stored settings to an online device.
        /// </summary>
        [Exclude]
        public virtual IUnit PreferredUnit
        {
            get => _preferredUnit;
            set
            {
                
                // Re-assigning the same online unit only refreshes its settings and returns early,
                // so no second PropertyChanged handler is attached and no change notification is
                // raised.
                if (value != null && value == _preferredUnit && _preferredUnit.Status.HasFlag(UnitStatus.Online))
                {
                    UpdateUnitSampleRate();

                    UpdateDynaPullInSpeed();

                    UpdateStarterVolume();

                    return;
                }

                if (_preferredUnit != null && !ReferenceEquals(_preferredUnit, value))
                {
                    _preferredUnit.PropertyChanged -= UnitOnPropertyChanged;
                }

                if (value != null)
                {
                    // A new unit is watched only when CanAttachUnit is set, and Dispose clears
                    // that flag. AttachUnit can add the subscription later.
                    if (CanAttachUnit)
                    {
                        value.PropertyChanged -= UnitOnPropertyChanged;
                        value.PropertyChanged += UnitOnPropertyChanged;
                    }
                }
                    

                if (value == null)
                {
                    // When a sprint starter is detached, it gets its stored volume back and a
                    // setup with mode None before the reference is dropped.
                    if (_preferredUnit is StartSprintUnit currentUnit)
                    {
                        if (double.TryParse(GetProperty("StarterVolume"), out var volume))
                        {
                            currentUnit.Volume = volume;
                        }
                        currentUnit.SendSetup(SprintStarterMode.None);
                    }
                }

                _preferredUnit = value;

                // Settings are pushed only to an online unit; an offline unit is stored without
                // being touched.
                if (value != null && value.Status.HasFlag(UnitStatus.Online))
                {
                    UpdateUnitSampleRate();
                    UpdateDynaPullInSpeed();

                    if (value is StartSprintUnit newUnit)
                    {
                        // restore mode....
                        string param = GetProperty("StarterMode");
                        // StarterMode is stored as the enum's integer. SendSetup is then called
                        // with None, while the restored mode stays in newUnit.Mode.
                        if (!param.IsNullOrEmpty() && int.TryParse(param, out int mode))
                        {
                            newUnit.Mode = (SprintStarterMode)mode;
                            newUnit.SendSetup(SprintStarterMode.None);    // set mode
                        }

                        //restore sound option
                        param = GetProperty("SoundOption");
                        if (!param.IsNullOrEmpty() && int.TryParse(param, out int option))
                        {
                            // The stored option is scaled by ten before it reaches the unit: a
                            // stored "3" becomes a SoundOption of 30.
                            newUnit.SoundOption = option * 10;
                        }

                    }
                }

                // CallerMemberName fills in "PreferredUnit" here.
                NotifyOnPropertyChanged();
            }
        }

        /// <summary>
        /// True only when a template exists and its test condition is one of the five listed codes;
        /// every other condition, and a slot with no template, gives false.
        /// </summary>
        public virtual bool IsLinkable
        {
            get
            {
                if (Template == null)
                {
                    return false;
                }

                switch (Template.Condition.TestConditionId)
                {
                    case TestConditionCode.Sst:
                    case TestConditionCode.Lfv:
                    case TestConditionCode.Rus:
                    case TestConditionCode.Res:
                    case TestConditionCode.Ovr:
                        return true;
                    default:
                        return false;
                }

            }
        }

        public virtual IMuscle Muscle { get; set; }

        public virtual BodySide Side { get; set; }

        public virtual bool System { get; set; }

        private int _color { get; set; }

        /// <summary>
        /// Excluded from Ceras; the colour travels in the _color backing property instead.
        /// </summary>
        [Exclude]
        public virtual int Color
        {
            get => _color;
            // Each assignment is copied to the current sensor and persisted at once. UpdateColor
            // changes only the backing value, with no persistence and no sensor update.
            set
            {
                _color = value;

                if (PreferredSensor != null)
                {
                    PreferredSensor.Color = value;
                }

                IoC.Get<IAppDataManager>().Persist(this);
            }
                
        }

        public virtual IList<IDataGraph> VisiblePanels { get; set; }

        public virtual bool PartialUnit { get; set; }

        public virtual bool CombinedUnit { get; protected set; }

        public virtual CalculationIds CalculationId { get; set; }

        public virtual bool IsStepDetection { get; set; }

        public virtual bool IsStartTrigger { get; set; }

        public virtual bool IsVisible { get; set; }

        /// <summary>
        /// Resolved on every read and never stored, so it follows the unit's current sensor list.
        /// </summary>
        [Exclude]
        public virtual ISensor PreferredSensor
        {
            get
            {
                // The sensor comes from the unit at PreferredChannel when that index is in range.
                // Example: with two sensors, channel 1 returns Sensors[1], while channel 2 fails
                // the check (2 <= 1) and the getter returns null.
                if (PreferredUnit != null && PreferredUnit.Sensors.Any() && PreferredChannel <= PreferredUnit.Sensors.Count - 1)

                {
                    return PreferredUnit.Sensors[PreferredChannel];
                }

                if (PreferredUnit == null && _preferredOfflineSensor != null)
                {
                    return _preferredOfflineSensor;
                }

                return null;
            }

            set
            {
                // Clearing: a laser sensor is powered off, listeners get the old sensor, and
                // assigning null to PreferredUnit runs that setter's cleanup path.
                if (value == null)
                {
                    if (PreferredUnit != null)
                    {
                        (PreferredSensor as LaserSensor)?.PowerOff();
                    }

                    OnSensorChanged(new SensorChangedEventArgs { OldSensor = PreferredSensor, NewSensor = value });

                    PreferredUnit = null;

                    NotifyOnPropertyChanged(nameof(PreferredSensor));
                    NotifyOnPropertyChanged(nameof(SensorAssigned));
                    return;
                }

                // Raised before any state changes, so OldSensor still resolves to the sensor being
                // replaced.
                OnSensorChanged(new SensorChangedEventArgs { OldSensor = PreferredSensor, NewSensor = value });

                PreferredChannel = value.Channel;
                // The sensor receives the settings string as it is now. Later SetProperty calls do
                // not reach it until UpdateSensorsProperties copies the string again.
                value.Properties = Properties;
                value.TuLinkId = TemplateUnitId;
                // Assigning the unit is what subscribes to it and applies the stored sample rate
                // and other settings.
                PreferredUnit = value.Unit;


                switch (value)
                {
                    case ForceSensor forceSensor:
                        // The stored force direction is applied per sensor type. ForceSensor: a
                        // missing or unreadable "CompNeg" gives true (the negated TryParse is
                        // true), otherwise the parsed value. ForcePlateSensor: a missing value
                        // gives false, "True" gives true.
                        forceSensor.CompressionNegative = !bool.TryParse(GetProperty("CompNeg"), out var val) | val;
                            break;
                    case ForcePlateSensor forcePlateSensor:
                        forcePlateSensor.CompressionNegative = bool.TryParse(GetProperty("CompNeg"), out var val1) & val1;
                        break;
                    case LaserSensor laserSensor:
                        laserSensor.PowerOn();
                        break;
                }

                NotifyOnPropertyChanged(nameof(PreferredSensor));
                NotifyOnPropertyChanged(nameof(SensorAssigned));
            }
        }

        [Exclude]
        public virtual IList<ISensor> AvailableSensors
        {
            get => _availableSensors;
            set
            {
                _availableSensors = value;
                PropertyChanged?.Invoke(this, AvailableSensorsPropertyChangedEventArgs);
            }
        }

        /// <summary>
        /// One shared event-args instance for every AvailableSensors notification, so no new args
        /// object is created per change.
        /// </summary>
        [NonSerialized]
        private static readonly PropertyChangedEventArgs AvailableSensorsPropertyChangedEventArgs = new PropertyChangedEventArgs(nameof(AvailableSensors));
    
        public virtual IList<ITemplateUnit> TemplateUnits { get; set; }

        public virtual ITemplate Template
        {
            get => _template;
            set => _template = value;
        }

        public virtual ITemplateUnit CombinedTempUnit
        {
            get => _combinedTempUnit;
            set => _combinedTempUnit = value;
        }

        public virtual bool TimestampAdjusted { get; set; }

        public virtual int UnitTypeMseId => UnitType.MseId;

        public virtual int UnitTypeMbId => UnitType.MainboardId;

        public virtual int CombinedUnitTypeId => 0;

        public virtual string[] DataDescription => UnitType.DataDescription;

        public virtual bool IsPrimary
        {
            get => _isPrimary;
            set => _isPrimary = value;
        }

        public virtual bool ThePartOfCombinedUnit => CombinedTempUnit != null;

        public virtual BodySide CombinedUnitSide => CombinedTempUnit != null ? CombinedTempUnit.Side : BodySide.Na;

        /// <summary>
        /// Returns a new empty list on every read.
        /// </summary>
        public virtual List<byte> SensorsDataAvailable => new List<byte>();

        /// <summary>
        /// The effective value depends on the template. With no template, or for a primary slot,
        /// the stored flag is returned. A non-primary slot can be ignored unless the template has
        /// ExtraSensorsMandatory.
        /// </summary>
        public virtual bool CanBeIgnored
        {
            get
            {
                if (Template == null)
                {
                    return _canBeIgnored;
                }

                if (!IsPrimary)
                {
                    if (Template.ExtraSensorsMandatory)
                    {
                        return false;
                    }

                    return true;
                }
                return _canBeIgnored;
            }
            set => _canBeIgnored = value;
        }

        public virtual bool PrimaryIsHidden { get; set; }

        public virtual bool CanAttachUnit { get; set; }

        public virtual bool DataFullyTransferred { get; set; }

        public virtual long ImpExpLinkId { get; set; }

        /// <summary>
        /// True only when a sensor resolves and its unit reports the Online status flag.
        /// </summary>
        public virtual bool SensorAssigned
        {
            get
            {
                if (PreferredSensor != null && PreferredUnit != null && PreferredUnit.Status.HasFlag(UnitStatus.Online))
                {
                    return true;
                }
                return false;
            }
        }

        public virtual TestConditionCode TestCondition { get; set; }

        /// <summary>
        /// New slots start with empty settings, a bindable sensor list (so bound views see
        /// changes), no body side, custom naming and visible.
        /// </summary>
        public TemplateUnit()
        {
            AvailableSensors = new BindableCollection<ISensor>();

            Properties = string.Empty;
            VisiblePanels = new List<IDataGraph>();
            CustomName = true;
            Side = BodySide.Na;
            CombinedUnit = false;
            IsVisible = true;
             
            // The volume timer is wired once here. Each expiry sends the latest _volume to the
            // starter and stores it.
            _volumeDelayTimer.Elapsed += (sender, args) =>
                {
                    SetStarterVolume(_volume);
                };
        }

        public virtual void ClearProperties()
        {
             Properties = null;
        }

        /// <summary>
        /// Adds or replaces one pair in place. Example: Properties "A=1|B=2" and
        /// SetProperty("A","5"): keyIndex 0, valIndex is one past the first '=' (2), stopIndex is
        /// the first '|' (3), one character is removed and "5" inserted, giving "A=5|B=2".
        /// </summary>
        public virtual void SetProperty(string key, string value)
        {
            string keySep = KeySeparator.ToString(CultureInfo.InvariantCulture);
            string valSep = ValueSeparator.ToString(CultureInfo.InvariantCulture);

            // An empty or null store gets no leading separator, so the first pair is written as
            // "key=value" rather than "|key=value".
            if (string.IsNullOrEmpty(Properties))
            {
                Properties = string.Empty;
                keySep = string.Empty;
            }

            var keyIndex = (keySep + Properties).IndexOf(keySep + key + valSep, StringComparison.CurrentCultureIgnoreCase);
            if (keyIndex == -1) //Add
            {
                Properties += $"{keySep}{key}{valSep}{value}";
            }
            else // Change
            {

                var valIndex = Properties.IndexOf(valSep, keyIndex, StringComparison.CurrentCulture) + 1;
                var stopIndex = Properties.IndexOf(keySep, keyIndex, StringComparison.CurrentCulture);

                // With no '|' after the key, the value runs to the end of the string.
                if (stopIndex == -1)
                {
                    stopIndex = Properties.Length;
                }

                Properties = Properties.Remove(valIndex, stopIndex - valIndex);
                Properties = Properties.Insert(valIndex, value);

            }

            // The notification names the private Properties member.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Properties)));
        }

        public virtual void Save()
        {
            IoC.Get<IAppDataManager>().Persist(this);
        }

        /// <summary>
        /// Builds a dictionary from the store. Pieces without '=' are skipped and the first
        /// occurrence of a key wins, so "A=1|A=2" gives A=1. Only the text between the first and
        /// second '=' is kept as the value.
        /// </summary>
        public virtual Dictionary<string, string> GetProperties()
        {
            var props = new Dictionary<string, string>();
            foreach (string keyvalue in (Properties ?? string.Empty).Split(KeySeparator))
            {
                var pair = keyvalue.Split(ValueSeparator);
                if (pair.Length <= 1)
                {
                    continue;
                }

                var key = pair[0];
                var val = pair[1];
                if (props.ContainsKey(key))
                {
                    continue;
                }

                props.Add(key, val);
            }

            return props;
        }

        /// <summary>
        /// Looks a key up case-insensitively and returns the first match. A missing key and an
        /// empty store both give an empty string, so callers test with IsNullOrEmpty or TryParse
        /// rather than for null.
        /// </summary>
        public virtual string GetProperty(string key)
        {
            if (string.IsNullOrEmpty(Properties))
            {
                return "";
            }

            // A store that still uses ';' between pairs is rewritten to '|' here, and the rewrite
            // stays in Properties.
            if (Properties.Contains(";"))
            {
                Properties = Properties.Replace(";", KeySeparator.ToString());
            }

            foreach (var pair in Properties.Split(KeySeparator)
                .Select(kvp => kvp.Split(ValueSeparator))
                .Where(pair => pair.Length > 1 && pair[0].ToLower() == key.ToLower()))
            {
                return pair[1];
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns null for a null template; otherwise it returns a detached copy bound to the
        /// given template.
        /// </summary>
        public virtual ITemplateUnit Copy(ITemplate template)
        {
            if (template == null)
            {
                return null;
            }

            var tU = Copy();
            tU.Template = template;

            return tU;
        }

        /// <summary>
        /// Copies configuration only: unit, sensor, muscle, template, panels and position are not
        /// carried over. OldId keeps the first ancestor: a slot with Id 42 and OldId 0 gives a copy
        /// with OldId 42, and copies of that copy keep 42.
        /// </summary>
        private ITemplateUnit Copy()
        {
            return new TemplateUnit
            {
                OldId = OldId == 0 ? Id : OldId,
                _color = Color,
                Name = _name,
                CustomName = CustomName,
                OptionalName = OptionalName,
                PreferredChannel = PreferredChannel,
                IsPrimary = IsPrimary,
                IsVisible = IsVisible,
                IsStartTrigger = IsStartTrigger,
                IsStepDetection = IsStepDetection,
                Properties = Properties,
                UnitType = UnitType,
                Side = Side,
                ImpExpLinkId = ImpExpLinkId,
                CanBeIgnored = CanBeIgnored,
                PrimaryIsHidden = PrimaryIsHidden,
                TestCondition = TestCondition
            };
        }

        /// <summary>
        /// Only a CombinedTemplateUnit is accepted; any other argument gives null. The copy becomes
        /// a partial member of that combined unit.
        /// </summary>
        public virtual ITemplateUnit Copy(ITemplateUnit templateUnit)
        {
            if (!(templateUnit is CombinedTemplateUnit))
            {
                return null;
            }

            var tU = Copy();
            tU.CombinedTempUnit = templateUnit;
            tU.PartialUnit = true;

            return tU;
        }

        /// <summary>
        /// Sets only the backing value, skipping the sensor update and persistence that the Color
        /// setter performs.
        /// </summary>
        public virtual void UpdateColor(int color)
        {
            _color = color;
        }

        /// <summary>
        /// Pushes the stored "Frequency" to the unit, for unit types with MseId 2, 3 or 14 only. A
        /// missing value is first stored as 200 and persisted, and the call returns without
        /// touching the device.
        /// </summary>
        private void UpdateUnitSampleRate()
        {
            if (_preferredUnit == null)
            {
                return;
            }

            if (UnitType.MseId != Constants.MSE_FCS_01 && UnitType.MseId != Constants.MSE_FPL_01 && UnitType.MseId != Constants.MSE_FCW_01)
            {
                return;
            }

            if (GetProperty("Frequency").IsNullOrEmpty())
            {
                SetProperty("Frequency", 200.ToString());
                IoC.Get<IAppDataManager>().Persist(this);
                return;
            }

            if (!int.TryParse(GetProperty("Frequency"), out var freq))
            {
                return;
            }

            TestConditionCode condition;

            // A partial unit takes its test condition from the combined unit's template, because
            // its own Template may not be set.
            condition = PartialUnit ? CombinedTempUnit.Template.Condition.TestConditionId : Template.Condition.TestConditionId;

            // Under Pso or Psc the rate sent is always 200. Example: a stored 1000 under Psc is
            // sent as 200, while the stored text stays "1000".
            if (condition == TestConditionCode.Pso || (condition == TestConditionCode.Psc && freq != 200))
            {
                freq = 200;
            }

            // No command is sent when the device already runs at the target rate, so repeated
            // status events cause no device traffic.
            if (freq == _preferredUnit.SampleRate)
            {
                return;
            }

            try
            {
                // Any exception from the device call is caught and dropped, so the PreferredUnit
                // setter and the event handler carry on.
                _preferredUnit?.SetSampleRate(freq);
                
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        /// <summary>
        /// Handles only Status, SampleRate and Connected changes from the subscribed unit.
        /// </summary>
        private void UnitOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IUnit.Status) &&
               e.PropertyName != nameof(IUnit.SampleRate) &&
               e.PropertyName != nameof(IUnit.Connected))
            {
                return;
            }

            var unit = (IUnit)sender;

            // A wired unit that has lost its connection, or a wireless unit whose status flags are
            // exactly Offline, has its sensors taken out of AvailableSensors.
            if ((!unit.Connected && !unit.IsWireless) || (unit.IsWireless && unit.Status.Flags == UnitStatus.Offline))
            {
                foreach (var sen in unit.Sensors)
                {
                    if (AvailableSensors.Contains(sen))
                    {
                        AvailableSensors.Remove(sen);
                    }
                }
            }

            if (unit.UnitType.MseId == Constants.MSE_FPL_01 || unit.UnitType.MseId == Constants.MSE_FCS_01 || unit.UnitType.MseId == Constants.MSE_FCW_01)
            {
                // During a toggle, the rate the device reports is stored and persisted, and the
                // flag is cleared. Outside a toggle, the stored rate is pushed back to the device.
                if (_settingSampleRate)
                {
                    SetProperty("Frequency", unit.SampleRate.ToString());
                    IoC.Get<IAppDataManager>().Persist(this);
                    _settingSampleRate = false;
                }
                else
                {
                    UpdateUnitSampleRate();
                }
            }
        }

        /// <summary>
        /// Removing before adding keeps exactly one subscription, because removing a handler that
        /// was never added does nothing.
        /// </summary>
        /// <summary>
        /// A single unit's sensors come with the unit (PreferredUnit.Sensors), so there is
        /// nothing to build here.
        /// </summary>
        public virtual void CreateSensor()
        {
        }

        public virtual void AttachUnit()
        {
            if (_preferredUnit != null)
            {
                _preferredUnit.PropertyChanged -= UnitOnPropertyChanged;
                _preferredUnit.PropertyChanged += UnitOnPropertyChanged;
            }
        }

        /// <summary>
        /// Switches the device's sample rate and keeps the stored frequency and sibling partial
        /// units in line with it. _settingSampleRate blocks overlapping toggles and makes
        /// UnitOnPropertyChanged record the new rate.
        /// </summary>
        public virtual async Task ToggleSampleRate()
        {
            if (_preferredUnit == null)
            {
                return;
            }

            if (_settingSampleRate)
            {
                return;
            }

            if (UnitType.MseId != Constants.MSE_FPL_01 && UnitType.MseId != Constants.MSE_FCS_01 && UnitType.MseId != Constants.MSE_FCW_01)
            {
                return;
            }

            switch (UnitType.MseId)
            {
                case 3:
                {
                    _settingSampleRate = true;
                    try
                    {
                        // The rate before the toggle is kept as the reference for detecting the
                        // change and for choosing which siblings to toggle.
                        var sampleRate = _preferredUnit.SampleRate;

                        ((ForcePlateUnit)_preferredUnit).ToggleSampleRate();
                        // Await timer...
                        await Task.Delay(150);

                        // In case of unit is online and partial unit with CombinedTempUnit ....
                        if (PartialUnit && CombinedTempUnit != null)
                        {
                            // Create a timeout...2 secs
                            var timer = new Timer(2000) { AutoReset = false };
                            // For partial units, the rate is polled every 50 ms until it differs
                            // from the old one or the two-second one-shot timer stops.
                            timer.Start();

                            // Wait for sample rate has been changed or timeout occured
                            while (_preferredUnit?.SampleRate == sampleRate && timer.Enabled)
                            {
                                // Run async to release the main thread
                                await Task.Delay(50);
                            }

                            // Return if no change in sample rate.
                            if (sampleRate == _preferredUnit?.SampleRate)
                            {
                                _settingSampleRate = false;
                                return;
                            }

                            // Update all partial units..

                            foreach (var tUnit in CombinedTempUnit.TemplateUnits.Where(t => t.PreferredUnit != null && !ReferenceEquals(t.PreferredUnit, _preferredUnit)).ToList().Where(tUnit => tUnit.PreferredUnit.SampleRate == sampleRate))
                            {
                                ((TemplateUnit)tUnit).ToggleSampleRate();
                            }
                            // Only siblings on a different physical unit that still run at the old
                            // rate are toggled, so units already switched are not switched back.
                            // This break leaves the switch; the finally block still clears the
                            // flag.
                            break;
                        }
                    }
                    finally
                    {
                        _settingSampleRate = false;
                    }

                    break;
                }

                case 2:
                case 14:
                {
                    // The unit's own mainboard id is preferred over the template type's. Mainboard
                    // 10 does nothing, and any id other than 10 or 20 also falls through with no
                    // action.
                    var mainboardId = _preferredUnit?.UnitType.MainboardId ?? UnitType.MainboardId;
                    switch (mainboardId)
                    {
                        case 10:
                            break;
                        case 20:
                            _settingSampleRate = true;
                            try
                            {
                                var sampleRate = _preferredUnit.SampleRate;

                                // Toggle the samplerate.. with a delay of 150 ms
                                ((ForceUnit)_preferredUnit).ToggleSampleRate();
                                // Same sequence as the force-plate branch above, but through
                                // ForceUnit.
                                await Task.Delay(150);

                                // In case of unit is online and partial unit with CombinedTempUnit ....
                                if (PartialUnit && CombinedTempUnit != null)
                                {
                                    // Create a timeout...2 secs
                                    var timer = new Timer(2000) { AutoReset = false };

                                    timer.Start();

                                    // Check if sample rate has changed IN TIME....
                                    // Wait for sample rate has been changed or timeout occured
                                    while (_preferredUnit?.SampleRate == sampleRate && timer.Enabled)
                                    {
                                        // Run async to release the main thread
                                        await Task.Delay(50);
                                    }

                                    // Return if no change in sample rate.
                                    if (sampleRate == _preferredUnit?.SampleRate)
                                    {
                                        _settingSampleRate = false;
                                        return;
                                    }

                                    // Update all partial units..

                                    foreach (var tUnit in CombinedTempUnit.TemplateUnits.Where(t => t.PreferredUnit != null && !ReferenceEquals(t.PreferredUnit, _preferredUnit)).ToList().Where(tUnit => tUnit.PreferredUnit.SampleRate == sampleRate))
                                    {
                                        ((TemplateUnit)tUnit).ToggleSampleRate();
                                    }

                                    break;
                                }
                            }
                            finally
                            {
                                _settingSampleRate = false;
                            }

                            break;
                    }

                    break;
                }
            }

            return;
        }

        /// <summary>
        /// Sets the laser distance offset and saves it to properties.
        /// </summary>
        /// <param name="offset"></param>
        public virtual void SetLaserDistanceOffset(string offset)
        {
            // Either decimal mark is accepted by turning ',' into '.' before an invariant parse.
            // AllowDecimalPoint permits no sign, so "-0.5" fails to parse and nothing changes.
            offset = offset.Replace(',', '.');

            if (float.TryParse(offset, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture,
                out float offsetValue))
            {
                var converter = new DistanceConverter();

                // ConvertBack turns the typed value back from the DistanceConverter display form
                // before it is stored.
                offsetValue = (float)converter.ConvertBack(offsetValue, null, null, CultureInfo.InvariantCulture);

                SetProperty("LsrDistOfst", offsetValue.ToString(CultureInfo.InvariantCulture));
                IoC.Get<IAppDataManager>().Persist(this);
                if (PreferredSensor != null)
                {
                    if (PreferredSensor is LaserSensor)
                    {
                        // The laser gets the converted value times 1000, truncated to an int: 0.25
                        // becomes 250.
                        int val = (int)(offsetValue * 1000);
                        (PreferredSensor as LaserSensor)?.SetOffset(val);
                    }
                }
            }
        }

        /// <summary>
        /// Set laser sensor auto offset. Gets from device - saves to properties
        /// </summary>
        /// <param name="tb"></param>
        public virtual void SetLaserAutoOffset(TextBox tb)
        {
            // The sensor's SetOffset() result is divided by 1000 and stored, so a device value of
            // 1234 is stored as "1.234". The text box shows it converted for display, rounded to
            // two decimals.
            if (PreferredSensor is LaserSensor psensor)
            {
                var offset = psensor.SetOffset() / 1000f;

                SetProperty("LsrDistOfst", offset.ToString(CultureInfo.InvariantCulture));
                IoC.Get<IAppDataManager>().Persist(this);

                var converter = new DistanceConverter();
                offset = (float)converter.Convert(offset, null, null, CultureInfo.InvariantCulture);

                tb.Text = offset.ToString("0.00", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Sets Dynaved Pull in START POSITION...
        /// </summary>
        /// <param name="value"></param>
        public virtual void SetDynaspeedPullinStartPosition(float value)
        {
            // Sends the start position as a device command only; nothing is written to the
            // settings.
            if (PreferredUnit != null && PreferredUnit is DynaSpeedUnit)
            {
                ((DynaSpeedUnit) PreferredUnit).RequestData(MpuCommands.Command58, MpuActions.Action14, new object[] { value });
            }
        }


        /// <summary>
        /// Set the pullin speed in Dynaspeed unit
        /// </summary>
        /// <param name="e"></param>
        public virtual void SetDynaPullInSpeed(RoutedPropertyChangedEventArgs<double> e)
        {
            var val = e.NewValue;
            if (PreferredUnit != null && PreferredUnit is DynaSpeedUnit)
            {
                // The speed is applied and stored only while the unit is paused; a change at any
                // other time is dropped without being saved.
                if (!((DynaSpeedUnit) PreferredUnit).DynaStatus.Paused) return;
                    var value = (float) val;
                ((DynaSpeedUnit) PreferredUnit).SetPullInSpeed(value);

                SetProperty("PullInSpeed", value.ToString(CultureInfo.InvariantCulture));
                IoC.Get<IAppDataManager>().Persist(this);
            }

        }

        /// <summary>
        /// Runs when an online unit is assigned or re-assigned; it calls GetPullInSpeed on the unit
        /// and does not push the stored "PullInSpeed".
        /// </summary>
        private void UpdateDynaPullInSpeed()
        {
            if (PreferredUnit == null)
            {
                return;
            }

            if (!(PreferredUnit is DynaSpeedUnit unit))
            {
                return;
            }

            unit.GetPullInSpeed();
        }

        /// <summary>
        /// Flips the compression sign on a force or force-plate sensor and writes "True" or "False"
        /// to "CompNeg", which the PreferredSensor setter parses back on the next assignment. The
        /// setting is not persisted here.
        /// </summary>
        public virtual void ToggleForceDirection()
        {
            if (PreferredSensor != null)
            {
                switch (PreferredSensor)
                {
                    case ForceSensor forceSensor:
                        {
                            var value = !forceSensor.CompressionNegative;
                            SetProperty("CompNeg", value.ToString());
                            forceSensor.CompressionNegative = value;
                            break;
                        }
                    case ForcePlateSensor forcePlateSensor:
                        {
                            var value = !forcePlateSensor.CompressionNegative;
                            SetProperty("CompNeg", value.ToString());
                            forcePlateSensor.CompressionNegative = value;
                            break;
                        }
                    }
            }
        }

        /// <summary>
        /// Reapplies the stored "StarterVolume" to an attached sprint starter; an unreadable or
        /// missing value leaves the unit's volume unchanged.
        /// </summary>
        private void UpdateStarterVolume()
        {
            if (PreferredUnit is StartSprintUnit unit)
            {
                // restore volume...
                if (double.TryParse(GetProperty("StarterVolume"), out var volume))
                {
                    unit.Volume = volume;
                }
            }
        }

        /// <summary>
        /// Set Starter OYM volume...
        /// </summary>
        /// <param name="e"></param>
        public virtual void SetStarterVolume(RoutedPropertyChangedEventArgs<double> e)
        {
            // Only the value is recorded here; the timer's Elapsed handler sends it to the unit
            // and persists it.
            var val = e.NewValue;
            _volume = val;
            _volumeDelayTimer.Reset();
        }

        /// <summary>
        /// Runs on the timer thread. The volume is sent with the unit's current mode, then stored
        /// with invariant formatting and persisted.
        /// </summary>
        private void SetStarterVolume(double volume)
        {
            if (PreferredUnit is StartSprintUnit unit)
            {
                unit.Volume = volume;
                unit.SendSetup(unit.CurrentMode);    // set volume

                SetProperty("StarterVolume", volume.ToString(CultureInfo.InvariantCulture));
                IoC.Get<IAppDataManager>().Persist(this);
            }
        }

        /// <summary>
        /// Set Starter OYM repeat time...
        /// </summary>
        /// <param name="time"></param>
        public virtual void SetStarterOymRepeatTime(int time)
        {
            // Applies the repeat time with the current mode, then stores it under "OumRepeatTime"
            // and persists it.
            if (PreferredUnit is StartSprintUnit unit)
            {
                unit.OymRepeatTime = time;
                unit.SendSetup(unit.CurrentMode);    // set time
                
                SetProperty("OumRepeatTime", time.ToString(CultureInfo.InvariantCulture));
                IoC.Get<IAppDataManager>().Persist(this);
            }
        }

        /// <summary>
        /// Detaches from the unit, blocks later automatic subscriptions by clearing CanAttachUnit,
        /// and empties the sensor list. The unit reference itself is kept.
        /// </summary>
        public virtual void Dispose()
        {
            if (_preferredUnit != null)
            {
                _preferredUnit.PropertyChanged -= UnitOnPropertyChanged;
            }

            CanAttachUnit = false;

            AvailableSensors?.Clear();
        }

        /// <summary>
        /// Non-EMG slots (MseId other than 5) always count as normalized. For EMG, a normalization
        /// newer than 1440 minutes is required. Example: one recorded 25 hours ago is 1500 minutes
        /// old and gives false.
        /// </summary>
        public virtual bool IsEmgNormalized(IPerson person)
        {
            var result = true;
            if (UnitType.MseId != Constants.MSE_EMG_01)
            {
                return true;
            }

            if (person == null)
            {
                return false;
            }

            IEmgNormalization norm;

            LoadMissingCustomMuscle();

            // A "Custom" muscle is matched by the slot's Name, other muscles by muscle reference.
            // In both cases the entry with the latest DateAndTime is used.
            if (Muscle.Name.Equals("Custom"))
            {
                norm = person.Normalizations.Where(t => t.MuscleName == Name).OrderBy(t => t.DateAndTime)
                    .LastOrDefault();
            }
            else
            {
                norm = person.Normalizations.Where(t => t.Muscle == Muscle).OrderBy(t => t.DateAndTime).LastOrDefault();
            }

            if (norm != null)
            {
                if ((DateTime.Now - norm.DateAndTime).TotalMinutes > 1440)
                {
                    result = false;
                }
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// A custom-named slot without muscle data is given muscle 101, loaded in a short-lived
        /// NHibernate session.
        /// </summary>
        private void LoadMissingCustomMuscle()
        {
            if (CustomName && Muscle == null) //Get muscle from core session if Muscle info is unavailable.
            {
                using (var session = NHibernateHelper.GetSession())
                {
                    var muscle = session.CreateCriteria<Muscle>()
                        .Add(Restrictions.Eq("MuscleId", 101))
                        .UniqueResult<Muscle>();

                    Muscle = muscle;
                }
            }
        }

        /// <summary>
        /// Gets emg normalization for the test unit - checks age of normalization if time is true...
        /// <param name="checkDate">Set to TRUE to check age of testresult...</param>
        /// </summary>
        /// <returns></returns>
        public virtual IEmgNormalization GetEmgNormalization(IPerson person, bool checkDate = true)
        {
            if (UnitType.MseId != Constants.MSE_EMG_01)
            {
                return null;
            }

            if (person == null)
            {
                return null;
            }

            IEmgNormalization norm;

            LoadMissingCustomMuscle();

            if (Muscle.Name.Equals("Custom"))
            {
                norm = person.Normalizations.Where(t => t.MuscleName == Name).OrderBy(t => t.DateAndTime)
                    .LastOrDefault();
            }
            else
            {
                norm = person.Normalizations.Where(t => t.Muscle == Muscle).OrderBy(t => t.DateAndTime).LastOrDefault();
            }

            if (norm != null && checkDate == true)
            {
                if ((DateTime.Now - norm.DateAndTime).TotalMinutes > 1440)
                {
                    return null;
                }
                
            }

            return norm;
        }

        /// <summary>
        /// Returns every normalization for this muscle, or for the slot's Name when the muscle is
        /// "Custom", unsorted. Non-EMG slots and a null person give null rather than an empty list.
        /// </summary>
        public virtual List<IEmgNormalization> GetEmgNormalizations(IPerson person)
        {
            if (UnitType.MseId != Constants.MSE_EMG_01)
            {
                return null;
            }

            if (person == null)
            {
                return null;
            }

            List<IEmgNormalization> norms;

            if (Muscle.Name.Equals("Custom"))
            {
                norms = person.Normalizations.Where(t => t.MuscleName == Name).ToList();
            }
            else
            {
                norms = person.Normalizations.Where(t => t.Muscle == Muscle).ToList();
            }

            return norms;
        }

        /// <summary>
        /// Stores the sensor that PreferredSensor returns while no unit is set; the unit, channel
        /// and settings are left alone.
        /// </summary>
        public virtual void AssignOfflineSensor(ISensor sensor)
        {
            _preferredOfflineSensor = sensor;
        }

        /// <summary>
        /// Copies the current settings string onto the sensor again; the sensor keeps its own
        /// reference from assignment, so later SetProperty changes reach it only through this call.
        /// </summary>
        public virtual void UpdateSensorsProperties()
        {
            if (PreferredSensor != null)
            {
                PreferredSensor.Properties = Properties;
            }
        }

        /// <summary>
        /// Raises SensorChanged; the PreferredSensor setter calls it before it changes any state.
        /// </summary>
        private protected virtual void OnSensorChanged(SensorChangedEventArgs eventArgs)
        {
            SensorChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no name is passed.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this,  new PropertyChangedEventArgs(propertyName));
        }
    }
}
