/*
 * Declares the contract for a test template: the stored settings that describe a kind of test, the
 * template units it is built from, and a key/value settings bag that code can extend. Callers edit
 * the template through its properties and the property methods, change its units with
 * AddTemplateUnit and RemoveTemplateUnit, and persist with Save. Copy and Clone produce new
 * templates, while UndoChanges and Update take their values from another ITemplate.
 * PropertyChanged lets bound views follow edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Instructions;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.ViewModels.Test;

namespace Privivia.ObdeRex.Domain.Interfaces.Template
{
    public interface ITemplate
    {
        #region Events

        /// <summary>
        /// Raised so bound views can follow edits; ITemplateGroup and ITemplateUnit declare the
        /// same event, so templates, groups and units can all be observed in the same way.
        /// </summary>
        event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Db model

        int TemplateId { get; set; }
        string Name { get; set; }
        string SubName { get; set; }
        /// <summary>
        /// FullName and SubNameOrName have no setter, so through this interface callers change them
        /// only by way of Name and SubName.
        /// </summary>
        string FullName { get; }
        string SubNameOrName { get; }
        string Description { get; set; }
        bool System { get; set; }
        bool Obsolete { get; set; }
        bool HasTests { get; set; }
        TestSide Side { get; set; }
        string AppVersion { get; set; }
        DateTime Created { get; set; }
        DateTime LastUsed { get; set; }
        string LastUsedGui { get; }
        bool SideSelected { get; set; }
        /// <summary>
        /// DynamicLoad is read-only while LoadType is settable; callers choose the load through
        /// LoadType and only read DynamicLoad.
        /// </summary>
        bool DynamicLoad { get; }
        TestLoadType LoadType { get; set; }
        float ExternalLoad { get; set; }
        int BodyWeightPercentage { get; set; }
        int BodyWeightIncluded { get; set; }
        int AlteredBodyWeightIncluded { get; set; }
        /// <summary>
        /// This string has no setter, so through this interface template settings are changed only
        /// with SetProperty, SetProperties, RemoveProperty, RemovePropertiesStartsWith and the
        /// ClearProperties overloads, and read with GetProperty and GetProperties.
        /// </summary>
        string Properties { get; }
        string Rfd { get; set; }
        bool ExtraSensorsMandatory { get; set; }
        ITestCondition Condition { get; set; }
        ITemplateUnit PrimaryUnitType { get; set; }
        ITestType TestType { get; set; }
        IInstruction Instruction { get; set; }
        TestTrigger Trigger { get; set; }
        SystemOfMeasurement SoM { get; set; }
        LengthMeasurement LengthMeasurement { get; set; }

        #endregion Db model

        #region Collections

        /// <summary>
        /// UnitTypes is a concrete List with no setter, while CombinedUnitTypes is a settable
        /// IList. AddTemplateUnit and RemoveTemplateUnit are the declared ways to change the
        /// template's units one at a time.
        /// </summary>
        List<ITemplateUnit> UnitTypes { get; }

        /// <summary>
        /// Contains all units linked to this Template (not Unit)
        /// </summary>
        IList<ITemplateUnit> CombinedUnitTypes { get; set; }

        IList<INoiseLevel> NoiseLevels { get; set; }

        /// <summary>
        /// View, Vdur, Valt videos, images
        /// </summary>
        IList<IMedia> MediaCollection { get; set; }

        IList<ITemplateGroup> TemplateGroups { get; set; }

        /// <summary>
        /// ManualConditions, ManualProperties and ManualScores all hold ManualTestProperty items,
        /// so an item's role is given by the list that holds it and not by its type.
        /// </summary>
        IList<ManualTestProperty> ManualConditions { get; set; }

        IList<ManualTestProperty> ManualProperties { get; set; }
        IList<IDataGraph> VisiblePanels { get; }
        IList<ManualTestProperty> ManualScores { get; set; }

        /// <summary>
        /// A list with property numbers to show
        /// </summary>
        IList<PropertyOfInterest> PropertiesOfInterest { get; set; }

        #endregion Collections

        #region Other

        /// <summary>
        /// If it is possible to change for example model type (in newly created or copied template)
        /// </summary>
        bool Editable { get; set; }

        /// <summary>
        /// Removable has no setter, while Removed is settable; one is a read-only answer and the
        /// other a flag that callers can set.
        /// </summary>
        bool Removable { get; }
        /// <summary>
        /// StartModeString is a read-only property, and GetStartModeString and GetStartMode below
        /// are methods; callers that need the start mode can use either the property or the
        /// methods.
        /// </summary>
        string StartModeString { get; }
        bool DynaSelectableLoad { get; }
        bool DynaLoadPercent { get; }
        bool DynaVelocityControl { get; }
        bool TimerBasedTest { get; }
        bool Removed { get; set; }
        /// <summary>
        /// This count has no setter; GetDynaMarkers returns the markers themselves, keyed by int in
        /// a SortedDictionary.
        /// </summary>
        int DynaMarkersCount { get; }

        /// <summary>
        /// Helper for import logic
        /// </summary>
        IList<ITemplateUnit> UnitsToDelete { get; set; }

        // For sets and records and dyna tests. I.e.: Add force to velocity (or the other way round)
        Guid StandardId { get; }
        /// <summary>
        /// The explicit public modifier changes nothing, because interface members are public by
        /// default.
        /// </summary>
        public bool Dyna2GearEnabled { get; set; }
        IList<DstPosition> DstPositions { get; set; }
        #endregion Other

        #region Methods

        void ClearProperties();
        void ClearProperties(IEnumerable<string> properties);

        /// <summary>
        /// Allows to add more settings properties from code
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        void SetProperty(string key, string value);

        /// <summary>
        /// Sets new values for properties. Not all values have to be updated. Some might remain empty
        /// </summary>
        /// <param name="properties"></param>
        void SetProperties(Dictionary<string, string> properties);

        List<string> GetAllRegisteredCd();

        /// <summary>
        /// C = Cell counts D = Distances
        /// </summary>
        /// <returns></returns>
        List<int> GetAllCellsDistances();

        /// <summary>
        /// //Returns a list of markers in descending order: Dynamic Person ID, Dynamic Image in Person ID, Stick Id
        /// </summary>
        /// <returns></returns>
        SortedDictionary<int, List<KeyValuePair<string, float>>> GetDynaMarkers();

        /// <summary>
        /// Removes specified property from template properties
        /// </summary>
        /// <param name="key"></param>
        void RemoveProperty(string key);

        /// <summary>
        /// Removes all properties starting with the specified key. Helpful to remove specific group of properties (RFD for example)
        /// </summary>
        /// <param name="key"></param>
        /// <param name="caseSensitive"></param>
        void RemovePropertiesStartsWith(string key, bool caseSensitive = false);

        /// <summary>
        /// Returns property collection containing saved settings
        /// </summary>
        /// <returns></returns>
        Dictionary<string, string> GetProperties();


        /// <summary>
        ///  Returns property for specified key or empty string
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        string GetProperty(string key);

        /// <summary>
        /// Returns comma separated list of units in correct order
        /// </summary>
        /// <returns></returns>
        string GetStartModeString();

        /// <summary>
        /// Returns StartMode enum based on number of stored units
        /// </summary>
        /// <returns></returns>
        StartModes GetStartMode();

        /// <summary>
        /// Returns copied template
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        Entities.Template.Template Copy(TemplateCopyContext context);

        /// <summary>
        /// Returns copied template - a new unsaved (!) test.
        /// </summary>
        /// <returns></returns>
        ITemplate Clone();

        /// <summary>
        /// The caller supplies the template to restore values from, so it must keep such a copy
        /// from before the edits began; Clone is one declared way to get that copy.
        /// </summary>
        void UndoChanges(ITemplate originalTemplate);

        void ClearAllUnits(TemplateUnitsToDelete option);

        #region Dal

        /// <summary>
        /// PersistImuData defaults shouldPersist to true, so a call without an argument turns
        /// persistence on and only an explicit false turns it off.
        /// </summary>
        void Notify();
        void PersistImuData(bool shouldPersist = true);

        /// <summary>
        /// Saves properties of template in database
        /// </summary>
        void Save();

        /// <summary>
        /// AddTemplateUnit returns nothing, while RemoveTemplateUnit returns a bool that callers
        /// can check to learn whether the removal went through.
        /// </summary>
        void AddTemplateUnit(ITemplateUnit templateUnit);
        bool RemoveTemplateUnit(ITemplateUnit templateUnit);


        #endregion Dal

        // These methods provide Standard Test ID -related functionality.
        // Standard ID means that in Dynamic Style + Concentric Primary tests one, returns emg for second test that
        // would be its force back version. E. g. you can export RFD, Fmax, Fave etc. for Isokinetic together with emg results.
        // Also you can change force (emg) scale and export "bare voltage" EMG
        // It does not work, if Trigger is not enabled or test is timer-based.
        // Also, it works only if it is from the same test template, on the same side and part of the first test was processed succesfully to be able to send it to PC.
        // If you set a trigger somewhere in the middle of the test, the standard unit will also show only from this point of time onward.
        void UpdateStandardId(Guid standardId = default);
        /// <summary>
        /// StandardId has no setter, so UpdateStandardId and RemoveStandardId are the declared ways
        /// to change it.
        /// </summary>
        void RemoveStandardId();
        //Returns true if Dynamic Force has set specific gear (sensor linked to UnitType "DynaWithGear"), required sensor was found and attached to Dynamic Force
        bool IsDynaMainSensor();

        void UpdateSensorsLinkId();
        /// <summary>
        /// Update and UndoChanges both take another ITemplate as input; here the other template is
        /// named source.
        /// </summary>
        void Update(ITemplate source);

        #endregion Methods
    }
}
