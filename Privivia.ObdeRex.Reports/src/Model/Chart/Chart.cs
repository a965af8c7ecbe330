/*
 * Describes a whole chart: its title and type, one X axis and any number of Y axes, legend
 * settings, ScottPlot bars and ticks, manual legend items, text and tick styles, and annotations.
 * The constructors create every list and style object, so these start empty or default rather than
 * null. XAxis is whatever was passed in, and Bars and Ticks start null. YAxisAlignment only ever
 * stores Left or Right.
 */
using Privivia.ObdeRex.Reports.Enums;
using Privivia.ObdeRex.Reports.Model.Chart.Styles;
using ScottPlot;
using MatplotlibLineStyle = ScottPlot.LineStyle;

namespace Privivia.ObdeRex.Reports.Model.Chart;

public class Chart
{
    private AxisAlignment _yAxisAlignment;

    /// <summary>
    /// Chains to the other constructor with a null axis, so a chart built this way starts with
    /// XAxis null.
    /// </summary>
    public Chart() : this(null)
    {
        
    }

    public Chart(Axis xAxis)
    {
        XAxis           = xAxis;
        YAxles          = new List<Axis>();
        LegendStyle     = new LegendStyle();
        ManualLegendItems = new List<LegendItem>();
        TextStyle       = new AxisTextStyle();
        TickStyle       = new AxisTickStyle();
        Annotations      = new List<AnnotationStyle>();
    }

    public string           Title             { get; set; }
    public ChartType        Type              { get; set; }
    public Axis             XAxis             { get; set; }
    public List<Axis>       YAxles            { get; set; }
    public LegendStyle      LegendStyle       { get; set; }

    /// <summary>
    /// Top or Bottom is stored as Left; for example, assigning AxisAlignment.Top and reading it
    /// back gives Left. Before any assignment the backing field holds Left, the enum's first
    /// member.
    /// </summary>
    public AxisAlignment YAxisAlignment
    {
        get => _yAxisAlignment;
        set
        {
            switch (value)
            {
                case AxisAlignment.Left or AxisAlignment.Right:
                    _yAxisAlignment = value;
                    break;
                default:
                    _yAxisAlignment = AxisAlignment.Left;
                    break;
            }
        }
    }
   
    public bool                  FloatingY       { get; set; }
    public bool                  FloatingX       { get; set; }
    public bool                  IsFrameless     { get; set; }
   
    public Bar[]                 Bars            { get; set; }
    public Tick[]                Ticks           { get; set; }
    public List<LegendItem>      ManualLegendItems { get; set; }
    public AxisTextStyle         TextStyle       { get; set; }
    public AxisTickStyle         TickStyle       { get; set; }
    public List<AnnotationStyle> Annotations      { get; set; }
}
