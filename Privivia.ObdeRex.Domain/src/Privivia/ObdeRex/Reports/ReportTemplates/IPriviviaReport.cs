/*
 * A report template's contract: the test data, protocol and person it reports on, whether it is
 * the main page, a logo bitmap, and a way to clear its content.
 */
using System.Drawing;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Reports.ReportTemplates;

public interface IPriviviaReport
{
    public ITestBase Data { get; }

    public IProtocol Protocol { get; }

    public IPerson Person { get; }

    public bool IsMainPage { get; }

    public Bitmap Logo { get; }

    public void ClearReport();
}
