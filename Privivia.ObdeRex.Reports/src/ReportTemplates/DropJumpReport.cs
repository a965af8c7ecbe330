/*
 * Assembles a printable drop-jump report whose layout is built by InitializeComponent and whose
 * content comes from ReportsData methods bound through object data sources. The constructor must
 * call InitializeComponent first. It then loads the logos and gives every data source the same
 * test object, plus flags or side strings that tell the sources apart. The header's common source
 * also receives the organization text from the license checker. ClearReport drops the held test,
 * person and protocol references.
 */
using System;
using System.Drawing;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;
using Caliburn.Micro;
using Shape = Telerik.Reporting.Shape;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    public partial class DropJumpReport : Telerik.Reporting.Report, IPriviviaReport
    {
        public ITestBase Data { get; private set; }
        public IProtocol Protocol { get; private set; }
        public IPerson Person { get; private set; }

        /// <summary>
        /// Resolved from the Caliburn.Micro container by a field initializer, which runs before the
        /// constructor body, so the container must be set up before any report is created.
        /// </summary>
        private readonly ILicenseChecker _licenseChecker = IoC.Get<ILicenseChecker>();
        public bool IsMainPage { get; }
        public Bitmap Logo { get; }

        /// <summary>
        /// Only these properties are cleared; parameters already added to the data sources still
        /// hold their own reference to the test object.
        /// </summary>
        public void ClearReport()
        {
            Person = null;
            Data = null;
            Protocol = null;
        }

        /// <summary>
        /// With the default null, every "test" parameter is null and both graphs receive null
        /// results through the null-conditional below.
        /// </summary>
        public DropJumpReport(ITestBase data = null)
        {
            // Must come first: it creates the picture boxes and data sources that the rest of the
            // constructor writes to.
            InitializeComponent();
            Data = data;

            Logo = ReportsData.GetLogo();
            // A new Bitmap copy goes to the picture box, so the Logo property keeps the original
            // image separately.
            LogoPictureBox.Value = new Bitmap(Logo);
            LogoPictureBox.Size = ReportsData.GetImageSize(Logo, LogoPictureBox.Size);

            // When no stream comes back, the picture box keeps the empty value set in the
            // designer.
            var resourceForEmbeddedImages = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Squat.png"));
            if (resourceForEmbeddedImages != null)
            {
                var testLogo = new Bitmap(resourceForEmbeddedImages.Stream);
                TestLogoPictureBox.Value = testLogo;
            }

            resourceForEmbeddedImages = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Ml_Text.png"));
            if (resourceForEmbeddedImages != null)
            {
                var textLogo = new Bitmap(resourceForEmbeddedImages.Stream);
                // The text logo is drawn at half opacity before it goes into the footer.
                textLogo = ReportsData.SetImageOpacity(textLogo, 0.5f);
                PoweredByPictureBox.Value = textLogo;
            }

            // The as-cast yields null when Data is not a TestBase, and only this typed reference
            // is used to read Results.
            var testData = Data as TestBase;
            var organization = _licenseChecker.GetInfo(3);

            //CommonDataSource
            CommonDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            CommonDataSource.Parameters.Add(new ObjectDataSourceParameter("organization", typeof(string),organization));

            //BothTable
            BothTableDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            // BothTable's source gets "Both" here, while table1's source gets "LeftRight"; both
            // call GetJumpTableData with the same test.
            BothTableDataSource.Parameters.Add(new ObjectDataSourceParameter("testSide", typeof(string), "Both"));

            //LeftRightTable
            LeftRightTableDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            LeftRightTableDataSource.Parameters.Add(new ObjectDataSourceParameter("testSide", typeof(string), "LeftRight"));

            //LeftParameterGroup
            LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            // The three GetTestParameters sources differ only in their flags: left list (true,
            // false), right list (false, false), comment list (false, true), all with null
            // testResults.
            LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("leftTable", typeof(bool), true));
            LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("testResults", typeof(object[]), null));
            LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("commentOnly", typeof(bool), false));

            //RightParameterGroup
            RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("leftTable", typeof(bool), false));
            RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("testResults", typeof(object[]), null));
            RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("commentOnly", typeof(bool), false));

            //PatameterPanel
            ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("leftTable", typeof(bool), false));
            ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("testResults", typeof(object[]), null));
            ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("commentOnly", typeof(bool), true));

            //BothGraph
            BothGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            // ToArray takes a snapshot at construction, so results added to the test afterwards do
            // not reach the graph.
            BothGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("results", typeof(object[]), testData?.Results.ToArray()));
            // True selects the bilateral data set for BothGraph; LeftRightGraph gets false with
            // the same test and results.
            BothGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("bothGraph", typeof(bool), true));

            //LeftRightGraph
            LeftRightGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            LeftRightGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("results", typeof(object[]), testData?.Results.ToArray()));
            LeftRightGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("bothGraph", typeof(bool), false));
        }
    }
}
