using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Caliburn.Micro;
using ObjectDataSource = Telerik.Reporting.ObjectDataSource;
using Point = System.Drawing.Point;
using SizeF = System.Drawing.SizeF;
using System.Windows.Media;
 

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    /// <summary>
    ///     Report for force plate jump tests.
    /// </summary>
    public partial class JumpFpReport : Telerik.Reporting.Report, IPriviviaReport
    {
        private Telerik.Reporting.PageHeaderSection pageHeaderSection1;
        private Telerik.Reporting.DetailSection detail;
        private Telerik.Reporting.PageFooterSection pageFooterSection1;
        private Telerik.Reporting.ObjectDataSource CommonDataSource;
        private Telerik.Reporting.TextBox ConditionLabel;
        private Telerik.Reporting.TextBox ConditionTextBox;
        private Telerik.Reporting.TextBox TestTypeTextBox;
        private Telerik.Reporting.TextBox TestTypeLabel;
        private Telerik.Reporting.TextBox textBox29;
        private Telerik.Reporting.TextBox NameLabel;
        private Telerik.Reporting.GraphAxis graphAxis2;
        private Telerik.Reporting.GraphAxis graphAxis4;
        private Telerik.Reporting.GraphAxis graphAxis6;
        private Telerik.Reporting.TextBox textBox3;
        private Telerik.Reporting.PictureBox TestLogoPictureBox;
        private Telerik.Reporting.TextBox ExerciseTextBox;
        private Telerik.Reporting.Shape shape1;
        private Telerik.Reporting.Panel panel1;
        private Telerik.Reporting.PictureBox LogoPictureBox;
        private Telerik.Reporting.TextBox textBox33;
        private Telerik.Reporting.TextBox textBox45;
        private Telerik.Reporting.TextBox textBox44;
        private Telerik.Reporting.TextBox textBox43;
        private Telerik.Reporting.TextBox textBox42;
        private Telerik.Reporting.Panel panel2;
        private Telerik.Reporting.PictureBox PoweredByPictureBox;
        private Telerik.Reporting.TextBox PoweredBytextBox;
        private Telerik.Reporting.TextBox textBox37;
        private Telerik.Reporting.Graph BothGraph;
        private Telerik.Reporting.CartesianCoordinateSystem cartesianCoordinateSystem1;
        private Telerik.Reporting.GraphAxis graphAxis1;
        private Telerik.Reporting.GraphAxis graphAxis3;
        private Telerik.Reporting.LineSeries bothSeries;
        private Telerik.Reporting.LineSeries bLeftSeries;
        private Telerik.Reporting.LineSeries bRightSeries;
        private Telerik.Reporting.Graph LeftRightGraph;
        private Telerik.Reporting.CartesianCoordinateSystem cartesianCoordinateSystem2;
        private Telerik.Reporting.GraphAxis graphAxis5;
        private Telerik.Reporting.GraphAxis graphAxis7;
        private Telerik.Reporting.LineSeries leftSeries;
        private Telerik.Reporting.LineSeries rightSeries;
        private Telerik.Reporting.ObjectDataSource BothGraphDataSource;
        private Telerik.Reporting.ObjectDataSource LeftRightGraphDataSource;
        private Telerik.Reporting.Table BothTable;
        private Telerik.Reporting.TextBox textBox2;
        private Telerik.Reporting.TextBox textBox5;
        private Telerik.Reporting.TextBox textBox7;
        private Telerik.Reporting.TextBox textBox11;
        private Telerik.Reporting.TextBox textBox1;
        private Telerik.Reporting.TextBox textBox4;
        private Telerik.Reporting.TextBox textBox6;
        private Telerik.Reporting.TextBox textBox10;
        private Telerik.Reporting.ObjectDataSource BothTableDataSource;
        private Telerik.Reporting.ObjectDataSource LeftRightTableDataSource;
        private Telerik.Reporting.Table LeftRightTable;
        private Telerik.Reporting.TextBox textBox34;
        private Telerik.Reporting.TextBox textBox16;
        private Telerik.Reporting.Panel LeftParameterPanel;
        private Telerik.Reporting.List list1;
        private Telerik.Reporting.Panel panel6;
        private Telerik.Reporting.TextBox textBox130;
        private Telerik.Reporting.TextBox textBox131;
        private Telerik.Reporting.ObjectDataSource LeftParametersDataSource;
        private Telerik.Reporting.Panel RightParameterPanel;
        private Telerik.Reporting.List list2;
        private Telerik.Reporting.Panel panel4;
        private Telerik.Reporting.TextBox textBox128;
        private Telerik.Reporting.TextBox textBox129;
        private Telerik.Reporting.ObjectDataSource RightParametersDataSource;
        private Telerik.Reporting.List list4;
        private Telerik.Reporting.Panel panel5;
        private Telerik.Reporting.TextBox textBox132;
        private Telerik.Reporting.TextBox textBox133;
        private Telerik.Reporting.ObjectDataSource ParametersDataSource;
        private Telerik.Reporting.TextBox BothHeaderTextBox;
        private Telerik.Reporting.TextBox LeftRighHeaderTextBox;
        private Telerik.Reporting.TextBox textBox25;
        private Telerik.Reporting.TextBox textBox13;
        private Telerik.Reporting.TextBox textBox15;
        private Telerik.Reporting.TextBox textBox21;
        private Telerik.Reporting.TextBox textBox35;
        private Telerik.Reporting.TextBox textBox38;
        private Telerik.Reporting.TextBox textBox46;
        private Telerik.Reporting.TextBox textBox48;
        private Telerik.Reporting.TextBox textBox50;
        private Telerik.Reporting.TextBox textBox52;
        private Telerik.Reporting.TextBox textBox36;
        private Telerik.Reporting.TextBox textBox26;
        private Telerik.Reporting.TextBox textBox20;
        private Telerik.Reporting.TextBox textBox14;
        private Telerik.Reporting.TextBox textBox12;
        private Telerik.Reporting.TextBox textBox51;
        private Telerik.Reporting.TextBox textBox49;
        private Telerik.Reporting.TextBox textBox47;
        private Telerik.Reporting.TextBox textBox41;
        private Telerik.Reporting.TextBox textBox39;
        private Telerik.Reporting.TextBox textBox53;
        private Telerik.Reporting.TextBox textBox40;
        private Telerik.Reporting.TextBox textBox54;
        private Telerik.Reporting.TextBox textBox55;
        private Telerik.Reporting.TextBox textBox71;
        private Telerik.Reporting.TextBox textBox72;
        private Telerik.Reporting.TextBox textBox27;
        private Telerik.Reporting.TextBox textBox30;
        private Telerik.Reporting.TextBox textBox31;
        private Telerik.Reporting.TextBox textBox56;
        private Telerik.Reporting.TextBox textBox58;
        private Telerik.Reporting.TextBox textBox60;
        private Telerik.Reporting.TextBox textBox62;
        private Telerik.Reporting.TextBox textBox64;
        private Telerik.Reporting.TextBox textBox66;
        private Telerik.Reporting.TextBox textBox68;
        private Telerik.Reporting.TextBox textBox70;
        private Telerik.Reporting.TextBox textBox9;
        private Telerik.Reporting.TextBox textBox19;
        private Telerik.Reporting.TextBox textBox17;
        private Telerik.Reporting.TextBox textBox8;
        private Telerik.Reporting.TextBox textBox73;
        private Telerik.Reporting.TextBox textBox18;
        private Telerik.Reporting.TextBox textBox69;
        private Telerik.Reporting.TextBox textBox67;
        private Telerik.Reporting.TextBox textBox65;
        private Telerik.Reporting.TextBox textBox63;
        private Telerik.Reporting.TextBox textBox61;
        private Telerik.Reporting.TextBox textBox59;
        private Telerik.Reporting.TextBox textBox57;
        private Telerik.Reporting.TextBox textBox24;
        private Telerik.Reporting.TextBox textBox32;
        private Telerik.Reporting.TextBox textBox28;
        private Telerik.Reporting.TextBox textBox23;
        private Telerik.Reporting.TextBox textBox74;
        private Telerik.Reporting.TextBox textBox22;
        private Telerik.Reporting.TextBox textBox76;
        private Telerik.Reporting.TextBox textBox75;
        private Telerik.Reporting.TextBox textBox77;
        private Telerik.Reporting.TextBox textBox79;
        private Telerik.Reporting.TextBox textBox78;
        private Telerik.Reporting.TextBox textBox81;
        private Telerik.Reporting.TextBox textBox82;
        private Telerik.Reporting.TextBox textBox80;
        private Telerik.Reporting.TextBox textBox84;
        private Telerik.Reporting.TextBox textBox83;

        public ITestBase Data { get; private set; }

        public IProtocol Protocol { get; private set; }

        public IPerson Person { get; private set; }

        public bool IsMainPage { get; private set; }

        public Bitmap Logo { get; private set; }

        /// <summary>
        /// Resolved from the Caliburn.Micro container when the field initializes, before the
        /// constructor body runs. The container must be set up before any report is created.
        /// </summary>
        private readonly ILicenseChecker _licenseChecker = IoC.Get<ILicenseChecker>();

        /// <summary>
        /// Builds the report for one test. It loads images, binds every data source to the test,
        /// shows only the sections the results need, and sets the table columns for the test
        /// condition.
        /// </summary>
        public JumpFpReport(ITestBase data = null)
        {
            InitializeComponent();

            Data = data;

            Logo = ReportsData.GetLogo();
            // The picture box gets its own Bitmap copy, so it does not share the instance held in
            // Logo.
            LogoPictureBox.Value = new Bitmap(Logo);
            // The box is resized from the logo's dimensions and the box size set in the designer.
            LogoPictureBox.Size = ReportsData.GetImageSize(Logo, LogoPictureBox.Size);


            var stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Squat.png"));
            // When no stream is returned, the picture box keeps whatever the designer set.
            if (stream != null)
            {
                var image = new Bitmap(stream.Stream);
                TestLogoPictureBox.Value = image;
            }

            stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Ml_Text.png"));
            if (stream != null)
            {
                var image = new Bitmap(stream.Stream);
                // The product text image is drawn at half opacity in the footer.
                image = ReportsData.SetImageOpacity(image, 0.5f);
                PoweredByPictureBox.Value = image;
            }



            // Data should be a TestBase with Results and ProtocolStep.Template.Condition set. When
            // it is not, the report is built with no results and the non-squat layout.
            var testBase = Data as TestBase;
            // The organization text comes from the license for JumpFP tests and is passed to the
            // common data source as a plain string.
            var organization = _licenseChecker.GetInfo(LicenseManagerENUM.Organization);
            // Parameter names and types must match the arguments of the method each
            // ObjectDataSource calls, because they are bound by name.
            CommonDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            CommonDataSource.Parameters.Add(new ObjectDataSourceParameter("organization", typeof(string), organization));

            // The three parameter lists use the same source method. This one has leftTable true,
            // the right one has false, and the comment-only list has commentOnly true.
            LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("leftTable", typeof(bool), true));
            LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("testResults", typeof(object[]), null));
            LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("commentOnly", typeof(bool), false));

            RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("leftTable", typeof(bool), false));
            RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("testResults", typeof(object[]), null));
            RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("commentOnly", typeof(bool), false));

            ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("leftTable", typeof(bool), false));
            ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("testResults", typeof(object[]), null));
            ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("commentOnly", typeof(bool), true));

            BothGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            // ToArray passes a snapshot of the results taken now. Results added to the test later
            // do not reach the graphs.
            BothGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("results", typeof(object[]), testBase?.Results.ToArray() ?? new object[0]));
            BothGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("bothGraph", typeof(bool), true));

            BothTableDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            BothTableDataSource.Parameters.Add(new ObjectDataSourceParameter("testSide", typeof(string), "Both"));


            LeftRightGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            LeftRightGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("results", typeof(object[]), testBase?.Results.ToArray() ?? new object[0]));
            LeftRightGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("bothGraph", typeof(bool), false));

            LeftRightTableDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            LeftRightTableDataSource.Parameters.Add(new ObjectDataSourceParameter("testSide", typeof(string), "LeftRight"));

            // The cast in the query expression expects every result to be a JumpTestResult.
            // Distinct keeps the loop below to one pass per side.
            var results = (from JumpTestResult t in ((System.Collections.IEnumerable)testBase?.Results ?? new object[0])
                           select t.Side).Distinct();

            var sides = results.ToList();

            // Start with both sections hidden and show each one only if a result with a matching
            // side exists. With no results, or only sides other than Both, Left and Right, neither
            // section is shown.
            BothGraph.Visible = false;
            BothTable.Visible = false;
            BothHeaderTextBox.Visible = false;

            LeftRightGraph.Visible = false;
            LeftRightTable.Visible = false;
            LeftRighHeaderTextBox.Visible = false;
            
            foreach (var side in sides)
            {
                switch (side)
                {
                    case TestSide.Both:
                        BothGraph.Visible = true;
                        BothTable.Visible = true;
                        BothHeaderTextBox.Visible = true;
                        break;
                    // Left and Right share one graph and table, so either side on its own shows
                    // the whole single-leg section.
                    case TestSide.Left:
                    case TestSide.Right:
                        LeftRightGraph.Visible = true;
                        LeftRightTable.Visible = true;
                        LeftRighHeaderTextBox.Visible = true;
                        break;
                }
            }

            // The test template's condition picks the layout. TestReportSquat hides four columns
            // and widens two, and every other condition hides columns 2 and 3.
            if (testBase != null && testBase.ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.TestReportSquat)
            {
                // The width is a running value, not reset per column: index 0 gets +0.30 and index
                // 1 takes it back, so only column 0 is wider. Index 3 works the same way with
                // index 4. Here the widths are 1.36475 cm for columns 0 and 3, 1.06475 cm for the
                // rest, and 0.76475 cm for the last.
                var columnWidth = 1.06475;
                for (int i = 0; i < BothTable.ColumnGroups.Count; i++)
                {                   
                    var columnGroup = BothTable.ColumnGroups[i];
                    if (i == 0) columnWidth += 0.30;
                    if (i == 1) columnWidth -= 0.30;
                    if (i == 3) columnWidth += 0.30;
                    if (i == 4) columnWidth -= 0.30;

                    if (i == BothTable.ColumnGroups.Count - 1)
                        columnWidth -= 0.30;

                    // Columns are chosen by position, so reordering or inserting column groups in
                    // the designer changes which ones are hidden. The width adjustments above
                    // still run for hidden indexes before this check.
                    if (i == 5 || i == 6 || i == 11 || i == 18)
                    {
                        columnGroup.Visible = false;
                    }
                    else
                    {
                        columnGroup.ReportItem.Width = Unit.Cm(columnWidth);
                    }
                }

                // The last-column decrement is still in columnWidth after the loop. Adding 0.30
                // restores the 1.06475 cm base, so the left/right table starts from the same
                // widths as the bilateral table.
                columnWidth += 0.30;
                for (int i = 0; i < LeftRightTable.ColumnGroups.Count; i++)
                {
                    var columnGroup = LeftRightTable.ColumnGroups[i];

                    if (i == 0) columnWidth += 0.30;
                    if (i == 1) columnWidth -= 0.30;
                    if (i == 3) columnWidth += 0.30;
                    if (i == 4) columnWidth -= 0.30;

                    if (i == LeftRightTable.ColumnGroups.Count - 1)
                        columnWidth -= 0.30;

                    if (i == 5 || i == 6 || i == 11 || i == 18)
                    {
                        columnGroup.Visible = false;
                    }
                    else
                    {
                        columnGroup.ReportItem.Width = Unit.Cm(columnWidth);
                    }
                }
            }
            else
            {
                // Non-squat layout: column 0 is 1.2497777 cm, the middle columns are 0.9497777 cm
                // and the last is 0.6497777 cm. Columns 2 and 3 are hidden instead of 5, 6, 11 and
                // 18.
                var columnWidth = 0.9497777777777778;
                for (int i = 0; i < BothTable.ColumnGroups.Count; i++)
                {                   
                    var columnGroup = BothTable.ColumnGroups[i];
                    if (i == 0) columnWidth += 0.30;
                    if (i == 1) columnWidth -= 0.30;

                    if (i == BothTable.ColumnGroups.Count - 1)
                        columnWidth -= 0.30;

                    if (i == 2 || i == 3)
                    {
                        columnGroup.Visible = false;
                    }
                    else
                    {
                        columnGroup.ReportItem.Width = Unit.Cm(columnWidth);
                    } 
                }

                // This cancels the -0.30 left by the last column and adds 0.005 cm. Left/right
                // columns come out at 0.9547777 cm, with 1.2547777 cm for column 0.
                columnWidth += 0.305;

                for (int i = 0; i < LeftRightTable.ColumnGroups.Count; i++)
                {
                    var columnGroup = LeftRightTable.ColumnGroups[i];
                    if (i == 0) columnWidth += 0.30;
                    if (i == 1) columnWidth -= 0.30;

                    // This table trims only 0.20 from its last column, giving 0.7547777 cm against
                    // 0.6497777 cm in the bilateral table.
                    if (i == LeftRightTable.ColumnGroups.Count - 1)
                        columnWidth -= 0.20;


                    if (i == 2 || i == 3)
                    {
                        columnGroup.Visible = false;
                    }
                    else
                    {
                        columnGroup.ReportItem.Width = Unit.Cm(columnWidth);
                    }
                }
            }



            
        }

        /// <summary>
        /// Drops the references to the test, protocol and person. Logo and the values already bound
        /// to the data sources are left unchanged.
        /// </summary>
        public void ClearReport()
        {
            Person = null;
            Data = null;
            Protocol = null;
        }

    }

}
