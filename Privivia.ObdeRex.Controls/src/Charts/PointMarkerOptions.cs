using System.Windows.Media;

namespace Privivia.ObdeRex.Controls.Charts
{
    /// <summary>
    /// The look of the point markers UpdatePointMarker gives a series.
    /// </summary>
    public class PointMarkerOptions
    {
        public Color Fill { get; set; }

        public Color Stroke { get; set; }

        public double StrokeThickness { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }
    }
}
