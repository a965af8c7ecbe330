/*
 * Renders a postural sway test as a static image. The constructor picks one data unit and plots
 * its samples and an area series on an off-screen SciChart chart with equal, fixed axis ranges. It
 * then exports that chart as a bitmap for the ChartImage element, which is why chart interaction
 * is switched off. SharedVisibleRange raises change notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Privivia.ObdeRex.Domain.Annotations;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;
using Color = System.Windows.Media.Color;

namespace Privivia.ObdeRex.Controls.Charts;

public partial class PosturalSwayChartControl : UserControl, INotifyPropertyChanged
{
    private readonly ITestData _testData;
    private readonly SciChartXyPlotChartControl _chart;

    private IRange _sharedVisibleRange;

    public PosturalSwayChartControl(PosturalSwayTest test)
    {
        test.GetData();
        // Takes the first primary unit with UnitTypeMseId 3, or null if none matches.
        _testData = test.Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == 3);

        _chart = new SciChartXyPlotChartControl();
        _chart.ToggleMouseEvents(false);
        _chart.MouseEnterLeave(false);
        _chart.ToggleKeyDown(false);
        _chart.SetModifiers(GraphModifiers.None);
        _chart.AddSeries("COP", 0);
        _chart.AddSeries("COP_AREA", (int)new IntToColorConverter().ConvertBack(Colors.Red, typeof(int), null, null));
        _chart.SetChartName("CopChart");
        _chart.YAutoRange(AutoRange.Never, AxisIds.RightAxisId);
        _chart.XAutoRange(AutoRange.Never);
        _chart.SharedRange = true;
        // Plotting and range setup must finish before the export below, which captures the chart
        // as it stands.
        UpdateChartData();

        var imageSource = GenerateChartImage();

        // ChartImage exists only after InitializeComponent, so the bitmap is built first and
        // assigned afterwards.
        InitializeComponent();

        ChartImage.Source = imageSource;
    }

    private void UpdateChartData()
    {
        var listOfData = _testData.RawData.Select(t => t.Value).OrderBy(d => d[0]).ToList();
        var posturalData = new List<object[]>();
        // Drops the first 1000 sorted samples when there are more than 1000; e.g. 1500 samples
        // keep indices 1000 to 1499, while 1000 or fewer are all kept.
        if (listOfData.Count > 1000)
        {
            posturalData = listOfData.ToList().GetRange(1000, listOfData.Count - 1000);
        }
        else
        {
            posturalData = listOfData.ToList();
        }
        var values = PosturalSwayTest.GetAreaValues(posturalData, null, null);
        var myListX = values.Select(t => t[1]).ToList();
        var myListY = values.Select(t => t[2]).ToList();
        
        _chart.AddRange("COP", myListX, myListY);

        var maxX = myListX.Max(t => Math.Abs(t));
        var maxY = myListY.Max(t => Math.Abs(t));
        // One half-width serves both axes, so the plot stays square and centred on zero; e.g. maxX
        // 4 and maxY 5 give 5 plus 10% padding, so both axes span -5.5 to 5.5.
        var biggest = maxX >= maxY ? maxX : maxY;
        var padding = biggest * 0.1;
        _chart.XAxisVisibleRange(-biggest - padding, biggest + padding);
        _chart.YAxisVisibleRange(-biggest - padding, biggest + padding);

        // Passes the same samples again with the extra true argument; the points returned feed the
        // red COP_AREA series.
        var pasuroValues = PosturalSwayTest.GetAreaValues(posturalData, null, null, true);
        myListX = new List<double>(pasuroValues.Select(data => data[1]).ToList());
        myListY = new List<double>(pasuroValues.Select(data => data[2]).ToList());
        _chart.AddRange("COP_AREA", myListX, myListY);
    }

    private BitmapSource GenerateChartImage()
    {
        if (_chart == null)
        {
            return null;
        }

        var tempSurface = _chart.GetSciChartSurface();
        // Fixing the size makes the exported bitmap 800 by 800, square like the axis ranges.
        tempSurface.Height = 800;
        tempSurface.Width = 800;
        var imageSource = tempSurface.ExportToBitmapSource();

        return imageSource;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public IRange SharedVisibleRange
    {
        get => _sharedVisibleRange;
        set
        {
            _sharedVisibleRange = value;
            NotifyOnPropertyChanged();
        }
    }
}

/// <summary>
/// Adds only a settable SeriesId to SciChart's XyDataSeries.
/// </summary>
public class XyDataSeriesExt<TX, TY> : XyDataSeries<TX, TY>
    where TX : IComparable where TY : IComparable
{
    public int SeriesId { get; set; }
}
