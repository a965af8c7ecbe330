/*
 * Gives the partial report class a reset that sets Person, Data and Protocol back to null.
 */
using Privivia.ObdeRex.Domain;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    public partial class SpeedSSTReport : Telerik.Reporting.Report, IPriviviaReport
    {
        public Domain.Interfaces.Tests.ITestBase Data { get; private set; }
        public Domain.Interfaces.Protocol.IProtocol Protocol { get; private set; }
        public Domain.Interfaces.Person.IPerson Person { get; private set; }
        public bool IsMainPage { get; private set; }
        public System.Drawing.Bitmap Logo { get; private set; }

        public void ClearReport()
        {
            Person = null;
            Data = null;
            Protocol = null;
        }
    }
}
