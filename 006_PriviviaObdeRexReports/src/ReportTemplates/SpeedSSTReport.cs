/*
 * Gives the partial report class a reset that sets Person, Data and Protocol back to null.
 */
using Privivia.ObdeRex.Domain;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    public partial class SpeedSSTReport : Telerik.Reporting.Report, IPriviviaReport
    {
        public void ClearReport()
        {
            Person = null;
            Data = null;
            Protocol = null;
        }
    }
}
