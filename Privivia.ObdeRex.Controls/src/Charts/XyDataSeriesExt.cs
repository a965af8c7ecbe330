/*
 * Extends SciChart's XY data series with a settable integer SeriesId; nothing else changes.
 */
using System;
using SciChart.Charting.Model.DataSeries;

namespace Privivia.ObdeRex.Controls.Charts
{
    public class XyDataSeriesExt<TX, TY> : XyDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        public int SeriesId { get; set; }
    }
}
