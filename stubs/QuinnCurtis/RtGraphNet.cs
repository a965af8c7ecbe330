// Stand-in for Quinn-Curtis rtgraphnet (real-time graphics): process variables that keep their readings, and the indicators, plots and scroll frame bound to them; nothing is drawn.
using System;
using System.Collections.Generic;
using com.quinncurtis.chart2dnet;

namespace com.quinncurtis.rtgraphnet
{
    public class RTProcessVar
    {
        private readonly List<(double X, double Y)> _dataset = new List<(double X, double Y)>();

        public RTProcessVar(string tagName, ChartAttribute attribute)
        {
            TagName = tagName;
            Attribute = attribute;
        }

        public string TagName { get; }
        public ChartAttribute Attribute { get; }
        public double MinimumValue { get; set; }
        public double MaximumValue { get; set; }
        public double DefaultMinimumDisplayValue { get; set; }
        public double DefaultMaximumDisplayValue { get; set; }
        public bool DatasetEnableUpdate { get; set; }
        public bool AutoTruncateDataset { get; set; }
        public double CurrentValue { get; private set; }
        public IReadOnlyList<(double X, double Y)> Dataset => _dataset;

        public void SetCurrentValue(double value)
        {
            SetCurrentValue(_dataset.Count, value);
        }

        /// <summary>Keeps the reading, clamped to Minimum/MaximumValue, in the dataset while DatasetEnableUpdate is on.</summary>
        public void SetCurrentValue(double x, double y)
        {
            CurrentValue = Math.Max(MinimumValue, Math.Min(MaximumValue, y));
            if (DatasetEnableUpdate)
            {
                _dataset.Add((x, CurrentValue));
            }
        }
    }

    public class RTMeterCoordinates : PhysicalCoordinates
    {
        /// <summary>
        /// This stub keeps only the arc's start angle, its end angle (start plus extent) and the
        /// value range, and drops positiveDirection, centerX, centerY and radius, which the
        /// rtgraphnet meter coordinates use to place and orient the arc.
        /// </summary>
        public RTMeterCoordinates(double startArcAngle, double arcExtent, double startValue, double stopValue, bool positiveDirection, double centerX, double centerY, double radius)
        {
            StartX = startArcAngle;
            StopX = startArcAngle + arcExtent;
            StartY = startValue;
            StopY = stopValue;
        }
    }

    public class RTSingleValueIndicator : ChartObj
    {
        public RTSingleValueIndicator(PhysicalCoordinates coordinates, RTProcessVar processVar)
        {
            Coordinates = coordinates;
            ProcessVar = processVar;
        }

        public PhysicalCoordinates Coordinates { get; }
        public RTProcessVar ProcessVar { get; }
    }

    public class RTBarIndicator : RTSingleValueIndicator
    {
        public RTBarIndicator(PhysicalCoordinates coordinates, RTProcessVar processVar, double barWidth, double barBase, ChartAttribute attribute, int barJustification, int barOrientation)
            : base(coordinates, processVar)
        {
            BarWidth = barWidth;
            BarBase = barBase;
            BarJustification = barJustification;
            BarOrientation = barOrientation;
            SetChartObjAttributes(attribute);
        }

        public double BarWidth { get; }
        public double BarBase { get; }
        public int BarJustification { get; }
        public int BarOrientation { get; }
        public double SegmentSpacing { get; set; }
        public double SegmentWidth { get; set; }
        public int SegmentValueRoundMode { get; set; }
        public double SegmentCornerRadius { get; set; }
        public int IndicatorSubType { get; set; }
        public ChartObj IndicatorBackground { get; } = new ChartObj();
    }

    public class RTMeterArcIndicator : RTSingleValueIndicator
    {
        public RTMeterArcIndicator(PhysicalCoordinates coordinates, RTProcessVar processVar) : base(coordinates, processVar)
        {
        }

        public int IndicatorSubtype { get; set; }
        public double InnerValueArcNormalized { get; set; }
        public double OuterValueArcNormalized { get; set; }
    }

    public class RTSimpleSingleValuePlot : RTSingleValueIndicator
    {
        public RTSimpleSingleValuePlot(PhysicalCoordinates coordinates, ChartObj plot, RTProcessVar processVar) : base(coordinates, processVar)
        {
            Plot = plot;
        }

        public ChartObj Plot { get; }
    }

    public class RTScrollFrame : ChartObj
    {
        private readonly List<RTProcessVar> _processVars = new List<RTProcessVar>();

        public RTScrollFrame(ChartView chartView, PhysicalCoordinates coordinates, int scrollMode)
        {
            ChartView = chartView;
            Coordinates = coordinates;
            ScrollMode = scrollMode;
        }

        public ChartView ChartView { get; }
        public PhysicalCoordinates Coordinates { get; }
        public int ScrollMode { get; }
        public int FastClipMode { get; set; }
        public int ScrollScaleModeY { get; set; }
        public double ScrollRescaleMargin { get; set; }
        public IReadOnlyList<RTProcessVar> ProcessVars => _processVars;

        public void AddProcessVar(RTProcessVar processVar)
        {
            _processVars.Add(processVar);
        }
    }
}
