using System.Windows.Controls;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;

namespace Privivia.ObdeRex.Controls
{
    public abstract class ChartControl : UserControl
    {
        /// <summary>
        /// This is a struct, so it is copied on assignment, and it holds System.Drawing colors
        /// rather than WPF ones.
        /// </summary>
        protected ChartControlTheme ChartControlTheme;

        /// <summary>
        /// Only "Light" and "Dark" are registered. Any other name throws KeyNotFoundException.
        /// Until a theme is set, the struct holds defaults, so the getter returns null.
        /// </summary>
        public string Theme
        {
            get { return ChartControlTheme.Name; }
            set { ChartControlTheme = ChartControlThemes.NamedInstance[value]; }
        }

        /// <summary>
        /// Initialize the chart with the given settings.
        /// 
        /// This has to be done each time the settings has changed.
        /// </summary>
        public abstract void InitializeChart();

        /// <summary>
        /// Adds a plot to the chart if it doesn't already exist.
        /// </summary>
        public abstract void AddPlot(ISensor sensor, params object[] arguments);

        public abstract void RemovePlot(ISensor sensor);

        public abstract void Reset();

        /// <summary>
        /// Changes the value in the sensor with the given x and y value
        /// </summary>
        public abstract void SetValue(ISensor sensor, double x, double y);
    }
}
