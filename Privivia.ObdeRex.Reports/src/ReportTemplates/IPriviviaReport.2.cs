/*
 * Defines what a report page exposes: the test data, its protocol and person, whether it is the
 * main page, and a logo bitmap.
 */
using System.Drawing;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Tests;


namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    public interface IPriviviaReport
    {
        ITestBase Data { get; }
        IProtocol Protocol { get; }
        IPerson Person { get; }
        bool IsMainPage { get;}
        Bitmap Logo { get;}
    }
}
