/*
 * Links one chart in a Blanket to the unit whose variable it plots. A graph refers either to a
 * plain TemplateUnit or to a CombinedTemplateUnit, and TemplateSensor hides which one it is.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Interfaces.Template;

namespace Privivia.ObdeRex.Domain.Entities.Template {
   /// <summary>
   /// Represents a visible chart in a Blanket.
   /// </summary>
   [Serializable]
   public class DataGraph : IDataGraph {

      public virtual int DataGraphId { get; protected set; }

      #region ITemplateUnit --------------------------------------------------------
      public virtual ITemplateUnit TemplateUnit { get; set; }
      public virtual ITemplateUnit CombinedTemplateUnit { get; set; }

      /// <summary>
      /// Reading prefers TemplateUnit over CombinedTemplateUnit when both are set. Writing routes
      /// by runtime type, and null or any other ITemplateUnit type is ignored, so assigning null
      /// never clears a link.
      /// </summary>
      public virtual ITemplateUnit TemplateSensor { 
         get {
            if(TemplateUnit != null)
               return TemplateUnit;
            if(CombinedTemplateUnit != null)
               return CombinedTemplateUnit;
            return null;
         }
         set {
            if (value is TemplateUnit)
               TemplateUnit = value;
            else {
               if (value is CombinedTemplateUnit) {
                  TemplateUnit = null;
                  CombinedTemplateUnit = value;
               }
            }
         }
      }
      #endregion


      /// <summary>
      /// Indicates whether the chart is visible in the Blanket.
      /// </summary>
      public virtual bool Visible { get; set; }

      /// <summary>
      /// Represents a measured variable for the respective sensor
      /// </summary>
      public virtual Variable Variable { get; set; }

      #region NHibernate -> DO NOT USE ------

      public DataGraph() {}
      #endregion

   }
}
