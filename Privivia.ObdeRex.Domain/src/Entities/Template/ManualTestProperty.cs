/*
 * Backs the editor for a user-defined test property of a template: a ManualProperty kind, a
 * numeric value and a ManualTestUnit. The constructor fills two bindable lists of (display name,
 * enum int) pairs. SelectedProp and SelectedPropUnit translate between those pairs and the stored
 * enum values, raising PropertyChanged so a bound combo box follows. The two *BoxLoaded methods
 * pick a default entry for new templates and need Template to be set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Interfaces.Template;

namespace Privivia.ObdeRex.Domain.Entities.Template {

   /// <summary>
   /// Represents a property, defined by the user for a certain template.
   /// </summary>
   [Serializable]
   public class ManualTestProperty : INotifyPropertyChanged {

      private double _propValue;
      private BindableCollection<KeyValuePair<string, int>> _manualPropCollection;
      private BindableCollection<KeyValuePair<string, int>> _unitOfMeasurementCollection;

      #region Properties - Database ID's -----------------------------------------------
      public virtual int ManualTestPropertyId { get; set; }
      #endregion

      [field:NonSerialized]
      public virtual event PropertyChangedEventHandler PropertyChanged;
      public virtual ITemplate Template { get; set; }
      public virtual ManualProperty ManualProperty { get; set; }

      /// <summary>
      /// Manual test property (eg.Temperature)
      /// </summary>
      public virtual double PropValue {
         get { return _propValue; }
         set {
            _propValue = value;
            NotifyOnPropertyChanged("PropValue");
         }
      }

      public virtual ManualTestUnit UnitOfMeasurement { get; set; }

      /// <summary>
      /// Defines whether a property stores person status
      /// </summary>
      public virtual bool IsCondition { get; set; }

      /// <summary>
      /// Collection of ManualProperty enumeration
      /// </summary>
      public virtual BindableCollection<KeyValuePair<string, int>> ManualPropCollection {
         get { return _manualPropCollection; }
         set {
            _manualPropCollection = value;
            NotifyOnPropertyChanged("ManualPropCollection");
         }
      }

      /// <summary>
      /// Collection of ManualTestUnit enumeration
      /// </summary>
      public virtual BindableCollection<KeyValuePair<string, int>> UnitOfMeasurementCollection {
         get { return _unitOfMeasurementCollection; }
         set {
            _unitOfMeasurementCollection = value;
            NotifyOnPropertyChanged("UnitOfMeasurementCollection");
         }
      }

      /// <summary>
      /// Selected manual property KeyValuePair(Key = Enumeration description , Value = Enumeration int value)
      /// </summary>
      public virtual KeyValuePair<string, int> SelectedProp {
         get {
            // The key is rebuilt with FormatName exactly as in the constructor. If ManualProperty
            // is the value 0, which the list leaves out, no entry matches and the default pair
            // with a null Key comes back.
            string propName = FormatName(ManualProperty.ToString());
            int propValue = (int)ManualProperty;
            return ManualPropCollection.FirstOrDefault(t => t.Key == propName && t.Value == propValue);
         }
         set {
            // Assigning the default pair sets ManualProperty to 0.
            ManualProperty = (ManualProperty)value.Value;
            NotifyOnPropertyChanged("SelectedProp");
         }
      }

      /// <summary>
      /// Selected manual property unit of measurement KeyValuePair(Key = Enumeration description , Value = Enumeration int value)
      /// </summary>
      public virtual KeyValuePair<string, int> SelectedPropUnit {
         get {
            // Unit names are compared raw, without FormatName, matching how that list was filled.
            string propName = UnitOfMeasurement.ToString();
            int propValue = (int)UnitOfMeasurement;
            return UnitOfMeasurementCollection.FirstOrDefault(t => t.Key == propName && t.Value == propValue);
         }
         set {
            UnitOfMeasurement = (ManualTestUnit)value.Value;
            NotifyOnPropertyChanged("SelectedPropUnit");
         }
      }

      #region Constructor -----------------------------------------------------------

      /// <summary>
      /// ManualTestProperty class constructor.
      /// </summary>
      public ManualTestProperty() {
         ManualPropCollection = new BindableCollection<KeyValuePair<string, int>>();
         UnitOfMeasurementCollection = new BindableCollection<KeyValuePair<string, int>>();

         // Skips the enum member whose value is 0, so it never appears as a choice, while every
         // ManualTestUnit member is listed.
         foreach (var value in Enum.GetValues(typeof(ManualProperty))) {
            if ((int) value != 0) {
               string name = FormatName(value.ToString());
               ManualPropCollection.Add(new KeyValuePair<string, int>(name, (int)value));
            }
         }
         foreach (var value in Enum.GetValues(typeof (ManualTestUnit))) {
            UnitOfMeasurementCollection.Add(new KeyValuePair<string, int>(value.ToString(), (int) value));
         }
      }
      #endregion

      /// <summary>
      /// Makes a copy of an object with all its members set to the values passed.
      /// </summary>
      /// <param name="template">Template to which a property belongs to.</param>
      /// <returns>A copy of an object.</returns>
      public virtual ManualTestProperty Copy(Template template) {
         // Only ManualProperty, PropValue and UnitOfMeasurement are copied. IsCondition and the id
         // start at their defaults, and the constructor rebuilds both choice lists. CopyDummy does
         // the same but leaves Template null.
         return new ManualTestProperty()
         {
            Template = template,
            ManualProperty = ManualProperty,
            PropValue = PropValue,
            UnitOfMeasurement = UnitOfMeasurement
         };
      }

      /// <summary>
      /// Makes a copy of an object with no template reference set.
      /// </summary>
      /// <returns>A copy of an object without template reference set (for saving in template).</returns>
      public virtual ManualTestProperty CopyDummy() {
         return new ManualTestProperty()
         {
            Template = null,
            ManualProperty = ManualProperty,
            PropValue = PropValue,
            UnitOfMeasurement = UnitOfMeasurement
         };
      }

      public virtual void PropertyBoxLoaded() {
         // A new template (id 0), or a property missing from the list, falls back to the first
         // entry, or to the default pair when the list is empty. Otherwise the method only
         // re-raises the notification so the view reads the stored selection.
         if(Template.TemplateId == 0 || SelectedProp.Key == null) {
            SelectedProp = ManualPropCollection.FirstOrDefault();
            return;
         }
         NotifyOnPropertyChanged("SelectedProp");
      }

      public virtual void PropertyUnitBoxLoaded() {
         // There is no missing-entry check here, because the unit list holds every defined
         // ManualTestUnit value.
         if (Template.TemplateId == 0) {
            SelectedPropUnit =UnitOfMeasurementCollection.FirstOrDefault();
            return;
         }
         NotifyOnPropertyChanged("SelectedPropUnit");
      }

      /// <summary>
      /// Changes a property unit containted in a manual property combobox.
      /// </summary>
      public virtual void SelectProperty(KeyValuePair<string, int> selectedProp) {
         // Going through the setter keeps the PropertyChanged notification.
         SelectedProp = selectedProp;
      }

      /// <summary>
      /// Changes a property unit of measurement containted in a manual property combobox.
      /// </summary>
      public virtual void SelectUnitOfMeasurement(KeyValuePair<string, int> selectedUnit) {

         SelectedPropUnit = selectedUnit;


      }

      /// <summary>
      /// Formats a camel cased manual property name by placing spaces between each capitalized word.
      /// </summary>
      /// <returns>Formatted string</returns>
      public static string FormatName(string name){
         // Inserts a space in three places: between an uppercase run and a following capitalized
         // word, before any uppercase letter that follows a non-uppercase character, and after a
         // letter followed by a non-letter. The lookarounds match no characters, so nothing is
         // removed. Examples: "BodyTemperature" gives "Body Temperature", "HRMax" gives "HR Max"
         // and "Temp2" gives "Temp 2".
         var r = new Regex(@"
                (?<=[A-Z])(?=[A-Z][a-z]) |
                 (?<=[^A-Z])(?=[A-Z]) |
                 (?<=[A-Za-z])(?=[^A-Za-z])", RegexOptions.IgnorePatternWhitespace);
         return r.Replace(name, " ");
      }

      protected virtual void NotifyOnPropertyChanged(string propertyName = null) {
         // Copying the handler to a local keeps a concurrent unsubscribe from nulling it between
         // the check and the call.
         PropertyChangedEventHandler handler = PropertyChanged;
         if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
      }
   }
}
