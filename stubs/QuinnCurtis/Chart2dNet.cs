// Stand-in for Quinn-Curtis chart2dnet (QCChart2D): a plain Windows Forms view that holds the chart objects added to it; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace com.quinncurtis.chart2dnet
{
    public class ChartObj
    {
        public const int X_AXIS = 0;
        public const int Y_AXIS = 1;

        public ChartAttribute ChartObjAttributes { get; private set; }

        public void SetChartObjAttributes(ChartAttribute attributes)
        {
            ChartObjAttributes = attributes;
        }

        public void SetColor(Color color)
        {
            Color = color;
        }

        public Color Color { get; private set; }
    }

    public class ChartView : UserControl
    {
        private readonly List<ChartObj> _chartObjects = new List<ChartObj>();

        public bool IsDesignMode => DesignMode;

        public IReadOnlyList<ChartObj> ChartObjects => _chartObjects;

        public void AddChartObject(ChartObj chartObject)
        {
            if (!_chartObjects.Contains(chartObject))
            {
                _chartObjects.Add(chartObject);
            }
        }

        public void DeleteChartObject(ChartObj chartObject)
        {
            _chartObjects.Remove(chartObject);
        }

        public void UpdateDraw()
        {
            Invalidate();
        }
    }

    public class ChartAttribute
    {
        public ChartAttribute(Color lineColor, double lineWidth, DashStyle lineStyle)
            : this(lineColor, lineWidth, lineStyle, lineColor)
        {
        }

        public ChartAttribute(Color lineColor, double lineWidth, DashStyle lineStyle, Color fillColor)
        {
            LineColor = lineColor;
            LineWidth = lineWidth;
            LineStyle = lineStyle;
            FillColor = fillColor;
        }

        public Color LineColor { get; set; }
        public double LineWidth { get; set; }
        public DashStyle LineStyle { get; set; }
        public Color FillColor { get; set; }
        public ChartGradient Gradient { get; set; }
    }

    public class ChartGradient
    {
        public ChartGradient(PhysicalCoordinates coordinates, int gradientType, Color[] colors, double[] stops, double angle)
        {
            Coordinates = coordinates;
            GradientType = gradientType;
            Colors = colors;
            Stops = stops;
            Angle = angle;
        }

        public PhysicalCoordinates Coordinates { get; }
        public int GradientType { get; }
        public Color[] Colors { get; }
        public double[] Stops { get; }
        public double Angle { get; }
    }

    public class PhysicalCoordinates
    {
        public double StartX { get; protected set; }
        public double StartY { get; protected set; }
        public double StopX { get; protected set; }
        public double StopY { get; protected set; }
        public RectangleF GraphBorder { get; private set; }

        public void SetGraphBorderDiagonal(double x1, double y1, double x2, double y2)
        {
            GraphBorder = RectangleF.FromLTRB((float)x1, (float)y1, (float)x2, (float)y2);
        }

        public void SetScaleStartY(double startY)
        {
            StartY = startY;
        }
    }

    public class CartesianCoordinates : PhysicalCoordinates
    {
        public CartesianCoordinates(double startX, double startY, double stopX, double stopY)
        {
            StartX = startX;
            StartY = startY;
            StopX = stopX;
            StopY = stopY;
        }
    }

    public class ElapsedTimeCoordinates : PhysicalCoordinates
    {
        public ElapsedTimeCoordinates(TimeSpan start, double startY, TimeSpan stop, double stopY)
        {
            StartX = start.TotalMilliseconds;
            StartY = startY;
            StopX = stop.TotalMilliseconds;
            StopY = stopY;
        }
    }

    public class Background : ChartObj
    {
        public Background(PhysicalCoordinates coordinates, int backgroundType, Color color)
        {
            Coordinates = coordinates;
            BackgroundType = backgroundType;
            SetColor(color);
        }

        public PhysicalCoordinates Coordinates { get; }
        public int BackgroundType { get; }
    }

    public class Axis : ChartObj
    {
        public Axis(PhysicalCoordinates coordinates, int axisType)
        {
            Coordinates = coordinates;
            AxisType = axisType;
        }

        public PhysicalCoordinates Coordinates { get; }
        public int AxisType { get; }
        public Color LineColor { get; set; }
    }

    public class LinearAxis : Axis
    {
        public LinearAxis(PhysicalCoordinates coordinates, int axisType) : base(coordinates, axisType)
        {
        }
    }

    public class ElapsedTimeAxis : Axis
    {
        public ElapsedTimeAxis(PhysicalCoordinates coordinates, int axisType) : base(coordinates, axisType)
        {
        }
    }

    public class AxisLabels : ChartObj
    {
        public Axis BaseAxis { get; set; }
        public Color FillColor { get; set; }
        public Color LineColor { get; set; }
        public Font TextFont { get; set; }
        public string TextString { get; set; }
    }

    public class NumericAxisLabels : AxisLabels
    {
    }

    public class ElapsedTimeAxisLabels : AxisLabels
    {
    }

    public class Grid : ChartObj
    {
        public Grid(Axis xAxis, Axis yAxis, int gridAxis, int gridType)
        {
            XAxis = xAxis;
            YAxis = yAxis;
            GridAxis = gridAxis;
            GridType = gridType;
        }

        public Axis XAxis { get; }
        public Axis YAxis { get; }
        public int GridAxis { get; }
        public int GridType { get; }
        public double LineWidth { get; private set; }
        public DashStyle LineStyle { get; private set; }

        public void SetLineWidth(double width)
        {
            LineWidth = width;
        }

        public void SetLineStyle(DashStyle style)
        {
            LineStyle = style;
        }
    }

    public class SimpleLinePlot : ChartObj
    {
        public SimpleLinePlot(PhysicalCoordinates coordinates, object dataset, ChartAttribute attribute)
        {
            Coordinates = coordinates;
            Dataset = dataset;
            SetChartObjAttributes(attribute);
        }

        public PhysicalCoordinates Coordinates { get; }
        public object Dataset { get; }
    }
}
