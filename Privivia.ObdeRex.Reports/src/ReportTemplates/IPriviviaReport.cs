/*
 * Contract for a report page: the test data, protocol, person and logo it renders, whether it is
 * the main page, and a way to clear it.
 */
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using System.Drawing;

#pragma warning disable 1591

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    public interface IPriviviaReport
    {
        ITestBase Data { get; }
        IProtocol Protocol { get; }
        IPerson Person { get; }
        bool IsMainPage { get; }
        Bitmap Logo { get; }
        void ClearReport();
    }

}
