/*
 * Holds one row of fifteen unlabelled analysis text cells, Col1 to Col15, with no units or logic,
 * and every cell stays null until set.
 */
using Privivia.ObdeRex.Domain.Interfaces.Report;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class SpeedTestAnalysisDataContainer : IReportDataContainer
    {
        // Analysis cell-values, if any

        public string Col1 { get; set; }
        /// <summary>
        /// Unlike the B, L and R triples in the speed test row, these cells form a single numbered
        /// run with no side split.
        /// </summary>
        public string Col2 { get; set; }
        public string Col3 { get; set; }
        public string Col4 { get; set; }
        public string Col5 { get; set; }
        public string Col6 { get; set; }
        public string Col7 { get; set; }
        public string Col8 { get; set; }
        public string Col9 { get; set; }
        public string Col10 { get; set; }
        public string Col11 { get; set; }
        public string Col12 { get; set; }
        public string Col13 { get; set; }
        public string Col14 { get; set; }
        public string Col15 { get; set; }
    }
}
