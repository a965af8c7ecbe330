/*
 * Holds one test template: scalar settings, a key=value property string, plain and combined sensor
 * units, noise levels, media, manual properties and group memberships, and raises PropertyChanged
 * so bound views refresh. The Properties string is the shared store behind SetProperty,
 * GetProperty and RemoveProperty, and behind the typed readers for the Dyna flags, start mode,
 * photocell distances and markers. Copy builds a detached template with copied children, can
 * rename it until the name is unique, and can persist it with its non-system groups through
 * SaveTheCopy. Clone makes a shallow duplicate, and UndoChanges restores values from another
 * template. AdminMode decides how Editable behaves and whether StandardId can change on system
 * templates.
 */
namespace Privivia.ObdeRex.Domain.Entities.Template
{
    using System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel;
    using global::System.Globalization;
    using global::System.Linq;
    using global::System.Text.RegularExpressions;
    using Caliburn.Micro;
    using Castle.Core.Logging;
    using Privivia.ObdeRex.Domain.Entities.Common;
    using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
    using Privivia.ObdeRex.Domain.Entities.Converters;
    using Privivia.ObdeRex.Domain.Entities.Enums;
    using Privivia.ObdeRex.Domain.Entities.Shared;
    using Privivia.ObdeRex.Domain.Entities.Tests;
    using Privivia.ObdeRex.Domain.Interfaces.Common;
    using Privivia.ObdeRex.Domain.Interfaces.Instructions;
    using Privivia.ObdeRex.Domain.Interfaces.Repository;
    using Privivia.ObdeRex.Domain.Interfaces.System;
    using Privivia.ObdeRex.Domain.Interfaces.Template;
    using Privivia.ObdeRex.Domain.Interfaces.Tests;
    using Privivia.ObdeRex.Domain.Services.Tools;
    using Privivia.ObdeRex.ViewModels.Test;

    /// <summary>
    /// Computed list members such as UnitTypes, GuiUnitTypes, VisiblePanels, ManualConditions and
    /// ManualScores build a new list on every read, so changing the returned list never changes the
    /// template itself.
    /// </summary>
    [Serializable]
    public class Template : ITemplate, INotifyPropertyChanged, IExportable
    {
        /// <summary>
        /// Chains to the parameterless constructor first, so every collection exists before
        /// TemplateId is set. A TemplateId of 0 makes the PrimaryUnitType setter do nothing and
        /// makes Removable false.
        /// </summary>
        public Template(int templateId = 0) : this()
        {
            TemplateId = templateId;
        }

        public Template()
        {
            _unitTypes = new List<ITemplateUnit>();
            NoiseLevels = new List<INoiseLevel>();
            ManualConditions = new List<ManualTestProperty>();
            ManualScores = new List<ManualTestProperty>();
            CombinedUnitTypes = new List<ITemplateUnit>();
            MediaCollection = new List<IMedia>();
            TemplateGroups = new List<ITemplateGroup>();
            UnitsToDelete = new List<ITemplateUnit>();
            PropertiesOfInterest = new List<PropertyOfInterest>();
            DstPositions = new List<DstPosition>();
            ManualProperties = new List<ManualTestProperty>();
        }

        /// <summary>
        /// NonSerialized keeps subscribers out of serialized copies. Handlers are raised only
        /// through NotifyOfPropertyChange.
        /// </summary>
        [field: NonSerialized]
        public virtual event PropertyChangedEventHandler PropertyChanged;

        #region Constants

        /// <summary>
        /// Separators of the Properties store, which holds entries written as key=value and joined
        /// by '|', for example 'A=1|B=2'.
        /// </summary>
        private const char KeySeparator = '|';
        private const char ValueSeparator = '=';

        #endregion Constants

        /// <summary>
        /// Used by StartModeString to turn an enum name into spaced words. Pattern whitespace is
        /// ignored, so the three alternatives mark three places: before the last capital of a
        /// capital run that is followed by a lower-case letter, before any capital that follows a
        /// non-capital, and after a letter that is followed by a non-letter. For example, 'ABCDef'
        /// becomes 'ABC Def' and 'Step2' becomes 'Step 2'.
        /// </summary>
        private readonly Regex _regex = new Regex("(?<=[A-Z])(?=[A-Z][a-z]) | (?<=[^A-Z])(?=[A-Z]) | (?<=[A-Za-z])(?=[^A-Za-z])", RegexOptions.IgnorePatternWhitespace);

        #region Fields

        private bool _hasTests;

        /// <summary>
        /// Read and written only while AdminMode is on. Outside admin mode, Editable is computed
        /// from System, HasTests and Obsolete instead.
        /// </summary>
        private bool _editable;
        private bool _adminMode;
        private bool _extraSensorsMandatory;
        private bool _system;
        private float _externalLoad;
        private string _properties;
        private ITestCondition _condition;
        private int _bodyWeightPercentage;
        private int _bodyWeightIncluded;

        /// <summary>
        /// Name and SubName start as empty strings rather than null, so FullName and SubNameOrName
        /// can be read on a new template.
        /// </summary>
        private string _name = string.Empty;
        private string _subName = string.Empty;
        private int _templateId;

        #endregion Fields

        #region Properties

        public virtual int TemplateId { get => _templateId; set => _templateId = value; }

        /// <summary>
        /// Trims non-empty values before storing them, so ' Squat ' is stored as 'Squat'. Null and
        /// empty values are stored as given. No change event is raised.
        /// </summary>
        public virtual string Name
        {
            get => _name;
            set
            {
                if (!value.IsNullOrEmpty())
                {
                    value = value.Trim();
                }

                _name = value;
            }
        }

        public virtual string SubName
        {
            get => _subName;
            set
            {
                if (!value.IsNullOrEmpty())
                {
                    value = value.Trim();
                }

                _subName = value;
            }
        }

        /// <summary>
        /// With Name 'Jump' and SubName 'Left', FullName gives 'Jump - Left'. With an empty SubName
        /// it gives just 'Jump', and SubNameOrName falls back to Name in the same way.
        /// </summary>
        public virtual string FullName => SubName.IsNullOrEmpty() ? Name : Name + " - " + SubName;

        public virtual string SubNameOrName => SubName.IsNullOrEmpty() ? Name : SubName;

        public virtual string Description { get; set; }

        /// <summary>
        /// Also raises Removable, because Removable is derived from System. Nothing is raised when
        /// the value does not change.
        /// </summary>
        public virtual bool System
        {
            get => _system;
            set
            {
                if (_system == value)
                {
                    return;
                }

                _system = value;
                NotifyOfPropertyChange("System");
                NotifyOfPropertyChange("Removable");
            }
        }

        public virtual bool Obsolete { get; set; }

