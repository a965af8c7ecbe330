using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;
using Castle.Core.Logging;
using Castle.DynamicProxy;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Reports.Enums;
using Privivia.ObdeRex.Reports.Model;
using Privivia.ObdeRex.Reports.Model.Chart;
using Privivia.ObdeRex.Reports.Model.MlTable;
using Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;
using Privivia.ObdeRex.Reports.ReportComponents.Models;
using Privivia.ObdeRex.Reports.ReportServices;
using Privivia.ObdeRex.Reports.ReportServices.Table;
using UglyToad.PdfPig;
using Xunit;
using Axis = Privivia.ObdeRex.Reports.Model.Chart.Axis;
using MemberInfo = Privivia.ObdeRex.Reports.Model.Member.MemberInfo;

namespace Privivia.ObdeRex.Tests.Reports
{
    /// <summary>
    /// The analysis report of a test laid out as a PDF. The composers cannot be made here: the
    /// report data service holds the WPF unit converters, whose IValueConverter type needs WPF.
    /// So the report is filled from the results the way a composer fills it, and the layout, the
    /// tables, the charts and the PDF are the program's.
    /// </summary>
    public class ReportTests
    {
        public ReportTests()
        {
            var container = new SimpleContainer();
            container.Instance<ILogger>(NullLogger.Instance);
            container.Singleton<IEventAggregator, EventAggregator>();
            container.Instance<ISystemSettings>(new MlSettings());
            // No measuring unit is connected: the net proxy answers every question with nothing.
            container.Instance(new ProxyGenerator().CreateInterfaceProxyWithoutTarget<INetProxy>(new Nothing()));
            IoC.GetInstance = container.GetInstance;
            IoC.GetAllInstances = service => container.GetAllInstances(service);
            IoC.BuildUp = container.BuildUp;
        }

        private class Nothing : IInterceptor
        {
            public void Intercept(IInvocation invocation) =>
                invocation.ReturnValue = invocation.Method.ReturnType.IsValueType && invocation.Method.ReturnType != typeof(void)
                    ? Activator.CreateInstance(invocation.Method.ReturnType) : null;
        }

        /// <summary>A counter-movement jump test on a contact mat, fed the mat's edges (time, 1 = contact).</summary>
        private static JumpTest CounterMovementJumps(params (int Time, byte Edge)[] matEvents)
        {
            var testType = new TestType { Name = "Jump test" };
            typeof(TestType).GetProperty(nameof(TestType.Id)).SetValue(testType, (int)TypeOfTest.JumpTest);
            var template = new Template
            {
                TestType = testType,
                Condition = new TestCondition { Id = (int)TestConditionCode.Cmj, Code = "CMJ", Name = "Counter movement jump" },
                Trigger = new TestTrigger()
            };
            var mat = new TemplateUnit { Template = template, IsPrimary = true, UnitType = new UnitType() };
            template.AddTemplateUnit(mat);
            var test = new JumpTest(testType, new TemplateProtocolStep(null) { Template = template })
            {
                Person = new Person(0) { FirstName = "Jane", LastName = "Doe" }
            };
            test.Person.Biometrics.Add(new Biometrics { Weight = 70, DateAndTime = DateTime.Today.AddDays(-1) });

            var processIrMat = typeof(JumpTest).GetMethod("ProcessIrMat", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (var (time, edge) in matEvents)
            {
                processIrMat.Invoke(test, new object[] { new DataReceivedEventArgs { Data = new object[] { time, edge }, ShouldSave = true }, mat });
            }
            return test;
        }

        [Fact]
        public void JumpReportPdfShowsThePersonTheTestAndTheHeights()
        {
            // Standing on the mat, then two jumps of 500 ms and 450 ms flight.
            var test = CounterMovementJumps((500, 1), (800, 0), (1300, 1), (1700, 0), (2150, 1));
            var results = test.Results.Cast<JumpTestResult>().ToList();
            Assert.Equal(2, results.Count);

            var template = test.ProtocolStep.Template;
            var report = new AnalysisReport
            {
                Title = template.Condition.Name,
                TestType = template.TestType.Name,
                Condition = template.Condition.Code,
                Member = new MemberInfo { Name = test.Person.FirstName + " " + test.Person.LastName }
            };
            var data = new string[results.Count, 2];
            for (var i = 0; i < results.Count; i++)
            {
                data[i, 0] = results[i].Height.ToString("F1", CultureInfo.InvariantCulture);
                data[i, 1] = results[i].FlightTime.ToString(CultureInfo.InvariantCulture);
            }
            var columns = new[]
            {
                new TableColumn { Key = "col_1", DisplayName = "Height [cm]" },
                new TableColumn { Key = "col_2", DisplayName = "Flight time [ms]" }
            };
            report.ContentElements.Add(new TableElement
            {
                Order = 1,
                Table = TableFactory.CreateTableWithColumnHeaders("Test Results",
                    new[] { new HeadersGroup { Name = "Jumps", DisplayName = "Jumps", Columns = columns } }, data)
            });
            var chart = new Chart(new Axis { Values = new double[] { 1, 2 } }) { Title = "Jump height", Type = ChartType.Bars };
            chart.YAxles.Add(new Axis { Name = "Height[cm]", Values = results.Select(r => (double)r.Height).ToArray() });
            report.ContentElements.Add(new GraphElement { Order = 2, Chart = chart, AspectRatio = 2 });

            // No custom logo is set, so the report goes without one.
            var pdf = new MlReportBuilder().Configure(report).GeneratePdf();

            using var document = PdfDocument.Open(pdf);
            var text = string.Join("\n", document.GetPages().Select(p => p.Text));
            Assert.Contains("Jane Doe", text);
            Assert.Contains("Jump test", text);
            Assert.Contains("30.6", text); // 9.80665 × 0.5² / 0.08 cm
            Assert.Contains("24.8", text);
        }
    }
}
