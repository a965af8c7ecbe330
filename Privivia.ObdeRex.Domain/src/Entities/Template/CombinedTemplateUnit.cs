/*
 * Models a template unit built from several other units, whose behaviour depends on
 * CombinedUnitType. The type's id decides which combined sensor CreateSensor builds and which
 * sensor data bytes are reported, and its Name and DataDescription are passed straight through.
 * Members are virtual so NHibernate can proxy them, and PropertyChanged is raised only for
 * CombinedUnitType and PreferredSensor. The EMG and key/value property members return constants or
 * do nothing, while the child units live in TemplateUnits and are copied together with the unit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Ceras;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Template
{
    /// <summary>
    /// Represents a unit created from combining a number of different units.
    /// </summary>
    [Serializable]
    public class CombinedTemplateUnit : ITemplateUnit, INotifyPropertyChanged
    {
        #region CTor ================================================================================

        /// <summary>
        /// The lists start empty rather than null, so callers can add children and panels at once.
        /// Normalizations and AvailableSensors are not set here and stay null until assigned.
        /// </summary>
        public CombinedTemplateUnit() {
            TemplateUnits = new List<ITemplateUnit>();
            VisiblePanels = new List<IDataGraph>();
            CombinedUnit = true;
            IsVisible = true;
        }
        #endregion

        #region Private Fields ======================================================================
        readonly string _unitTypeFullName;
        private ISensor _preferredSensor;
        private string _name;
        private ICombinedUnitType _combinedUnitType;
        private int _color;
        #endregion
        //------------------------------------------------

        #region Events ==============================================================================

        [field:NonSerialized]
        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both events are marked non-serialized so that their subscribers are not pulled into
        /// binary serialization of the unit.
        /// </summary>
        [field:NonSerialized]
        public virtual event Events.EventHandlers.SensorChangedEventHandler SensorChanged;
        #endregion

        #region Properties ==========================================================================

        #region Database ID's -------------------------------------------------------
        public virtual int CombinedTemplateUnitId { get; set; }

        #endregion

        public virtual int Id {
            get { return CombinedTemplateUnitId; }
        }

        /// <summary>
        /// TypeId, UnitTypeName, CombinedUnitTypeId and DataDescription all read through
        /// CombinedUnitType, so they throw a NullReferenceException until a type is assigned.
        /// </summary>
        public virtual int TypeId {
            get { return CombinedUnitType.CombinedUnitTypeId; }
        }

        public virtual bool IsPrimary { get; set; }
        public virtual bool CanBeIgnored { get; set; }
        public virtual bool IsVisible { get; set; }
        public virtual bool PrimaryIsHidden { get; set; }

        public virtual string Name {
            get { return _name; }
            set { _name = value; }
        }

        public virtual string OptionalName { get; set; }
        public virtual BodySide Side { get; set; }
        public virtual bool CombinedUnit { get; protected set; }
        public virtual ITemplate Template { get; set; }
        public virtual IUnitType UnitType { get; set; }

        public virtual ICombinedUnitType CombinedUnitType {
            get { return _combinedUnitType; }
            set {
                _combinedUnitType = value;
                NotifyOnPropertyChanged("CombinedUnitType");
            }
        }

        public virtual IList<ITemplateUnit> TemplateUnits { get; set; }
        public virtual IList<IDataGraph> VisiblePanels { get; set; }

        public virtual string UnitTypeName {
            get { return CombinedUnitType.Name; }
        }

        public virtual string UnitTypeFullName {
            get { return _unitTypeFullName; }
        }

        public virtual int PreferredChannel { get; }

        public virtual ISensor PreferredSensor {
            get { return _preferredSensor; }
            set {
                _preferredSensor = value;
                if (value is SoftSensor softSensor)
                    softSensor.TemplateUnit = this;
                NotifyOnPropertyChanged("PreferredSensor");
            }
        }

        public virtual IUnit PreferredUnit { get; set; }

        /// <summary>
        /// Ceras leaves Color out of serialization. Each assignment pushes the colour to
        /// PreferredSensor when one exists. It also resolves IAppDataManager through
        /// Caliburn.Micro's IoC and persists the whole unit, so setting Color writes to storage and
        /// needs the container to be ready. No PropertyChanged is raised.
        /// </summary>
        [Exclude]
        public virtual int Color {
            get { return _color; }
            set {
                _color = value;
                if (PreferredSensor != null)
                    PreferredSensor.Color = value;
                IoC.Get<IAppDataManager>().Persist(this);
            }
        }

        public virtual IList<IEmgNormalization> Normalizations { get; set; }
        public virtual IList<ISensor> AvailableSensors { get; set; }
        public virtual bool TimestampAdjusted { get; set; }

        public virtual int UnitTypeMseId {
            get { return 0; }
        }

        public virtual int UnitTypeMbId {
            get { return 0; }
        }

        public virtual int CombinedUnitTypeId {
            get { return CombinedUnitType.CombinedUnitTypeId; }
        }

        public virtual string[] DataDescription {
            get { return CombinedUnitType.DataDescription; }
        }

        public virtual bool PartialUnit { get; set; }
        public virtual bool System { get; set; }
        public virtual bool CustomName { get; set; }
        public virtual bool ThePartOfCombinedUnit { get; set; }

        public virtual BodySide CombinedUnitSide {
            get { return Side; }
        }

        /// <summary>
        /// A new list is built on every read. It holds the single byte 14 only for combined unit
        /// type 3 and is empty for every other type.
        /// </summary>
        public virtual List<byte> SensorsDataAvailable {
            get {
                var available = new List<byte>();
                if (CombinedUnitTypeId == Constants.ForcePoleSensor)
                    available = new List<byte> { 14 };
                return available;
            }
        }

        public virtual CalculationIds CalculationId { get; set; }
        public virtual bool IsStepDetection { get; set; }
        public virtual bool IsStartTrigger { get; set; }

        public virtual bool IsLinkable {
            get { return false; }
        }

        public virtual IMuscle Muscle { get; set; }
        public virtual bool CanAttachUnit { get; set; }
        public virtual bool DataFullyTransferred { get; set; }
        public virtual long ImpExpLinkId { get; set; }
        public virtual ITemplateUnit CombinedTempUnit { get; set; }
        public virtual bool SensorAssigned { get; }
        public virtual TestConditionCode TestCondition { get; set; }
        #endregion

        #region Methods =============================================================================

        /// <summary>
        /// Does nothing when no type is set or a sensor already exists, so repeated calls keep the
        /// first sensor. Type ids 1, 2 and 3 build a dual force, dual force plate or force pole
        /// sensor from the unit type, with a null first argument. Any other id leaves
        /// PreferredSensor null. Assigning through the property raises PropertyChanged for
        /// PreferredSensor.
        /// </summary>
        public virtual void CreateSensor() {
            if (CombinedUnitType == null)
                return;
            if (PreferredSensor != null)
                return;

            switch (CombinedUnitType.CombinedUnitTypeId) {
                case Constants.DualForceSensor:
                    var dualForceSensor = new DualForceSensor(null, CombinedUnitType);
                    PreferredSensor = dualForceSensor;
                    return;
                case Constants.DualForcePlate:
                    var dualForcePlateSensor = new DualForcePlateSensor(null, CombinedUnitType);
                    PreferredSensor = dualForcePlateSensor;
                    return;
                case Constants.ForcePoleSensor:
                    var forcePoleSensor = new ForcePoleSensor(null, CombinedUnitType);
                    PreferredSensor = forcePoleSensor;
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Reports every person as normalized, while the two getters below always return null.
        /// </summary>
        public virtual bool IsEmgNormalized(IPerson person) {
            return true;
        }

        public virtual IEmgNormalization GetEmgNormalization(IPerson person, bool checkDate = true) {
            return null;
        }

        public virtual List<IEmgNormalization> GetEmgNormalizations(IPerson person) {
            return null;
        }

        /// <summary>
        /// A combined unit has no device of its own, so there is no unit to attach.
        /// </summary>
        public virtual void AttachUnit() {
        }

        /// <summary>
        /// The offline sensor becomes the combined sensor.
        /// </summary>
        public virtual void AssignOfflineSensor(ISensor sensor) {
            PreferredSensor = sensor;
        }

        public virtual void UpdateSensorsProperties() {
        }

        public virtual void SetProperty(string key, string value) {
        }

        /// <summary>
        /// Returns an empty string for every key, and SetProperty stores nothing, so values set on
        /// a combined unit cannot be read back.
        /// </summary>
        public virtual string GetProperty(string key) {
            return string.Empty;
        }

        /// <summary>
        /// A null template yields null. The copy carries over name, primary flag, type, side and
        /// import/export link id, while visibility, colour, sensor and panels take the constructor
        /// defaults. Each child is copied through its own Copy(ITemplateUnit), with the new copy
        /// passed as the argument. Example: a unit with two children gives a copy whose
        /// TemplateUnits holds two entries, one per child.
        /// </summary>
        public virtual ITemplateUnit Copy(ITemplate template) {
            if (template == null)
                return null;

            var copy = new CombinedTemplateUnit {
                Name = _name,
                IsPrimary = IsPrimary,
                Template = template,
                CombinedUnitType = CombinedUnitType,
                Side = Side,
                ImpExpLinkId = ImpExpLinkId
            };
            foreach (var unit in TemplateUnits)
                copy.TemplateUnits.Add(unit.Copy(copy));
            return copy;
        }

        public virtual ITemplateUnit Copy(ITemplateUnit templateUnit) {
            return null;
        }

        public virtual void UpdateColor(int color) {
        }

        public virtual void SetLaserDistanceOffset(string offset) {
        }

        public virtual void ClearProperties() {
        }

        /// <summary>
        /// The handler is read into a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        private void NotifyOnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
