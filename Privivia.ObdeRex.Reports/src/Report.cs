/*
 * Base for report controls; it keeps the test and the Start and End of the time window that
 * reports such as AdvancedTest filter and plot by.
 */
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using System.Windows.Controls;

namespace Privivia.ObdeRex.Reports
{
    public abstract class Report : UserControl
    {
        public double Start { get; set; }
        public double End { get; set; }
        public ITestBase Data { get; set; }

        protected Report(ITestBase data, double start, double end)
        {
            Data = data;
            Start = start;
            End = end;
        }
    }
}
