/*
 * Holds one row of fifteen string cells, Col1 to Col15. The class gives no meaning or formatting
 * to any cell, so the code that fills a row decides what each column holds.
 */
namespace Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects
{
    public class SpeedTestAnalysisDataContainer
    {
        public string Col1 { get; set; }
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

        public SpeedTestAnalysisDataContainer() { }
    }
}