        /// <summary>
        /// Raises events even when the value is unchanged. It also raises Editable, because outside
        /// AdminMode Editable depends on HasTests.
        /// </summary>
        public virtual bool HasTests
        {
            get => _hasTests;
            set
            {
                _hasTests = value;
                NotifyOfPropertyChange("HasTests");
                NotifyOfPropertyChange("Editable");
            }
        }

        public virtual TestSide Side { get; set; }
        public virtual string AppVersion { get; set; }

        public virtual DateTime Created { get; set; }

        private DateTime _lastUsed { get; set; }

        /// <summary>
        /// Also raises LastUsedGui, since that text is computed from this value.
        /// </summary>
        public virtual DateTime LastUsed
        {
            get => _lastUsed;
            set
            {
                _lastUsed = value;
                NotifyOfPropertyChange("LastUsed");
                NotifyOfPropertyChange("LastUsedGui");
            }
        }

        /// <summary>
        /// A LastUsed that was never set holds DateTime's default value, year 1, and shows as
        /// 'Never'. Any other value is shown in the current culture's short date pattern.
        /// </summary>
        public virtual string LastUsedGui
        {
            get
            {
                string result = "Never";

                var date = new DateTime(1, 1, 1, 0, 0, 0);

                if (LastUsed != date)
                {
                    result = LastUsed.ToShortDateString();
                }

                return result;
            }
        }

        public virtual bool SideSelected { get; set; }

        public virtual bool DynamicLoad => LoadType == TestLoadType.Dynamic;

        public virtual TestLoadType LoadType { get; set; }

        /// <summary>
        /// Like BodyWeightPercentage and BodyWeightIncluded below, this setter raises
        /// PropertyChanged only when the value actually differs. The float comparison is exact.
        /// </summary>
        public virtual float ExternalLoad
        {
            get => _externalLoad;
            set
            {
                if (_externalLoad != value)
                {
                    _externalLoad = value;
                    NotifyOfPropertyChange("ExternalLoad");
                }
            }
        }

        public virtual int BodyWeightPercentage
        {
            get => _bodyWeightPercentage;
            set
            {
                if (_bodyWeightPercentage != value)
                {
                    _bodyWeightPercentage = value;
                    NotifyOfPropertyChange("BodyWeightPercentage");
                }
            }
        }

        public virtual int BodyWeightIncluded
        {
            get => _bodyWeightIncluded;
            set
            {
                if (_bodyWeightIncluded != value)
                {
                    _bodyWeightIncluded = value;
                    NotifyOfPropertyChange("BodyWeightIncluded");
                }
            }
        }

        /// <summary>
        /// Starts at -1 rather than at the int default of 0.
        /// </summary>
        public virtual int AlteredBodyWeightIncluded { get; set; } = -1;

        /// <summary>
        /// The raw property store. Inside the class it is changed through SetProperty,
        /// RemoveProperty and the Clear methods, which raise 'Properties'; GetProperty and Copy
        /// also write it without raising any event.
        /// </summary>
        public virtual string Properties
        {
            get => _properties;
            protected set => _properties = value;
        }

        public virtual string Rfd { get; set; }

        public virtual bool ExtraSensorsMandatory
        {
            get => _extraSensorsMandatory;
            set
            {
                _extraSensorsMandatory = value;
                NotifyOfPropertyChange("ExtraSensorsMandatory");
            }
        }

        public virtual ITestCondition Condition
        {
            get => _condition;
            set
            {
                _condition = value;
                NotifyOfPropertyChange("Condition");
            }
        }

        /// <summary>
        /// A primary combined unit wins. Otherwise the result is the first entry of UnitTypes that
        /// is primary and is neither PartialUnit nor PrimaryIsHidden, and this can include members
        /// of combined units, since UnitTypes lists them. Returns null when nothing qualifies.
        /// </summary>
        public virtual ITemplateUnit PrimaryUnitType
        {
            get => CombinedUnitTypes.Any(t => t.IsPrimary) ?
                CombinedUnitTypes.FirstOrDefault(t => t.IsPrimary) :
                UnitTypes.FirstOrDefault(t => t.IsPrimary && !t.PartialUnit && !t.PrimaryIsHidden);
            // Does nothing for an unsaved template (TemplateId 0) or a null value. The value's
            // kind picks the list: a CombinedTemplateUnit works on CombinedUnitTypes, and anything
            // else works on UnitTypes. All IsPrimary flags in that list are cleared and the
            // matching entry is then flagged. A value that is not found is passed to Add and is
            // not flagged. Raises 'PrimaryUnitType' in every case that gets past the two guards.
            set
            {
                if (_templateId == 0)
                {
                    return;
                }

                if (value == null)
                {
                    return;
                }

                if (value is CombinedTemplateUnit cu)
                {
                    foreach (var templateUnit in CombinedUnitTypes)
                    {
                        // Clearing every flag first leaves at most one primary entry in this list.
                        templateUnit.IsPrimary = false; // Set all to false
                    }

                    if (CombinedUnitTypes.Contains(value))
                    {
                        // Find one and make it true
                        CombinedUnitTypes.Single(t => (t == value)).IsPrimary = true;
                    }
                    else
                    {
                        CombinedUnitTypes.Add(cu);
                    }
                }
                else
                {
                    foreach (var templateUnit in UnitTypes)
                    {
                        templateUnit.IsPrimary = false; // Set all to false
                    }

                    if (UnitTypes.Contains(value))
                    {
                        // Find one and make it true
                        UnitTypes.Single(t => (t == value)).IsPrimary = true;
                    }
                    else
                    {
                        _unitTypes.Add((TemplateUnit)value);
                    }
                }

                NotifyOfPropertyChange("PrimaryUnitType");
            }
        }

        public virtual ITestType TestType { get; set; }

        public virtual IInstruction Instruction { get; set; }

        public virtual TestTrigger Trigger { get; set; }

        public virtual SystemOfMeasurement SoM { get; set; }

        public virtual LengthMeasurement LengthMeasurement { get; set; }

