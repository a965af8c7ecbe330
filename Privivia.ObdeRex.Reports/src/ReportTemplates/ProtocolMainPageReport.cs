/*
 * The main page of a protocol report: the protocol and the template ids of the tests conducted in
 * it, which ReportsData.GetProtocolContent lists in the order of the protocol steps.
 */
using System.Collections.Generic;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    public class ProtocolMainPageReport : Telerik.Reporting.Report
    {
        public IProtocol Protocol { get; set; }
        public List<int> ConductedTests { get; set; } = new List<int>();
    }
}
