/*
 * Links a variable to the template units it belongs to, with a visibility flag.
 */
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Interfaces.Template
{
    public interface IDataGraph
    {
        // Specific DataGraph's DataVisualization in a template
        // Represents unique section in a TempalateUnit for StickFigureGraphic Visualizations
        int DataGraphId { get; }
        ITemplateUnit TemplateUnit { get; set; }

        // Specific DataVisualization's section in a CombinedTemplateUnit
        // Used in SF-Stickman-Capsule to store sections associated with combined template unit
        ITemplateUnit CombinedTemplateUnit { get; set; }
        bool Visible { get; set; }
        Variable Variable { get; set; }

        /// <summary>
        /// TemplateUnit, CombinedTemplateUnit and TemplateSensor are all typed ITemplateUnit, so
        /// one data graph can refer to up to three template units.
        /// </summary>
        ITemplateUnit TemplateSensor { get; set; }
    }
}
