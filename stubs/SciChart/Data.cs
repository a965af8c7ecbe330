// Stand-in for SciChart's data side (SciChart.Data.Model, SciChart.Core.Extensions, SciChart.Charting.Model): ranges, XY data series that keep their points, and series view models.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SciChart.Data.Model
{
    public interface IRange
    {
        IComparable Min { get; set; }
        IComparable Max { get; set; }
        bool IsZero { get; }
    }

    public class DoubleRange : IRange
    {
        public DoubleRange()
        {
        }

        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }

        public double Max { get; set; }

        public bool IsZero => Math.Abs(Max - Min) <= double.Epsilon;

        IComparable IRange.Min { get => Min; set => Min = Convert.ToDouble(value); }

        IComparable IRange.Max { get => Max; set => Max = Convert.ToDouble(value); }
    }
}

namespace SciChart.Core.Extensions
{
    public static class ComparableExtensions
    {
        /// <summary>The value as a DateTime: a DateTime as it is, a number as ticks.</summary>
        public static DateTime ToDateTime(this IComparable comparable)
        {
            return comparable is DateTime dateTime ? dateTime : new DateTime(Convert.ToInt64(comparable));
        }
    }
}

namespace SciChart.Charting.Model.DataSeries
{
    public interface IDataSeries
    {
        string SeriesName { get; set; }
        int Count { get; }
        IComparable YMax { get; }
        IComparable YMin { get; }
        void Clear();
    }

    /// <summary>Points kept in x order (or in arrival order when AcceptsUnsortedData).</summary>
    public class XyDataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TX> _xValues = new List<TX>();
        private readonly List<TY> _yValues = new List<TY>();

        public string SeriesName { get; set; }

        public bool AcceptsUnsortedData { get; set; }

        public IList<TX> XValues => _xValues;

        public IList<TY> YValues => _yValues;

        public int Count => _xValues.Count;

        /// <summary>The largest y value; default(TY) while the series is empty.</summary>
        public IComparable YMax => _yValues.Count == 0 ? default(TY) : _yValues.Max();

        /// <summary>The smallest y value; default(TY) while the series is empty.</summary>
        public IComparable YMin => _yValues.Count == 0 ? default(TY) : _yValues.Min();

        /// <summary>
        /// While AcceptsUnsortedData is false, this stub walks back past every larger x and inserts
        /// the point there, so appending x 2 to 1, 3 gives 1, 2, 3, and an equal x goes after the
        /// ones already present; SciChart instead throws InvalidOperationException on an unsorted
        /// append to such a series.
        /// </summary>
        public void Append(TX x, TY y)
        {
            var index = _xValues.Count;
            if (!AcceptsUnsortedData)
            {
                while (index > 0 && _xValues[index - 1].CompareTo(x) > 0)
                {
                    index--;
                }
            }
            _xValues.Insert(index, x);
            _yValues.Insert(index, y);
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            foreach (var (xValue, yValue) in x.Zip(y))
            {
                Append(xValue, yValue);
            }
        }

        /// <summary>Sets the y value of the first point at x; no point at x changes nothing.</summary>
        public void Update(TX x, TY y)
        {
            var index = _xValues.IndexOf(x);
            if (index >= 0)
            {
                _yValues[index] = y;
            }
        }

        public void Remove(TX x)
        {
            var index = _xValues.IndexOf(x);
            if (index >= 0)
            {
                RemoveAt(index);
            }
        }

        public void RemoveAt(int index)
        {
            _xValues.RemoveAt(index);
            _yValues.RemoveAt(index);
        }

        public void Clear()
        {
            _xValues.Clear();
            _yValues.Clear();
        }
    }
}

namespace SciChart.Charting.Model.ChartSeries
{
    using SciChart.Charting.Model.DataSeries;
    using SciChart.Charting.Visuals.RenderableSeries;

    public interface IChartSeriesViewModel
    {
        IDataSeries DataSeries { get; set; }
        IRenderableSeries RenderSeries { get; set; }
    }

    public class ChartSeriesViewModel : IChartSeriesViewModel
    {
        public ChartSeriesViewModel(IDataSeries dataSeries, IRenderableSeries renderSeries)
        {
            DataSeries = dataSeries;
            RenderSeries = renderSeries;
            if (renderSeries != null)
            {
                renderSeries.DataSeries = dataSeries;
            }
        }

        public IDataSeries DataSeries { get; set; }

        public IRenderableSeries RenderSeries { get; set; }
    }
}
