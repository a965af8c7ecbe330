/*
 * Declares the contract for a template unit: one entry in a template's unit list that ties a unit
 * type or combined unit type to a body side, a colour, a preferred sensor and unit, and its own
 * key/value properties. A unit holds a back-reference to its Template, and combined units hold
 * their parts in TemplateUnits. Callers watch PropertyChanged and SensorChanged, make copies with
 * the two Copy overloads, and look up EMG normalization for a person.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Interfaces.Template
{
    public interface ITemplateUnit
    {
        #region Events

        event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// SensorChanged is raised separately from PropertyChanged, so code that follows sensor
        /// changes subscribes to both events.
        /// </summary>
        event SensorChangedEventHandler SensorChanged;

        #endregion Events

        #region Db model

        /// <summary>
        /// Id and TypeId have no setter, so through this interface a unit's identity is read-only.
        /// </summary>
        int Id { get; }
        int TypeId { get; }
        string Name { get; set; }
        string OptionalName { get; set; }
        BodySide Side { get; set; }
        bool IsPrimary { get; set; }
        bool CanBeIgnored { get; set; }
        bool IsVisible { get; set; }
        bool TimestampAdjusted { get; set; }
        int Color { get; set; }
        int UnitTypeMseId { get; }
        int UnitTypeMbId { get; }
        int CombinedUnitTypeId { get; }
        string UnitTypeName { get; }
        string UnitTypeFullName { get; }
        /// <summary>
        /// DataDescription is a read-only string array; IRawDataPanel and ICombinedUnitType also
        /// carry a DataDescription array.
        /// </summary>
        string[] DataDescription { get; }
        bool CustomName { get; set; }

        #endregion Db model

        #region Other

        /// <summary>
        /// Settable back-reference to the owning template; Copy(ITemplate) takes the template that
        /// the copy is to belong to.
        /// </summary>
        ITemplate Template { get; set; }
        bool System { get; set; }
        /// <summary>
        /// CombinedUnit, ThePartOfCombinedUnit and CombinedUnitSide are read-only, while
        /// PartialUnit is settable.
        /// </summary>
        bool CombinedUnit { get; }
        bool ThePartOfCombinedUnit { get; }
        bool PartialUnit { get; set; }
        BodySide CombinedUnitSide { get; }
        /// <summary>
        /// Read-only list of bytes; callers can read and change its contents but cannot replace the
        /// list.
        /// </summary>
        List<byte> SensorsDataAvailable { get; }
        int PreferredChannel { get; }
        //Not mapped, not saved in the DB
        bool PrimaryIsHidden { get; set; }
        ISensor PreferredSensor { get; set; }
        IUnit PreferredUnit { get; set; }
        IList<IDataGraph> VisiblePanels { get; set; }
        IList<ISensor> AvailableSensors { get; set; }
        IUnitType UnitType { get; set; }
        ICombinedUnitType CombinedUnitType { get; set; }

        #endregion Other

        #region Collections

        /// <summary>
        /// TemplateUnits holds child units and CombinedTempUnit a single unit, both of the same
        /// ITemplateUnit type, so units can nest.
        /// </summary>
        IList<ITemplateUnit> TemplateUnits { get; set; }
        ITemplateUnit CombinedTempUnit { get; set; }

        #endregion Collections

        #region Other

        CalculationIds CalculationId { get; set; }
        bool IsStepDetection { get; set; }
        bool IsStartTrigger { get; set; }
        bool IsLinkable { get; }
        IMuscle Muscle { get; set; }
        bool CanAttachUnit { get; set; }
        bool DataFullyTransferred { get; set; }

        /// <summary>
        /// Link from to the unit side from Step Test to Dyna Isometric/Concentric
        /// </summary>
        long ImpExpLinkId { get; set; }
        /// <summary>
        /// SensorAssigned has no setter; a sensor is supplied through PreferredSensor,
        /// AssignOfflineSensor or CreateSensor.
        /// </summary>
        bool SensorAssigned { get; }
        TestConditionCode TestCondition { get; set; }

        #endregion Other

        #region Methods

        /// <summary>
        /// Same string key/value pattern as the template's SetProperty and GetProperty, but each
        /// unit has its own store.
        /// </summary>
        void SetProperty(string key, string value);
        string GetProperty(string key);

        /// <summary>
        /// Removes all properties from collection
        /// </summary>
        void ClearProperties();

        /// <summary>
        /// Returns copy of this TemplateUnit and assign it to specified template (primary or combined), but doe not populates the db
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        ITemplateUnit Copy(ITemplate template);

        /// <summary>
        /// If template is null makes copy purely TemplateUnit with no references to any other entities
        /// </summary>
        /// <param name="template"></param>
        /// <returns></returns>
        ITemplateUnit Copy(ITemplateUnit templateUnit);
        /// <summary>
        /// UpdateColor is a method alongside the settable Color property, so a colour can be set in
        /// either of two ways.
        /// </summary>
        void UpdateColor(int color);
        void SetLaserDistanceOffset(string offset);
        void CreateSensor();
        /// <summary>
        /// All three EMG normalization lookups are made per person; GetEmgNormalization also takes
        /// a checkDate flag, while GetEmgNormalizations returns a list.
        /// </summary>
        bool IsEmgNormalized(IPerson person);
        IEmgNormalization GetEmgNormalization(IPerson person, bool checkDate);
        List<IEmgNormalization> GetEmgNormalizations(IPerson person);
        /// <summary>
        /// Use to attach new unit to sensor ini loaded from device (read sensors ini)
        /// </summary>
        void AttachUnit();
        /// <summary>
        /// AssignOfflineSensor takes the sensor as an argument, while AttachUnit takes none.
        /// </summary>
        void AssignOfflineSensor(ISensor sensor);
        void UpdateSensorsProperties();

        #endregion Methods
    }
}
