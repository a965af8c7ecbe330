using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Telerik.Reporting;
using Application = System.Windows.Application;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    public partial class ForceVelocityReport : Report, IPriviviaReport
    {
        /// <summary>
        /// This is resolved from the Caliburn.Micro container when the field is initialised. A
        /// license checker must be registered before any report is created.
        /// </summary>
        private readonly ILicenseChecker _licenseChecker =
            IoC.Get<ILicenseChecker>();

        private List<DynamicStrengthTestResult> _allResults;

        private PageHeaderSection pageHeaderSection1;
        private DetailSection detail;
        private PageFooterSection pageFooterSection1;
        private Telerik.Reporting.TextBox ConditionLabel;
        private Telerik.Reporting.TextBox ConditionTextBox;
        private Telerik.Reporting.TextBox TestTypeTextBox;
        private Telerik.Reporting.TextBox TestTypeLabel;
        private Telerik.Reporting.TextBox textBox29;
        private Telerik.Reporting.TextBox ExerciseTextBox;
        private Telerik.Reporting.TextBox NameLabel;
        private PictureBox TestLogoPictureBox;
        private Telerik.Reporting.TextBox textBox1;
        private ObjectDataSource CommonDataSource;
        private Table table1;
        private Telerik.Reporting.TextBox textBox11;
        private Telerik.Reporting.TextBox textBox12;
        private Telerik.Reporting.TextBox textBox13;
        private Telerik.Reporting.TextBox textBox14;
        private Telerik.Reporting.TextBox textBox15;
        private Telerik.Reporting.TextBox textBox16;
        private Telerik.Reporting.TextBox textBox17;
        private Telerik.Reporting.TextBox textBox18;
        private Telerik.Reporting.TextBox textBox19;
        private ObjectDataSource FvSummaryDataSource;
        private Telerik.Reporting.TextBox textBox2;
        private Telerik.Reporting.TextBox textBox3;
        private Telerik.Reporting.TextBox textBox4;
        private Telerik.Reporting.TextBox textBox5;
        private Telerik.Reporting.TextBox textBox6;
        private Telerik.Reporting.TextBox textBox7;
        private Telerik.Reporting.TextBox textBox8;
        private Telerik.Reporting.TextBox textBox9;
        private Telerik.Reporting.TextBox textBox10;
        private ObjectDataSource FvGraphDataSource;
        private Table table2;
        private Telerik.Reporting.TextBox textBox41;
        private Telerik.Reporting.TextBox textBox42;
        private Telerik.Reporting.TextBox textBox43;
        private Telerik.Reporting.TextBox textBox44;
        private Telerik.Reporting.TextBox textBox45;
        private Telerik.Reporting.TextBox textBox46;
        private Telerik.Reporting.TextBox textBox47;
        private Telerik.Reporting.TextBox textBox48;
        private Telerik.Reporting.TextBox textBox49;
        private Telerik.Reporting.TextBox textBox50;
        private Telerik.Reporting.TextBox textBox51;
        private Telerik.Reporting.TextBox textBox52;
        private Telerik.Reporting.TextBox textBox53;
        private Telerik.Reporting.TextBox textBox54;
        private Telerik.Reporting.TextBox textBox55;
        private Telerik.Reporting.TextBox textBox20;
        private Telerik.Reporting.TextBox textBox56;
        private Telerik.Reporting.TextBox textBox21;
        private Telerik.Reporting.TextBox textBox22;
        private Telerik.Reporting.TextBox textBox57;
        private Telerik.Reporting.TextBox textBox23;
        private Telerik.Reporting.TextBox textBox24;
        private Telerik.Reporting.TextBox textBox25;
        private Telerik.Reporting.TextBox textBox26;
        private Telerik.Reporting.TextBox textBox27;
        private Telerik.Reporting.TextBox textBox28;
        private Telerik.Reporting.TextBox textBox32;
        private Telerik.Reporting.TextBox textBox59;
        private Telerik.Reporting.TextBox textBox33;
        private Telerik.Reporting.TextBox textBox34;
        private Telerik.Reporting.TextBox textBox36;
        private Telerik.Reporting.TextBox textBox39;
        private Telerik.Reporting.TextBox textBox40;
        private Telerik.Reporting.TextBox textBox66;
        private ObjectDataSource FvTableDataSource;
        private Graph graph2;
        private CartesianCoordinateSystem cartesianCoordinateSystem2;
        private GraphAxis graphAxis3;
        private GraphAxis graphAxis4;
        private LineSeries lineSeries4;
        private LineSeries lineSeries5;
        private LineSeries lineSeries6;
        private Telerik.Reporting.Panel panel1;
        private PictureBox LogoPictureBox;
        private Telerik.Reporting.TextBox textBox58;
        private Telerik.Reporting.Shape shape1;
        private Telerik.Reporting.TextBox textBox61;
        private Telerik.Reporting.TextBox textBox63;
        private Telerik.Reporting.TextBox textBox62;
        private Telerik.Reporting.TextBox textBox60;
        private Telerik.Reporting.TextBox textBox65;
        private Telerik.Reporting.TextBox textBox64;
        private Telerik.Reporting.TextBox textBox31;
        private Telerik.Reporting.TextBox textBox30;
        private Telerik.Reporting.List list4;
        private Telerik.Reporting.Panel panel5;
        private Telerik.Reporting.TextBox textBox132;
        private Telerik.Reporting.TextBox textBox133;
        private ObjectDataSource ParametersDataSource;
        private Telerik.Reporting.Panel LeftParameterPanel;
        private Telerik.Reporting.List list1;
        private Telerik.Reporting.Panel panel6;
        private Telerik.Reporting.TextBox textBox130;
        private Telerik.Reporting.TextBox textBox131;
        private ObjectDataSource LeftParametersDataSource;
        private Telerik.Reporting.Panel RightParameterPanel;
        private Telerik.Reporting.List list2;
        private Telerik.Reporting.Panel panel4;
        private Telerik.Reporting.TextBox textBox128;
        private Telerik.Reporting.TextBox textBox129;
        private ObjectDataSource RightParametersDataSource;
        private Telerik.Reporting.Panel panel2;
        private PictureBox PoweredByPictureBox;
        private Telerik.Reporting.TextBox PoweredBytextBox;
        private Telerik.Reporting.TextBox textBox37;

        public ITestBase Data { get; private set; }

        public IProtocol Protocol { get; private set; }
        public IPerson Person { get; private set; }
        public bool IsMainPage { get; private set; }

        public Bitmap Logo { get; private set; }


        /// <summary>
        /// Builds the force-velocity report from the given results. It binds header, summary,
        /// table, graph and parameter sources, and loads the clinic logo and the branding images.
        /// </summary>
        public ForceVelocityReport(IReadOnlyList<DynamicStrengthTestResult> allResults)
        {
            // This must run first. It creates the picture boxes and data sources that the rest of
            // the constructor fills.
            InitializeComponent();

            // The list must hold at least one result: an empty list throws here. Only the first
            // result's test feeds the header and all three parameter sources.
            Data = allResults[0].Test;

            // This is a copy, so later changes to the caller's list do not reach the report. It is
            // a List because the three result sources declare their parameter as
            // List<DynamicStrengthTestResult>.
            _allResults = allResults.ToList();

            Logo = ReportsData.GetLogo();
            // The picture box gets its own bitmap copy, so it does not share the Logo instance
            // exposed by the property.
            LogoPictureBox.Value = new Bitmap(Logo);
            // The box size is worked out from the logo and the box's designed size.
            LogoPictureBox.Size = ReportsData.GetImageSize(Logo, LogoPictureBox.Size);

            var priviviaLogoInfo =
                Application.GetResourceStream(new Uri(
                    "pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Barbell.png"));
            // When no resource info comes back, the picture box keeps its designed value and the
            // report still builds.
            if (priviviaLogoInfo != null)
            {
                var priviviaLogo = new Bitmap(priviviaLogoInfo.Stream);
                TestLogoPictureBox.Value = priviviaLogo;
            }

            var poweredByLogoInfo =
                Application.GetResourceStream(new Uri(
                    "pack://application:,,,/Privivia.ObdeRex;component/Images/Ml_Text.png"));
            if (poweredByLogoInfo != null)
            {
                var poweredByLogo = new Bitmap(poweredByLogoInfo.Stream);
                // This draws the branding at half opacity (0.5 of full).
                poweredByLogo = ReportsData.SetImageOpacity(poweredByLogo, 0.5F);
                PoweredByPictureBox.Value = poweredByLogo;
            }

            // The returned value is passed unchanged as the "organization" parameter of the common
            // source.
            var organizationValue = _licenseChecker.GetInfo(3);

            // Parameter names must match the names of the data method's arguments, because the
            // data source binds them by name. Renaming either side breaks the binding.
            CommonDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            CommonDataSource.Parameters.Add(new ObjectDataSourceParameter("organization", typeof(string), organizationValue));
            
            // The summary, table and graph sources all get the same list instance.
            FvSummaryDataSource.Parameters.Add(
                new ObjectDataSourceParameter("allResults", typeof(List<DynamicStrengthTestResult>), _allResults));

            FvTableDataSource.Parameters.Add(
                new ObjectDataSourceParameter("allResults", typeof(List<DynamicStrengthTestResult>), _allResults));

            FvGraphDataSource.Parameters.Add(
                new ObjectDataSourceParameter("allResults", typeof(List<DynamicStrengthTestResult>), _allResults));

            // The left, right and comment sources pass the same four arguments. Only the leftTable
            // and commentOnly flags tell them apart: left is (true, false), right is (false,
            // false), comment is (false, true).
            LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("leftTable", typeof(bool), true));
            // No result array is passed, so the data method works only from the test.
            LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("testResults", typeof(object[]), null));
            LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("commentOnly", typeof(bool), false));

            RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("leftTable", typeof(bool), false));
            RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("testResults", typeof(object[]), null));
            RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("commentOnly", typeof(bool), false));

            ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            // leftTable stays false here. commentOnly, not the side flag, picks this source's
            // content.
            ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("leftTable", typeof(bool), false));
            ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("testResults", typeof(object[]), null));
            ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("commentOnly", typeof(bool), true));
        }
    }
}
