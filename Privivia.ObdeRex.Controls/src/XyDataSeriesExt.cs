using System;
using SciChart.Charting.Model.DataSeries;

namespace Privivia.ObdeRex.Controls
{
    /// <summary>
    /// So we can identify series on data update
    /// </summary>
    public class XyDataSeriesExt<TX, TY> : XyDataSeries<TX, TY>
        where TY : IComparable
        where TX : IComparable
    {
        /// <summary>
        /// Defaults to 0 until set, so unset series share one id.
        /// </summary>
        public int SeriesId { get; set; }

        public XyDataSeriesExt()
        {
        }
    }
}