        /// <summary>
        /// Built fresh on every read: the stored units first, then the member units of each
        /// combined unit. A combined unit's members appear here, but the combined unit itself does
        /// not. Adding to or removing from the returned list does not change the template; use
        /// AddTemplateUnit and RemoveTemplateUnit for that. The setter replaces _unitTypes
        /// directly.
        /// </summary>
        public virtual List<ITemplateUnit> UnitTypes
        {
            get
            {
                var result = new List<ITemplateUnit>();

                if (_unitTypes != null)
                {
                    // Any exception while copying _unitTypes is swallowed, and the members of the
                    // combined units are still added after it.
                    try
                    {
                        result.AddRange(_unitTypes);
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }

                if (CombinedUnitTypes != null && CombinedUnitTypes.Any())
                {
                    foreach (var tc in CombinedUnitTypes)
                    {
                        if (tc.TemplateUnits.Any())
                        {
                            result.AddRange(tc.TemplateUnits);
                        }
                    }
                }

                return result;
            }
            protected set => _unitTypes = value;
        }

        /// <summary>
        /// Display order is photocellUnits first, then main units, then additional units. Main
        /// units are each primary combined unit, sorted by name and followed by its members, and
        /// then the primary plain units that cannot be ignored. Additional units are the
        /// non-primary combined units with their members, then the non-primary plain units that
        /// cannot be ignored, then every plain unit that can be ignored, primary or not; both plain
        /// groups are sorted by name. Plain units are taken only from _unitTypes, so a combined
        /// unit's members appear only next to that combined unit.
        /// </summary>
        public virtual IList<ITemplateUnit> GuiUnitTypes
        {
            get
            {
                var priorityUnitTypes = new List<ITemplateUnit>();
                var mainUnitTypes = new List<ITemplateUnit>();
                var additionalUnitTypes = new List<ITemplateUnit>();
                var photocellUnits = new List<ITemplateUnit>();

                if (CombinedUnitTypes.Any(t => t.IsPrimary))
                {
                    foreach (var tc in CombinedUnitTypes.Where(t => t.IsPrimary).OrderBy(t => t.Name))
                    {
                        mainUnitTypes.Add(tc);
                        if (tc.TemplateUnits.Any())
                        {
                            mainUnitTypes.AddRange(tc.TemplateUnits);
                        }
                    }
                }

                // Prefetch templateUnits
                try
                {
                    using (var session = NHibernateHelper.GetSession())
                    {
                        session.QueryOver<TemplateUnit>().List();
                    }
                }
                catch (Exception)
                {
                    // ignored
                }

                // Primary plain units whose UnitTypeMbId is 17, 13, 15 or 27 make up
                // photocellUnits. The later filters exclude them, so each of these units is listed
                // only once.
                if (_unitTypes.Any(a => a.IsPrimary && (a.UnitTypeMbId == 17 || a.UnitTypeMbId == 13 || a.UnitTypeMbId == 15 || a.UnitTypeMbId == 27)))
                {
                    // The sort key is whether the first word of the name parses as an int. False
                    // sorts before true and OrderBy is stable, so '2 Gate', 'Start' is reordered
                    // to 'Start', '2 Gate', while entries with the same key keep their order.
                    photocellUnits.AddRange(_unitTypes.Where(a => a.IsPrimary && (a.UnitTypeMbId == 17 || a.UnitTypeMbId == 13 || a.UnitTypeMbId == 15 || a.UnitTypeMbId == 27)).OrderBy(a => int.TryParse(a.Name.Split(' ')[0], out _)));
                }

                if (_unitTypes.Any(t => t.IsPrimary && !t.CanBeIgnored))
                {
                    mainUnitTypes.AddRange(_unitTypes.Where(t => t.IsPrimary && !t.CanBeIgnored && !photocellUnits.Contains(t)));
                }

                if (CombinedUnitTypes.Any(t => !t.IsPrimary && !t.CanBeIgnored))
                {
                    foreach (var tc in CombinedUnitTypes.Where(t => !t.IsPrimary).OrderBy(t => t.Name))
                    {
                        additionalUnitTypes.Add(tc);
                        if (tc.TemplateUnits.Any())
                        {
                            additionalUnitTypes.AddRange(tc.TemplateUnits);
                        }
                    }
                }

                if (_unitTypes.Any(t => !t.IsPrimary && !t.CanBeIgnored))
                {
                    additionalUnitTypes.AddRange(_unitTypes.Where(t => !t.IsPrimary && !t.CanBeIgnored && !photocellUnits.Contains(t)).OrderBy(t => t.Name));
                }

                if (_unitTypes.Any(t => t.CanBeIgnored))
                {
                    additionalUnitTypes.AddRange(_unitTypes.Where(t => t.CanBeIgnored && !photocellUnits.Contains(t)).OrderBy(t => t.Name));
                }

                priorityUnitTypes.AddRange(photocellUnits);
                priorityUnitTypes.AddRange(mainUnitTypes);
                priorityUnitTypes.AddRange(additionalUnitTypes);

                return priorityUnitTypes;
            }
        }

        /// <summary>
        /// The stored list of plain units, which AddTemplateUnit and RemoveTemplateUnit change.
        /// UnitTypes reads from it but never writes back to it.
        /// </summary>
        public virtual IList<ITemplateUnit> _unitTypes { get; set; } = new List<ITemplateUnit>();

        public virtual IList<ITemplateUnit> UnitTypesAdditional { get; set; } = new List<ITemplateUnit>();

        public virtual IList<ITemplateUnit> CombinedUnitTypes { get; set; } = new List<ITemplateUnit>();

        public virtual IList<INoiseLevel> NoiseLevels { get; set; } = new List<INoiseLevel>();

        /// <summary>
        /// Filled and then emptied by ClearAllUnits, and reset to a new list by UndoChanges.
        /// </summary>
        public virtual IList<ITemplateUnit> UnitsToDelete { get; set; } = new List<ITemplateUnit>();

        public virtual IList<IMedia> MediaCollection { get; set; } = new List<IMedia>();

        public virtual IList<ITemplateGroup> TemplateGroups { get; set; } = new List<ITemplateGroup>();

        /// <summary>
        /// ManualConditions and ManualScores are both views over ManualProperties, split by
        /// IsCondition, and each read returns a new filtered list. Either setter replaces the whole
        /// ManualProperties list, conditions and scores alike, with the list it is given.
        /// </summary>
        public virtual IList<ManualTestProperty> ManualConditions
        {
            get => ManualProperties.Where(t => t.IsCondition).ToList();
            set => ManualProperties = value;
        }

        public virtual IList<ManualTestProperty> ManualScores
        {
            get => ManualProperties.Where(t => !t.IsCondition).ToList();
            set => ManualProperties = value;
        }

        public virtual IList<ManualTestProperty> ManualProperties { get; set; } = new List<ManualTestProperty>();

        public virtual IList<PropertyOfInterest> PropertiesOfInterest { get; set; } = new List<PropertyOfInterest>();

        /// <summary>
        /// Collects panels from every entry of UnitTypes, which includes the members of combined
        /// units, and then from each combined unit itself. Duplicates are kept. Units with null or
        /// empty VisiblePanels add nothing.
        /// </summary>
        public virtual IList<IDataGraph> VisiblePanels
        {
            get
            {
                var result = new List<IDataGraph>();
                if (UnitTypes != null && UnitTypes.Any())
                {
                    foreach (var ut in UnitTypes)
                    {
                        if (ut.VisiblePanels != null && ut.VisiblePanels.Any())
                        {
                            foreach (var p in ut.VisiblePanels)
                            {
                                result.Add(p);
                            }
                        }
                    }
                }

                if (CombinedUnitTypes != null && CombinedUnitTypes.Any())
                {
                    foreach (var ut in CombinedUnitTypes)
                    {
                        if (ut.VisiblePanels != null && ut.VisiblePanels.Any())
                        {
                            foreach (var p in ut.VisiblePanels)
                            {
                                result.Add(p);
                            }
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Outside AdminMode the value is derived: the template is editable only when it is not
        /// System, has no tests and is not Obsolete. In AdminMode the stored flag is returned
        /// instead. The setter takes effect only in AdminMode, and only when the value actually
        /// changes.
        /// </summary>
        public virtual bool Editable
        {
            get => AdminMode ? _editable : !System && !HasTests && !Obsolete;
            set
            {
                if (!AdminMode)
                {
                    return;
                }

                if (_editable == value)
                {
                    return;
                }

                _editable = value;
                NotifyOfPropertyChange("Editable");
            }
        }

        /// <summary>
        /// True only for a saved template (TemplateId above 0) that is not a system template.
        /// Changing TemplateId raises no event for this value.
        /// </summary>
        public virtual bool Removable => !System && TemplateId > 0;

        /// <summary>
        /// StartMode is stored as an enum number. A missing or empty property gives "". A number is
        /// turned into its StartModes name and then spaced with _regex, and a number with no
        /// matching name gives null. A value that is not numeric is returned unchanged.
        /// </summary>
        public virtual string StartModeString
        {
            get
            {
                string result = GetProperty("StartMode");

                if (string.IsNullOrEmpty(result))
                {
                    return "";
                }

                if (int.TryParse(result, out var code))
                {
                    result = Enum.GetName(typeof(StartModes), code);

                    if (result != null)
                    {
                        result = _regex.Replace(result, " ");
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// This flag and the two below read 'True' or 'False' text from the store through
        /// bool.TryParse, which ignores case. A missing or unparsable value gives false.
        /// </summary>
        public virtual bool DynaSelectableLoad
        {
            get
            {
                bool.TryParse(GetProperty("DynaSelectableLoad"), out bool result);
                return result;
            }
        }

        public virtual bool DynaLoadPercent
        {
            get
            {
                bool.TryParse(GetProperty("DynaLoadPercent"), out bool result);
                return result;
            }
        }

        public virtual bool DynaVelocityControl
        {
            get
            {
                bool.TryParse(GetProperty("DynaVelocityControl"), out bool result);
                return result;
            }
        }

        /// <summary>
        /// Timer based only when ExecutionTime parses as an int above 0. Zero, negative, missing or
        /// non-numeric values all give false.
        /// </summary>
        public virtual bool TimerBasedTest
        {
            get
            {
                var result = false;

                if (!int.TryParse(GetProperty("ExecutionTime"), out var executionTime))
                {
                    return result;
                }

                if (executionTime > 0)
                {
                    result = true;
                }

                return result;
            }
        }

        public virtual bool Removed { get; set; }

        /// <summary>
        /// Parses every marker on each read, so malformed DM_ entries throw here as they do in
        /// GetDynaMarkers.
        /// </summary>
        public virtual int DynaMarkersCount => GetDynaMarkers().Count;

        #endregion Properties

        #region ITemplate Implementation Of Properties

        /// <summary>
        /// Exposes the template and test through a shared interface: a template hands out itself
        /// and reports no test base.
        /// </summary>
        public virtual ITemplate ExchangeTemplate => this;

        public virtual ITestBase ExchangeTestBase => null;

        #endregion ITemplate Implementation Of Properties

        #region Virtual

        /// <summary>
        /// Sets the whole store to null. The readers treat null like empty: GetProperty returns "",
        /// GetProperties returns an empty dictionary and GetDynaMarkers returns no markers.
        /// </summary>
        public virtual void ClearProperties()
        {
            _properties = null;
            NotifyOfPropertyChange("Properties");
        }

        public virtual void ClearProperties(IEnumerable<string> properties)
        {
            // Materializes the sequence once, so it is not enumerated twice. A null or empty
            // sequence returns without raising 'Properties'. Each RemoveProperty call raises its
            // own event, so listeners get one event per key plus one at the end.
            var propertiesList = (properties as IList<string>) ?? properties?.ToList();
            if (properties == null || !propertiesList.Any())
            {
                return;
            }

            foreach (var property in propertiesList)
            {
                RemoveProperty(property);
            }

            NotifyOfPropertyChange("Properties");
        }

        /// <summary>
        /// Finds the entry whose whole key matches, ignoring case. A missing key
        /// is appended. For an existing key, the text between the '=' after the key and the next
        /// '|' (or the end) is replaced. Example: on 'A=1|B=2', SetProperty("B","5") finds the key
        /// at 4 and '=' at 5, so the value starts at 6; there is no later '|', so it ends at 7. '2'
        /// is removed and '5' inserted, giving 'A=1|B=5'.
        /// </summary>
        public virtual void SetProperty(string key, string value)
        {
            string delimiter = KeySeparator.ToString(CultureInfo.InvariantCulture);
            string valueSeparator = ValueSeparator.ToString(CultureInfo.InvariantCulture);

            // On a null or empty store this starts from empty and drops the delimiter, so the
            // first entry has no leading '|', for example 'Mode=1'.
            if (string.IsNullOrEmpty(Properties))
            {
                _properties = string.Empty;
                delimiter = string.Empty;
            }

            var keyPos = FindKeyPosition(_properties, KeySeparator, key);

            if (keyPos == -1)
            {
                _properties += $"{delimiter}{key}{valueSeparator}{value}";
            }
            else
            {
                var s = _properties.IndexOf(valueSeparator, keyPos, StringComparison.CurrentCulture) + 1;
                var l = _properties.IndexOf(delimiter, keyPos, StringComparison.CurrentCulture);

                if (l == -1)
                {
                    l = _properties.Length;
                }

                _properties = _properties.Remove(s, l - s);
                _properties = _properties.Insert(s, value);
            }

            NotifyOfPropertyChange("Properties");
        }

        /// <summary>
        /// Each SetProperty call raises 'Properties' itself, and one more event follows at the end.
        /// A null dictionary throws from the foreach.
        /// </summary>
        public virtual void SetProperties(Dictionary<string, string> properties)
        {
            foreach (var kvp in properties)
            {
                SetProperty(kvp.Key, kvp.Value);
            }

            NotifyOfPropertyChange("Properties");
        }

        /// <summary>
        /// Returns the key part of every entry that starts with 'CD', in store order. For example,
        /// 'CD1=100|X=2|CD2=250' gives CD1 and CD2. Expects Properties to be non-null. The
        /// anonymous objects only carry the split parts from step to step.
        /// </summary>
        public virtual List<string> GetAllRegisteredCd()
        {
            var cells = new List<string>();
            var registeredCd = this.Properties.Split(KeySeparator)
                .ToList()
                .Where(t => t.StartsWith("CD"))
                .ToList()
                .Select(cell => new
                {
                    cell,
                    cellArray = cell.Split(ValueSeparator)
                })
                .Select(a => new
                {
                    a,
                    cellNumber = a.cellArray[0]
                })
                .Select(a => a.cellNumber).ToList();

            cells.AddRange(registeredCd);

            return cells;
        }

        /// <summary>
        /// LegacyPhotocells set to 'True' picks the source. In legacy mode the values of the CD
        /// entries are converted to int in store order, so 'CD1=100|CD2=250' gives 100 and 250.
        /// Otherwise the CellDistance property of each entry of UnitTypes whose UnitTypeMseId is 13
        /// is read, in list order. Convert.ToInt32 throws on text that is not a whole number.
        /// </summary>
        public virtual List<int> GetAllCellsDistances()
        {
            var distances = new List<int>();
            bool.TryParse(GetProperty("LegacyPhotocells"), out bool legacyPhotocells);

            if (legacyPhotocells)
            {
                var allDistances = this.Properties.Split(KeySeparator)
                    .ToList()
                    .Where(t => t.StartsWith("CD"))
                    .ToList()
                    .Select(cell => new
                    {
                        cell,
                        cellArray = cell.Split(ValueSeparator)
                    })
                    .Select(a => new
                    {
                        a,
                        cellNumber = Convert.ToInt32(a.cellArray[1])
                    })
                    .Select(a => a.cellNumber).ToList();

                distances.AddRange(allDistances);
            }
            else
            {
                var unitDistances = UnitTypes
                    .Where(templateUnit => templateUnit.UnitTypeMseId == Constants.MSE_TPC_02)
                    .Select(templateUnit => new
                    {
                        templateUnit,
                        distanceStr = templateUnit.GetProperty("CellDistance")
                    })
                    .Select(a => new
                    {
                        a,
                        distance = Convert.ToInt32(a.distanceStr)
                    })
                    .Select(a => a.distance).ToList();

                distances.AddRange(unitDistances);
            }

            return distances;
        }

        /// <summary>
        /// Markers are stored as entries 'DM_&lt;number&gt;=&lt;distance&gt;_&lt;force&gt;', with
        /// numbers in invariant culture. For example, 'DM_2=0.5_120' becomes key 2 with Distance
        /// 0.5 and Force 120. The result is sorted by marker number, and a null store gives an
        /// empty result. Malformed entries make the Parse calls throw, and repeated marker numbers
        /// make ToDictionary throw.
        /// </summary>
        public virtual SortedDictionary<int, List<KeyValuePair<string, float>>> GetDynaMarkers()
        {
            var result = new SortedDictionary<int, List<KeyValuePair<string, float>>>();

            if (this.Properties == null)
            {
                return result;
            }

            result = new SortedDictionary<int, List<KeyValuePair<string, float>>>(this.Properties.Split(KeySeparator)
                .ToList()
                .Where(t => t.StartsWith("DM_"))
                .ToList()
                .Select(marker => new
                {
                    marker,
                    markerArray = marker.Split(ValueSeparator)
                })
                .Select(a => new
                {
                    a,
                    markerNumber = int.Parse(a.markerArray[0].Split('_')[1])
                })
                .Select(a => new
                {
                    a,
                    markerDistance = float.Parse(a.a.markerArray[1].Split('_')[0], NumberStyles.Any, CultureInfo.InvariantCulture)
                })
                .Select(a => new
                {
                    a,
                    markerForce = float.Parse(a.a.a.markerArray[1].Split('_')[1], NumberStyles.Any, CultureInfo.InvariantCulture)
                })
                .Select(a => new
                {
                    a,
                    valuesList = new List<KeyValuePair<string, float>>
                    {
                        new KeyValuePair<string, float>("Distance", a.a.markerDistance),
                        new KeyValuePair<string, float>("Force", a.markerForce)
                    }
                })
                .Select(a => new
                {
                    a,
                    finalResult = new KeyValuePair<int, List<KeyValuePair<string, float>>>(a.a.a.a.markerNumber, a.valuesList)
                })
                .Select(a => a.finalResult)
                .ToDictionary(x => x.Key, x => x.Value));

            return result;
        }

        /// <summary>
        /// Removes the entry whose whole key matches, ignoring case, together with its value and
        /// one separator. Example on 'A=1|B=2|C=3': removing B finds '|' at 7 and drops 'B=2|',
        /// giving 'A=1|C=3'. Removing C finds no later '|', so the end becomes length+1, which is
        /// 12, and Remove(7, 4) drops '|C=3', giving 'A=1|B=2'. Removing A from the store 'A=1'
        /// calls Remove(0, 3), giving ''.
        /// </summary>
        public virtual void RemoveProperty(string key)
        {
            if (string.IsNullOrEmpty(_properties) || string.IsNullOrEmpty(key))
            {
                return;
            }

            var keyPos = FindKeyPosition(_properties, KeySeparator, key);

            if (keyPos == -1)
            {
                return;
            }

            string delimiter = KeySeparator.ToString(CultureInfo.InvariantCulture);

            var valueEndPos = _properties.IndexOf(delimiter, keyPos, StringComparison.CurrentCulture);

            if (valueEndPos == -1)
            {
                valueEndPos = Properties.Length + 1;
                _properties = keyPos != 0 ? _properties.Remove(keyPos - 1, valueEndPos - keyPos) : _properties.Remove(keyPos, valueEndPos - 1);
            }
            else
            {
                _properties = _properties.Remove(keyPos, (valueEndPos + 1) - keyPos);
            }

            NotifyOfPropertyChange("Properties");
        }

        /// <summary>
        /// Loops over a dictionary snapshot from GetProperties, so removing entries from the store
        /// during the loop does not disturb the enumeration. When caseSensitive is false, both
        /// sides are lower-cased before the prefix test. Each match raises 'Properties' through
        /// RemoveProperty.
        /// </summary>
        public virtual void RemovePropertiesStartsWith(string key, bool caseSensitive = false)
        {
            if (string.IsNullOrEmpty(Properties) || string.IsNullOrEmpty(key))
            {
                return;
            }

            foreach (var kvp in GetProperties())
            {
                if (!caseSensitive)
                {
                    if (kvp.Key.ToLower().StartsWith(key.ToLower()))
                    {
                        RemoveProperty(kvp.Key);
                    }
                }
                else
                {
                    if (kvp.Key.StartsWith(key))
                    {
                        RemoveProperty(kvp.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Entries without '=' are skipped, and only the text up to a second '=' is kept as the
        /// value. For a repeated key the first entry wins, so 'A=1|B|A=2' gives just A mapped to 1.
        /// Keys are compared case-sensitively here, unlike in GetProperty.
        /// </summary>
        public virtual Dictionary<string, string> GetProperties()
        {
            var properties = new Dictionary<string, string>();

            if (!Properties.IsNullOrEmpty())
            {
                foreach (var kvp in Properties.Split(KeySeparator))
                {
                    var pair = kvp.Split(ValueSeparator);

                    if (pair.Length <= 1)
                    {
                        continue;
                    }

                    string key = pair[0];

                    string value = pair[1];

                    if (!properties.ContainsKey(key))
                    {
                        properties.Add(key, value);
                    }
                }
            }

            return properties;
        }

        /// <summary>
        /// Matches the whole key, ignoring case, and returns the value of the first matching entry.
        /// Returns "" when the store is empty or the key is missing.
        /// </summary>
        public virtual string GetProperty(string key)
        {
            if (string.IsNullOrEmpty(Properties))
            {
                return "";
            }

            // Every ';' in the store is permanently rewritten to '|' before the lookup, so
            // 'A=1;B=2' is kept as 'A=1|B=2' and later reads split it correctly. This write raises
            // no event.
            if (this.Properties.Contains(";"))
            {
                this.Properties = this.Properties.Replace(";", "|");
            }

            return this.Properties
                .Split(KeySeparator)
                .Select(kvp => kvp.Split(ValueSeparator))
                .Where(pair => pair.Length > 1 && pair[0].ToLower() == key.ToLower())
                .Select(pair => pair[1])
                .FirstOrDefault() ?? string.Empty;
        }

        /// <summary>
        /// Enum.TryParse accepts either a member name or a number. The name is made readable by
        /// CamelCaseToHumanReadableConverter. Returns null when the property is missing or cannot
        /// be parsed, whereas StartModeString returns "" for a missing property.
        /// </summary>
        public virtual string GetStartModeString()
        {
            string result = null;

            if (Enum.TryParse(this.GetProperty("StartMode"), out StartModes startMode))
            {
                var converter = new CamelCaseToHumanReadableConverter();
                result = (string)converter.Convert(startMode.ToString(), null, true, null);
            }

            return result;
        }

        /// <summary>
        /// Returns Undefined when StartMode is missing or cannot be parsed as StartModes.
        /// </summary>
        public virtual StartModes GetStartMode()
        {
            if (!Enum.TryParse(this.GetProperty("StartMode"), out StartModes startMode))
            {
                return StartModes.Undefined;
            }

            return startMode;
        }

        #endregion Virtual

        #region TemplateCopy

        /// <summary>
        /// Builds a new unsaved template (TemplateId 0, not System) with copied Condition, TestType
        /// and Trigger and the raw property string. Media, noise levels, manual properties and
        /// properties of interest start empty and are then filled with copies tied to the clone.
        /// TemplateGroups are not copied, although SaveTheCopy may add the clone to the source's
        /// groups. Returns null only when context.SaveIt is set and saving fails.
        /// </summary>
        public virtual Template Copy(TemplateCopyContext context)
        {
            var clone = new Template
            {
                TemplateId = 0,
                BodyWeightPercentage = BodyWeightPercentage,
                BodyWeightIncluded = this.BodyWeightIncluded,
                Condition = Condition?.Copy(null),
                Description = Description,
                ExternalLoad = ExternalLoad,
                MediaCollection = new List<IMedia>(),
                Name = Name,
                SubName = SubName,
                NoiseLevels = new List<INoiseLevel>(),
                Side = Side,
                System = false,
                TestType = TestType?.Copy(false),
                Trigger = Trigger.Copy(),
                _properties = Properties, //Do NOT USE SetProperty method
                LoadType = LoadType,
                Rfd = Rfd,
                SoM = SoM,
                Created = Created,
                AppVersion = AppVersion
            };

            // A system template copied as a user template gets no Instruction. In every other case
            // the instruction is copied and bound to the clone.
            clone.Instruction = (System && !context.SystemCopy) ? null : Instruction?.Copy(clone);

            // The prefix is added at most once: a description that already starts with 'Copy of '
            // is kept as it is.
            if (context.AddCopyToName && !(Description?.StartsWith("Copy of ") ?? false))
            {
                clone.Description = "Copy of " + Description;
            }


            // A system copy stays System and takes the source's StandardId. AdminMode is switched
            // on just around UpdateStandardId, because that method does nothing unless the
            // template is both System and in AdminMode, and it is switched off again afterwards.
            if (System && context.SystemCopy)
            {
                clone.System = true;
                clone.AdminMode = true;
                clone.UpdateStandardId(this.StandardId);
                clone.AdminMode = false;
            }
            else if (System && !context.SystemCopy)
            {
                // A user copy of a system template promotes SubName to Name and clears SubName, so
                // 'Jump' with SubName 'Left' is copied as 'Left' with no sub name.
                clone.SubName = "";
                clone.Name = SubName;
            }

            // Example with the existing names 'Squat' and 'Squat (Copy 1)': the clone 'Squat' is
            // taken, so it becomes 'Squat (Copy 1)'. That name is also taken and contains ' (Copy
            // ', so ' (Copy 1)' is replaced by ' (Copy 2)' and copyNumber becomes 3. 'Squat (Copy
            // 2)' is free, so the loop ends.
            if (context.CheckNameUniqueness)
            {
                var templateNames = IoC.Get<IAppDataManager>().GetAllTemplates().Select(t => t.Name).ToList();
                int copyNumber = 2;

                while (templateNames.Contains(clone.Name))
                {
                    if (!clone.Name.Contains(" (Copy "))
                    {
                        clone.Name += $" (Copy {copyNumber - 1})";
                    }
                    else
                    {
                        string newName = clone.Name.Replace($" (Copy {copyNumber - 1})", $" (Copy {copyNumber})");
                        clone.Name = newName;
                        copyNumber++;
                    }
                }
            }

            // UnitTypes yields both the stored units and the members of combined units. Those with
            // PartialUnit set are skipped, and the rest are copied for the clone and attached
            // through AddTemplateUnit. Combined units are copied in the next loop.
            foreach (var templateUnit in UnitTypes.Where(t => !t.PartialUnit))
            {
                clone.AddTemplateUnit(templateUnit.Copy(clone));
            }

            foreach (var combined in CombinedUnitTypes)
            {
                clone.CombinedUnitTypes.Add(combined.Copy(clone));
            }

            foreach (var media in MediaCollection)
            {
                clone.MediaCollection.Add(media.Copy());
            }

            foreach (var noiselevel in NoiseLevels)
            {
                clone.NoiseLevels.Add(noiselevel.Copy(clone));
            }

            foreach (var manualProperty in ManualProperties)
            {
                clone.ManualProperties.Add(manualProperty.Copy(clone));
            }

            foreach (var propertyOfInterest in PropertiesOfInterest)
            {
                clone.PropertiesOfInterest.Add(propertyOfInterest.Copy(clone));
            }

            // When saving is requested, a failed save makes Copy return null instead of an unsaved
            // clone.
            if (context.SaveIt)
            {
                return SaveTheCopy(context, clone) == false ? null : clone;
            }

            return clone;
        }
        #endregion Template Copy

        #region ICloneable Implementation

        /// <summary>
        /// A shallow copy made with MemberwiseClone: scalars, the Properties string, Condition and
        /// other references are shared with the source. The collections are replaced by new lists
        /// holding the same element objects, so adding to or removing from one template's lists
        /// does not affect the other. _unitTypes is filled from UnitTypes, so it also holds the
        /// members of combined units.
        /// </summary>
        public virtual ITemplate Clone()
        {
            var templateClone = (Template)MemberwiseClone();

            templateClone._unitTypes = new List<ITemplateUnit>(UnitTypes);
            templateClone.CombinedUnitTypes = new List<ITemplateUnit>(CombinedUnitTypes);
            templateClone.NoiseLevels = new List<INoiseLevel>(NoiseLevels);
            templateClone.MediaCollection = new List<IMedia>(MediaCollection);
            templateClone.TemplateGroups = new List<ITemplateGroup>(TemplateGroups);
            templateClone.ManualProperties = new List<ManualTestProperty>(ManualProperties);

            return templateClone;
        }
        #endregion ICloneable Implementation

        #region Imethods Implementation

        /// <summary>
        /// Restores values by assigning the original's references, not copies, so afterwards both
        /// templates share the same Condition, lists and units. _properties is assigned directly
        /// and raises no 'Properties' event, while setters such as ExternalLoad still raise theirs.
        /// Does nothing when the original is null.
        /// </summary>
        public virtual void UndoChanges(ITemplate originalTemplate)
        {
            if (originalTemplate == null)
            {
                return;
            }

            Name = originalTemplate.Name;
            Description = originalTemplate.Description;
            Side = originalTemplate.Side;
            SoM = originalTemplate.SoM;
            SideSelected = originalTemplate.SideSelected;
            LoadType = originalTemplate.LoadType;
            ExternalLoad = originalTemplate.ExternalLoad;
            BodyWeightPercentage = originalTemplate.BodyWeightPercentage;
            BodyWeightIncluded = originalTemplate.BodyWeightIncluded;
            _properties = originalTemplate.Properties;
            Rfd = originalTemplate.Rfd;
            ExtraSensorsMandatory = originalTemplate.ExtraSensorsMandatory;
            Condition = originalTemplate.Condition;
            TestType = originalTemplate.TestType;
            Trigger = originalTemplate.Trigger;
            _unitTypes = originalTemplate.UnitTypes
                .Where(u => originalTemplate.CombinedUnitTypes == null || !originalTemplate.CombinedUnitTypes.Any(c => c.TemplateUnits.Contains(u)))
                .ToList();
            CombinedUnitTypes = originalTemplate.CombinedUnitTypes;
            NoiseLevels = originalTemplate.NoiseLevels;
            MediaCollection = originalTemplate.MediaCollection;
            TemplateGroups = originalTemplate.TemplateGroups;
            ManualProperties = originalTemplate.ManualConditions.Concat(originalTemplate.ManualScores).ToList();
            UnitsToDelete = new List<ITemplateUnit>();
        }

        /// <summary>
        /// Selects units from UnitTypes by option: all of them, primary only, non-primary only, or
        /// primary except those whose UnitTypeMseId is 13 or 15 respectively. Each selected unit
        /// goes through RemoveTemplateUnit, which removes only units held in _unitTypes. Afterwards
        /// UnitsToDelete is emptied and all combined units are removed, whatever the option.
        /// </summary>
        public virtual void ClearAllUnits(TemplateUnitsToDelete option)
        {
            switch (option)
            {
                case TemplateUnitsToDelete.All:
                    UnitsToDelete = UnitTypes.ToList();
                    break;

                case TemplateUnitsToDelete.Primary:
                    UnitsToDelete = UnitTypes.Where(t => t.IsPrimary).ToList();
                    break;

                case TemplateUnitsToDelete.Secondary:
                    UnitsToDelete = UnitTypes.Where(t => !t.IsPrimary).ToList();
                    break;

                case TemplateUnitsToDelete.PrimaryExceptPhotocells:
                    UnitsToDelete = UnitTypes.Where(t => t.IsPrimary && !(t.UnitTypeMseId == Constants.MSE_TPC_02)).ToList();
                    break;

                case TemplateUnitsToDelete.PrimaryExceptStartSprint:
                    UnitsToDelete = UnitTypes.Where(t => t.IsPrimary && !(t.UnitTypeMseId == Constants.MSE_SST_01)).ToList();
                    break;
            }

            foreach (var unit in UnitsToDelete)
            {
                RemoveTemplateUnit(unit);
            }

            UnitsToDelete.Clear();
            CombinedUnitTypes?.Clear();

            PrimaryUnitType = null;
        }

        public virtual void Notify()
        {
            // Raises one event named 'Template' rather than the name of a single member.
            NotifyOfPropertyChange("Template");
        }

        /// <summary>
        /// Writes the flag only when Condition.Code is 'TMA' or 'FA'. Any other code, or a null
        /// Condition, leaves the store unchanged. The value is stored as 'True' or 'False'.
        /// </summary>
        public virtual void PersistImuData(bool shouldPersist = true)
        {
            if (Condition != null)
            {
                if (Condition.Code == "TMA" || Condition.Code == "FA")
                {
                    SetProperty("PersistImuData", shouldPersist.ToString());
                }
            }
        }

        public virtual void Save()
        {
        }

        #endregion Methods Implementation

        #region TemplateUnits

        /// <summary>
        /// Ignores null and recreates the list if it is null. Appends without checking for
        /// duplicates, then raises 'UnitTypes'.
        /// </summary>
        public virtual void AddTemplateUnit(ITemplateUnit templateUnit)
        {
            if (templateUnit == null)
            {
                return;
            }

            if (_unitTypes == null)
            {
                _unitTypes = new List<ITemplateUnit>();
            }

            _unitTypes.Add(templateUnit);

            NotifyOfPropertyChange("UnitTypes");
        }

        /// <summary>
        /// Only units in the stored list can be removed, so members of combined units return false.
        /// On success the unit's Template back reference is cleared and 'UnitTypes' is raised.
        /// </summary>
        public virtual bool RemoveTemplateUnit(ITemplateUnit templateUnit)
        {
            if (templateUnit == null)
            {
                return false;
            }

            if (!_unitTypes.Contains(templateUnit))
            {
                return false;
            }

            _unitTypes.Remove(templateUnit);
            templateUnit.Template = null;

            NotifyOfPropertyChange("UnitTypes");

            return true;
        }

        #endregion TemplateUnits

        #region StandardIdMethods

        public virtual Guid StandardId { get; protected set; }

        /// <summary>
        /// Only a System template in AdminMode can change its id; in any other state the call
        /// silently does nothing. When IsDefault reports the argument as unset, a fresh Guid is
        /// generated; otherwise the given id is stored.
        /// </summary>
        public virtual void UpdateStandardId(Guid standardId = default)
        {
            if (!System)
            {
                return;
            }

            if (!AdminMode)
            {
                return;
            }

            if (standardId.IsDefault())
            {
                StandardId = Guid.NewGuid();
                return;
            }

            StandardId = standardId;
        }

        /// <summary>
        /// Guarded by the same System and AdminMode checks as UpdateStandardId, and resets the id
        /// to the default Guid.
        /// </summary>
        public virtual void RemoveStandardId()
        {
            if (!System)
            {
                return;
            }

            if (!AdminMode)
            {
                return;
            }

            StandardId = default;
        }

        public virtual bool IsDynaMainSensor()
        {
            if (UnitTypes != null)
            {
                // True when any primary entry of UnitTypes, including members of combined units,
                // has UnitTypeMseId 11.
                return UnitTypes.Any(ut => ut.IsPrimary && ut.UnitTypeMseId == Constants.MSE_DFG_01);
            }

            return false;
        }

        /// <summary>
        /// Copies each unit's Id into its preferred sensor's TuLinkId as it is at the time of the
        /// call. Units without a PreferredSensor are skipped, and members of combined units are
        /// included.
        /// </summary>
        public virtual void UpdateSensorsLinkId()
        {
            foreach (var templateUnit in UnitTypes)
            {
                if (templateUnit.PreferredSensor != null)
                {
                    templateUnit.PreferredSensor.TuLinkId = templateUnit.Id;
                }
            }
        }

        #endregion StandardIdMethods

        #region DSTAdditions

        public virtual bool Dyna2GearEnabled { get; set; }

        public virtual IList<DstPosition> DstPositions { get; set; }

        /// <summary>
        /// Copies only Name and SubName, both trimmed by their setters, and StandardId. StandardId
        /// is set directly, without the System and AdminMode guards of UpdateStandardId.
        /// </summary>
        public virtual void Update(ITemplate source)
        {
            Name = source.Name;
            SubName = source.SubName;
            StandardId = source.StandardId;
        }

        #endregion DSTAdditions

        #region PropertyChangedImplementation

        /// <summary>
        /// Switching this changes where Editable reads its value from, but only 'AdminMode' is
        /// raised, not 'Editable'.
        /// </summary>
        public virtual bool AdminMode
        {
            get => _adminMode;
            set
            {
                if (_adminMode == value)
                {
                    return;
                }

                _adminMode = value;
                NotifyOfPropertyChange("AdminMode");
            }
        }

        private void NotifyOfPropertyChange(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion PropertyChangedImplementation

        /// <summary>
        /// Returns 0 when the step has no template or when velocity control is on. Without
        /// selectable load, every marker must share one Force value: forces 50 and 50 form one
        /// group and give 50, while 50 and 60 form two groups and give 0. No markers also gives 0.
        /// With selectable load, the test's StartLoadK property is parsed, and an unparsable value
        /// gives 0.
        /// </summary>
        public static double GetDynaPullingForce(ITestBase test)
        {
            var template = test.ProtocolStep.Template;
            var val = 0d;

            if (template == null || template.DynaVelocityControl)
            {
                return val;
            }

            if (!template.DynaSelectableLoad)
            {
                var markers = template.GetDynaMarkers();

                // Skip(1).Any() is true when there are two or more distinct force values.
                if (markers
                    .SelectMany(a => a.Value.Where(k => k.Key == "Force"))
                    .GroupBy(a => a.Value)
                    .Skip(1).Any())
                {
                    return 0d;
                }

                var startLoadKey = markers
                    .SelectMany(a => a.Value.Where(k => k.Key == "Force"))
                    .GroupBy(a => a.Value)
                    .FirstOrDefault()?.Key; // random marker for starting load, since we check above that all markers have same load forces, so we can take first one here

                if (startLoadKey != null)
                {
                    val = (double)startLoadKey;
                }

                return val;
            }

            // StartLoadK is written invariant; a comma from an older culture-formatted write is
            // read as the decimal point.
            if (double.TryParse(test.GetProperty("StartLoadK")?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var load))
            {
                val = load;
            }

            return val;
        }

        #region Helpers

        /// <summary>
        /// With a session, the clone is saved in its own transaction; a failure is logged and
        /// returns false before any group is touched. When GroupsIncluded is false, only the
        /// clone's save result is returned. Otherwise the clone is added to each non-system group
        /// of the source, and each group is saved in its own transaction, or through
        /// IAppDataManager.Persist when there is no session.
        /// </summary>
        private bool SaveTheCopy(TemplateCopyContext context, Template clone)
        {
            var session = context.Session;
            var success = true;

            if (session != null)
            {
                try
                {
                    using (var transaction = session.BeginTransaction())
                    {
                        session.SaveOrUpdate(clone);
                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    IoC.Get<ILogger>().Error("Error occurred while saving template copy", ex);
                    success = false;
                }
            }

            if (!success || !context.GroupsIncluded)
            {
                return success;
            }

            // Each group is attempted even after an earlier group fails to save.
            foreach (var group in this.TemplateGroups.Where(g => !g.System))
            {
                group.Templates.Add(clone);

                if (session != null)
                {
                    try
                    {
                        using (var transaction = session.BeginTransaction())
                        {
                            session.SaveOrUpdate(group);
                            transaction.Commit();
                        }
                    }
                    catch (Exception ex)
                    {
                        IoC.Get<ILogger>().Error("Error occurred while saving template group during template copy", ex);
                        success = false;
                    }
                }
                else
                {
                    success = IoC.Get<IAppDataManager>().Persist(group) && success;
                }
            }

            return success;
        }

        /// <summary>
        /// Returns the start position of the entry whose whole key matches, ignoring case, or -1.
        /// </summary>
        internal static int FindKeyPosition(string properties, char keySeparator, string key)
        {
            var pos = 0;

            foreach (var entry in properties.Split(keySeparator))
            {
                var sep = entry.IndexOf(ValueSeparator);
                var entryKey = sep == -1 ? entry : entry.Substring(0, sep);

                if (string.Equals(entryKey, key, StringComparison.CurrentCultureIgnoreCase))
                {
                    return pos;
                }

                pos += entry.Length + 1;
            }

            return -1;
        }

        #endregion Helpers
    }
}
