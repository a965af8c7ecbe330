/*
 * Builds the printable report for one contact-time test on top of a Telerik report. The
 * constructor first lays out every section and item through InitializeComponent, then loads the
 * logo and two embedded icons, then gives each object data source its parameters. The report reads
 * its rows only when it is rendered, by calling the ReportsData method named in each source's
 * DataMember. Every source gets the same Data reference as its "test" parameter, so they all
 * describe one test. The graph's X-axis maximum is set from Data.Results at construction time, and
 * ClearReport drops references without touching the sources.
 */
namespace Privivia.ObdeRex.Reports.ReportTemplates {
    using Caliburn.Micro;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using Telerik.Reporting;
    using Telerik.Reporting.Drawing;
    using NHibernate.Util;
    using Privivia.ObdeRex.Domain.Entities.LicenseManager;
    using Privivia.ObdeRex.Domain.Entities.Tests;
    using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
    using Privivia.ObdeRex.Domain.Interfaces.Person;
    using Privivia.ObdeRex.Domain.Interfaces.Protocol;
    using Privivia.ObdeRex.Domain.Interfaces.Tests;

    /// <summary>
    /// Renders one contact-time test. The report's own data source is CommonDataSource, which
    /// supplies header fields such as the organisation, the person and the test type.
    /// </summary>
    public class ContactTimeReport : Telerik.Reporting.Report, IPriviviaReport {
        /// <summary>
        /// Set in the constructor and cleared by ClearReport. The data sources keep the reference
        /// they were given, not this property.
        /// </summary>
        public ITestBase Data { get; private set; }
        public IProtocol Protocol { get; private set; }
        public IPerson Person { get; private set; }
        public bool IsMainPage { get; private set; }
        /// <summary>
        /// The logo from ReportsData.GetLogo. LogoPictureBox shows a copy made from it, and the
        /// logo's proportions decide that box's size.
        /// </summary>
        public Bitmap Logo { get; private set; }

        private readonly ILicenseChecker _licenseChecker;

        private Telerik.Reporting.PageHeaderSection pageHeaderSection1;
        private Telerik.Reporting.DetailSection detail;
        private Telerik.Reporting.PageFooterSection pageFooterSection1;
        /// <summary>
        /// The report-level source. Unqualified Fields expressions in the page header, such as
        /// Fields.PersonName or Fields.Organization, resolve against the row it returns.
        /// </summary>
        private Telerik.Reporting.ObjectDataSource CommonDataSource;
        private Telerik.Reporting.TextBox ConditionLabel;
        private Telerik.Reporting.TextBox ConditionTextBox;
        private Telerik.Reporting.TextBox TestTypeTextBox;
        private Telerik.Reporting.TextBox TestTypeLabel;
        private Telerik.Reporting.TextBox textBox29;
        private Telerik.Reporting.TextBox NameLabel;
        private Telerik.Reporting.TextBox NumberOfJumpsLabel;
        private Telerik.Reporting.TextBox FrequencyLabel;
        private Telerik.Reporting.TextBox TotalTimeLabel;
        private Telerik.Reporting.TextBox textBox14;
        private Telerik.Reporting.TextBox textBox15;
        private Telerik.Reporting.TextBox textBox16;
        private Telerik.Reporting.TextBox textBox17;
        private Telerik.Reporting.TextBox textBox19;
        /// <summary>
        /// Gets only the "test" parameter. GetContactTimeSummaryData supplies the NumberOfContacts,
        /// TotalTime and Frequency fields that panel2 prints.
        /// </summary>
        private Telerik.Reporting.ObjectDataSource ContactTimeSummaryDataSource;
        /// <summary>
        /// The detail group groups by null, so each row from ContactTimeSummaryDataSource gets its
        /// own copy of panel2.
        /// </summary>
        private Telerik.Reporting.List list1;
        private Telerik.Reporting.Panel panel2;
        private Telerik.Reporting.GraphAxis graphAxis2;
        /// <summary>
        /// Supplies the rows graph2 plots. The bar series reads Repetition for X and ContactTime
        /// for Y from them.
        /// </summary>
        private Telerik.Reporting.ObjectDataSource GraphDataSource;
        /// <summary>
        /// The constructor reaches this graph's X scale through CoordinateSystems[0]. That is
        /// cartesianCoordinateSystem2, because it is the only coordinate system added.
        /// </summary>
        private Telerik.Reporting.Graph graph2;
        private Telerik.Reporting.CartesianCoordinateSystem cartesianCoordinateSystem2;
        private Telerik.Reporting.GraphAxis graphAxis4;
        private Telerik.Reporting.GraphAxis graphAxis3;
        private Telerik.Reporting.BarSeries barSeries2;
        private Telerik.Reporting.GraphAxis graphAxis6;
        /// <summary>
        /// The X axis of graph2. Its NumericalScale, with a minimum of 0, is what lets the
        /// constructor's type check pass and set the maximum. With a category scale here, that step
        /// would be skipped without any error.
        /// </summary>
        private Telerik.Reporting.GraphAxis graphAxis8;
        private Telerik.Reporting.TextBox textBox3;
        /// <summary>
        /// A 1.5 cm square that scales its icon proportionally, so an icon of any size fits without
        /// distortion.
        /// </summary>
        private Telerik.Reporting.PictureBox TestLogoPictureBox;
        private Telerik.Reporting.TextBox ExerciseTextBox;
        private Telerik.Reporting.Shape shape1;
        private Telerik.Reporting.Panel panel1;
        /// <summary>
        /// Docked left in panel1, and textBox122 is also docked left. Resizing this box in the
        /// constructor therefore moves the organisation name with it.
        /// </summary>
        private Telerik.Reporting.PictureBox LogoPictureBox;
        private Telerik.Reporting.TextBox textBox122;
        private Telerik.Reporting.TextBox textBox22;
        private Telerik.Reporting.TextBox textBox23;
        private Telerik.Reporting.TextBox textBox24;
        private Telerik.Reporting.TextBox textBox25;
        private Telerik.Reporting.Panel LeftParameterPanel;
        private Telerik.Reporting.List list3;
        private Telerik.Reporting.Panel panel6;
        private Telerik.Reporting.TextBox textBox130;
        private Telerik.Reporting.TextBox textBox131;
        private Telerik.Reporting.Panel RightParameterPanel;
        /// <summary>
        /// Unlike list3, its label box prints nothing instead of a lone ":" when Parameter is an
        /// empty string.
        /// </summary>
        private Telerik.Reporting.List list2;
        private Telerik.Reporting.Panel panel4;
        private Telerik.Reporting.TextBox textBox128;
        private Telerik.Reporting.TextBox textBox129;
        /// <summary>
        /// Besides the list-level NoComment binding, its two text boxes hide for any row whose
        /// Parameter is exactly "NoComment".
        /// </summary>
        private Telerik.Reporting.List list4;
        private Telerik.Reporting.Panel panel5;
        private Telerik.Reporting.TextBox textBox132;
        private Telerik.Reporting.TextBox textBox133;
        private Telerik.Reporting.ObjectDataSource ParametersDataSource;
        private Telerik.Reporting.Panel panel3;
        /// <summary>
        /// Docked right in panel3, with PoweredBytextBox also docked right. The footer mark sits at
        /// the far right with the text before it, and it holds the half-opacity Ml_Text icon when
        /// that resource loads.
        /// </summary>
        private Telerik.Reporting.PictureBox PoweredByPictureBox;
        private Telerik.Reporting.TextBox PoweredBytextBox;
        private Telerik.Reporting.TextBox textBox37;
        private Telerik.Reporting.ObjectDataSource LeftParametersDataSource;
        private Telerik.Reporting.ObjectDataSource RightParametersDataSource;
        private Telerik.Reporting.ObjectDataSource objectDataSource1;


        /// <summary>
        /// Data may be omitted. The report is then still built, every source gets a null test, and
        /// the X axis keeps its automatic maximum.
        /// </summary>
        public ContactTimeReport(ITestBase data = null) {
            // The license checker is resolved from the container before layout. It is used only
            // for the organisation name passed to CommonDataSource.
            _licenseChecker = IoC.Get<ILicenseChecker>();
            // This must run before anything below. It creates every picture box and data source,
            // and they are null until it returns.
            InitializeComponent();

            // Must come before the parameters below. Each parameter's Value takes the reference
            // held at that moment, so assigning Data afterwards would not reach the sources.
            Data = data;

            Logo = ReportsData.GetLogo();
            // The picture box gets its own Bitmap built from Logo, so the Logo property stays a
            // separate object.
            LogoPictureBox.Value = new Bitmap(Logo);
            // The box is resized to fit the logo's proportions, starting from the designer size of
            // 7 x 2.3 cm.
            LogoPictureBox.Size = ReportsData.GetImageSize(Logo, LogoPictureBox.Size);

            // {0} takes the icon name, so "Report_Jump" gives a path ending in
            // Images/Report_Jump.png inside the Privivia.ObdeRex assembly.
            string iconPathFormat = "pack://application:,,,/Privivia.ObdeRex;component/Images/{0}.png";

            var iconUriChrono = new Uri(string.Format(iconPathFormat, "Report_Jump"));
            var chronoResourceFile = Application.GetResourceStream(iconUriChrono);
            // If the stream comes back null, the test icon is left empty. The report still
            // renders.
            if (chronoResourceFile != null) {
                var bitmapChrono = new Bitmap(chronoResourceFile.Stream);
                TestLogoPictureBox.Value = bitmapChrono;
            }
            // The second icon goes to the footer rather than the header and is handled the same
            // way. A null stream leaves the footer with only its text.
            var iconUriPBM = new Uri(string.Format(iconPathFormat, "Ml_Text"));

            var PBMResourceFile = Application.GetResourceStream(iconUriPBM);
            if (PBMResourceFile != null) {
                var bitmapPBM = new Bitmap(PBMResourceFile.Stream);
                // The footer mark is drawn at half opacity so it stays in the background next to
                // the light-grey "Powered by" text.
                bitmapPBM = ReportsData.SetImageOpacity(bitmapPBM, 0.5f);
                PoweredByPictureBox.Value = bitmapPBM;
            }



            // The organisation name from the license info. It reaches the header's textBox122
            // through CommonDataSource's "organization" parameter and Fields.Organization.
            String organization = _licenseChecker.GetInfo(LicenseManagerENUM.Organization);

            // Parameter names must match the argument names of the ReportsData method named in
            // DataMember. Telerik binds them by name. Data may be null here and is passed through
            // as-is.
            CommonDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "test", Type = typeof(TestBase), Value = Data });
            CommonDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "organization", Type = typeof(string), Value = organization });               
            ContactTimeSummaryDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "test", Type = typeof(TestBase), Value = Data });
            GraphDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "test", Type = typeof(TestBase), Value = Data });
            LeftParametersDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "test", Type = typeof(TestBase), Value = Data });
            // The same GetTestParameters call feeds three lists. leftTable true fills the left
            // column, and false with commentOnly false fills the right column.
            LeftParametersDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "leftTable", Type = typeof(bool), Value = true });           
            // testResults is null for all three GetTestParameters sources; only leftTable and
            // commentOnly differ between them.
            LeftParametersDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "testResults", Type = typeof(object[]), Value = null });
            LeftParametersDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "commentOnly", Type = typeof(bool), Value = false });
            RightParametersDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "test", Type = typeof(TestBase), Value = Data });
            RightParametersDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "leftTable", Type = typeof(bool), Value = false });           
            RightParametersDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "testResults", Type = typeof(object[]), Value = null });
            RightParametersDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "commentOnly", Type = typeof(bool), Value = false });
            // With commentOnly true this source feeds only the comment row, list4. That row hides
            // itself when Fields.NoComment is true.
            ParametersDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "test", Type = typeof(TestBase), Value = Data });
            ParametersDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "leftTable", Type = typeof(bool), Value = false });            
            ParametersDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "testResults", Type = typeof(object[]), Value = null });
            ParametersDataSource.Parameters.Add(new Telerik.Reporting.ObjectDataSourceParameter { Name = "commentOnly", Type = typeof(bool), Value = true });

            // Skip the axis change when there is no test or no results. The scale then keeps its
            // designer minimum of 0 and an automatic maximum.
            if (Data != null && Data.Results != null && Data.Results.Any()) {
                // The count comes from Data.Results, not from the graph rows. The axis follows the
                // number of results even when several results share a repetition and merge into
                // one bar.
                int resultsCount = Data.Results.Count;
                // The X axis runs from 0 to the result count plus one, so the bars at repetitions
                // 1 through n get a margin on both sides. For example, 12 results give an axis
                // from 0 to 13. Without this, the automatic scale may clip or crowd the last bar.
                if (graph2.CoordinateSystems[0] is CartesianCoordinateSystem cartesian && cartesian.XAxis.Scale is NumericalScale scale) {
                    // Only Maximum changes. Minimum stays at the designer's 0, so the axis always
                    // starts at zero.
                    scale.Maximum = resultsCount + 1;
                }
            }
        }

        /// <summary>
        /// Only the test, person and protocol references are released. Logo, picture box images and
        /// data source parameters keep their values. A cleared report therefore still holds the old
        /// Data in its parameters until it is rebuilt.
        /// </summary>
        public void ClearReport() {
            Person = null;
            Data = null;
            Protocol = null;
        }

        /// <summary>
        /// Layout notes: the page header is bound visible only on page 1, also when page 1 is the
        /// last page. The footer shows "page / count". The graph groups and sorts bars by
        /// Repetition and sums ContactTime within each repetition. If a repetition appears twice in
        /// the data, its bar shows the total of both.
        /// </summary>
        private void InitializeComponent() {
            Telerik.Reporting.TableGroup tableGroup1 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup2 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.GraphGroup graphGroup1 = new Telerik.Reporting.GraphGroup();
            Telerik.Reporting.GraphTitle graphTitle1 = new Telerik.Reporting.GraphTitle();
            Telerik.Reporting.NumericalScale numericalScale1 = new Telerik.Reporting.NumericalScale();
            Telerik.Reporting.NumericalScale numericalScale2 = new Telerik.Reporting.NumericalScale();
            Telerik.Reporting.GraphGroup graphGroup2 = new Telerik.Reporting.GraphGroup();
            Telerik.Reporting.TableGroup tableGroup3 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup4 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup5 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup6 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup7 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.TableGroup tableGroup8 = new Telerik.Reporting.TableGroup();
            Telerik.Reporting.CategoryScale categoryScale1 = new Telerik.Reporting.CategoryScale();
            Telerik.Reporting.CategoryScale categoryScale2 = new Telerik.Reporting.CategoryScale();
            Telerik.Reporting.CategoryScale categoryScale3 = new Telerik.Reporting.CategoryScale();
            Telerik.Reporting.Drawing.StyleRule styleRule1 = new Telerik.Reporting.Drawing.StyleRule();
            pageHeaderSection1 = new Telerik.Reporting.PageHeaderSection();
            ConditionLabel = new Telerik.Reporting.TextBox();
            ConditionTextBox = new Telerik.Reporting.TextBox();
            TestTypeTextBox = new Telerik.Reporting.TextBox();
            TestTypeLabel = new Telerik.Reporting.TextBox();
            textBox29 = new Telerik.Reporting.TextBox();
            NameLabel = new Telerik.Reporting.TextBox();
            textBox3 = new Telerik.Reporting.TextBox();
            TestLogoPictureBox = new Telerik.Reporting.PictureBox();
            ExerciseTextBox = new Telerik.Reporting.TextBox();
            shape1 = new Telerik.Reporting.Shape();
            panel1 = new Telerik.Reporting.Panel();
            LogoPictureBox = new Telerik.Reporting.PictureBox();
            textBox122 = new Telerik.Reporting.TextBox();
            textBox22 = new Telerik.Reporting.TextBox();
            textBox23 = new Telerik.Reporting.TextBox();
            textBox24 = new Telerik.Reporting.TextBox();
            textBox25 = new Telerik.Reporting.TextBox();
            detail = new Telerik.Reporting.DetailSection();
            list1 = new Telerik.Reporting.List();
            panel2 = new Telerik.Reporting.Panel();
            NumberOfJumpsLabel = new Telerik.Reporting.TextBox();
            FrequencyLabel = new Telerik.Reporting.TextBox();
            TotalTimeLabel = new Telerik.Reporting.TextBox();
            textBox14 = new Telerik.Reporting.TextBox();
            textBox15 = new Telerik.Reporting.TextBox();
            textBox16 = new Telerik.Reporting.TextBox();
            textBox17 = new Telerik.Reporting.TextBox();
            textBox19 = new Telerik.Reporting.TextBox();
            graph2 = new Telerik.Reporting.Graph();
            cartesianCoordinateSystem2 = new Telerik.Reporting.CartesianCoordinateSystem();
            graphAxis8 = new Telerik.Reporting.GraphAxis();
            graphAxis3 = new Telerik.Reporting.GraphAxis();
            barSeries2 = new Telerik.Reporting.BarSeries();
            LeftParameterPanel = new Telerik.Reporting.Panel();
            list3 = new Telerik.Reporting.List();
            panel6 = new Telerik.Reporting.Panel();
            textBox130 = new Telerik.Reporting.TextBox();
            textBox131 = new Telerik.Reporting.TextBox();
            RightParameterPanel = new Telerik.Reporting.Panel();
            list2 = new Telerik.Reporting.List();
            panel4 = new Telerik.Reporting.Panel();
            textBox128 = new Telerik.Reporting.TextBox();
            textBox129 = new Telerik.Reporting.TextBox();
            list4 = new Telerik.Reporting.List();
            panel5 = new Telerik.Reporting.Panel();
            textBox132 = new Telerik.Reporting.TextBox();
            textBox133 = new Telerik.Reporting.TextBox();
            graphAxis4 = new Telerik.Reporting.GraphAxis();
            graphAxis6 = new Telerik.Reporting.GraphAxis();
            graphAxis2 = new Telerik.Reporting.GraphAxis();
            pageFooterSection1 = new Telerik.Reporting.PageFooterSection();
            panel3 = new Telerik.Reporting.Panel();
            PoweredByPictureBox = new Telerik.Reporting.PictureBox();
            PoweredBytextBox = new Telerik.Reporting.TextBox();
            textBox37 = new Telerik.Reporting.TextBox();
            CommonDataSource = new Telerik.Reporting.ObjectDataSource();
            ContactTimeSummaryDataSource = new Telerik.Reporting.ObjectDataSource();
            GraphDataSource = new Telerik.Reporting.ObjectDataSource();
            ParametersDataSource = new Telerik.Reporting.ObjectDataSource();
            LeftParametersDataSource = new Telerik.Reporting.ObjectDataSource();
            RightParametersDataSource = new Telerik.Reporting.ObjectDataSource();
            objectDataSource1 = new Telerik.Reporting.ObjectDataSource();
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
            // 
            // pageHeaderSection1
            // 
            pageHeaderSection1.Bindings.Add(new Telerik.Reporting.Binding("Visible", "= IIf(PageNumber<2, True, False)"));
            pageHeaderSection1.Height = Telerik.Reporting.Drawing.Unit.Cm(6.923D);
            pageHeaderSection1.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            ConditionLabel,
            ConditionTextBox,
            TestTypeTextBox,
            TestTypeLabel,
            textBox29,
            NameLabel,
            textBox3,
            TestLogoPictureBox,
            ExerciseTextBox,
            shape1,
            panel1,
            textBox22,
            textBox23,
            textBox24,
            textBox25});
            pageHeaderSection1.Name = "pageHeaderSection1";
            pageHeaderSection1.PrintOnLastPage = true;
            pageHeaderSection1.Style.BorderColor.Default = System.Drawing.Color.DimGray;
            pageHeaderSection1.Style.BorderStyle.Bottom = Telerik.Reporting.Drawing.BorderType.Dashed;
            pageHeaderSection1.Style.BorderStyle.Top = Telerik.Reporting.Drawing.BorderType.Solid;
            pageHeaderSection1.Style.Color = System.Drawing.Color.DimGray;
            pageHeaderSection1.Style.LineColor = System.Drawing.Color.DimGray;
            // 
            // ConditionLabel
            // 
            ConditionLabel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(4.842D), Telerik.Reporting.Drawing.Unit.Cm(5.927D));
            ConditionLabel.Name = "ConditionLabel";
            ConditionLabel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(1.668D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            ConditionLabel.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            ConditionLabel.Style.Font.Italic = true;
            ConditionLabel.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(9D);
            ConditionLabel.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            ConditionLabel.Value = "Condition:";
            // 
            // ConditionTextBox
            // 
            ConditionTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(4.842D), Telerik.Reporting.Drawing.Unit.Cm(6.376D));
            ConditionTextBox.Name = "ConditionTextBox";
            ConditionTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(3.854D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            ConditionTextBox.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            ConditionTextBox.Style.Font.Bold = true;
            ConditionTextBox.Value = "= Fields.TestCondition";
            // 
            // TestTypeTextBox
            // 
            TestTypeTextBox.CanShrink = true;
            TestTypeTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.106D), Telerik.Reporting.Drawing.Unit.Cm(6.376D));
            TestTypeTextBox.Name = "TestTypeTextBox";
            TestTypeTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(4.29D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            TestTypeTextBox.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            TestTypeTextBox.Style.Font.Bold = true;
            TestTypeTextBox.Value = "= Fields.TestType";
            // 
            // TestTypeLabel
            // 
            TestTypeLabel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.106D), Telerik.Reporting.Drawing.Unit.Cm(5.927D));
            TestTypeLabel.Name = "TestTypeLabel";
            TestTypeLabel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(1.906D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            TestTypeLabel.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            TestTypeLabel.Style.Font.Italic = true;
            TestTypeLabel.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(9D);
            TestTypeLabel.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            TestTypeLabel.Value = "Test Type:";
            // 
            // textBox29
            // 
            textBox29.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.106D), Telerik.Reporting.Drawing.Unit.Cm(5.424D));
            textBox29.Name = "textBox29";
            textBox29.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(4.502D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            textBox29.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox29.Style.Font.Bold = true;
            textBox29.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Top;
            textBox29.Value = "= Fields.PersonName";
            // 
            // NameLabel
            // 
            NameLabel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.106D), Telerik.Reporting.Drawing.Unit.Cm(4.974D));
            NameLabel.Name = "NameLabel";
            NameLabel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(2.012D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            NameLabel.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            NameLabel.Style.Font.Italic = true;
            NameLabel.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(9D);
            NameLabel.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            NameLabel.Value = "Name:";
            // 
            // textBox3
            // 
            textBox3.CanGrow = false;
            textBox3.CanShrink = false;
            textBox3.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(2.236D), Telerik.Reporting.Drawing.Unit.Cm(3.757D));
            textBox3.Name = "textBox3";
            textBox3.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(14.592D), Telerik.Reporting.Drawing.Unit.Cm(0.992D));
            textBox3.Style.Color = System.Drawing.Color.FromArgb(64, 64, 64);
            textBox3.Style.Font.Bold = true;
            textBox3.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(14D);
            textBox3.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Center;
            textBox3.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            textBox3.Value = "= IIf(Fields.TestDescription = \"Start a new test definition\", \"\",  Fields.TestDescription) ";
            // 
            // TestLogoPictureBox
            // 
            TestLogoPictureBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.331D), Telerik.Reporting.Drawing.Unit.Cm(3.135D));
            TestLogoPictureBox.MimeType = "";
            TestLogoPictureBox.Name = "TestLogoPictureBox";
            TestLogoPictureBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(1.5D), Telerik.Reporting.Drawing.Unit.Cm(1.5D));
            TestLogoPictureBox.Sizing = Telerik.Reporting.Drawing.ImageSizeMode.ScaleProportional;
            TestLogoPictureBox.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            TestLogoPictureBox.Style.BorderStyle.Default = Telerik.Reporting.Drawing.BorderType.Solid;
            TestLogoPictureBox.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Center;
            TestLogoPictureBox.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            TestLogoPictureBox.Value = "";
            // 
            // ExerciseTextBox
            // 
            ExerciseTextBox.CanGrow = false;
            ExerciseTextBox.CanShrink = false;
            ExerciseTextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(2.236D), Telerik.Reporting.Drawing.Unit.Cm(2.765D));
            ExerciseTextBox.Name = "ExerciseTextBox";
            ExerciseTextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(14.592D), Telerik.Reporting.Drawing.Unit.Cm(0.992D));
            ExerciseTextBox.Style.Color = System.Drawing.Color.FromArgb(64, 64, 64);
            ExerciseTextBox.Style.Font.Bold = true;
            ExerciseTextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(22D);
            ExerciseTextBox.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Center;
            ExerciseTextBox.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            ExerciseTextBox.Value = "= Fields.Exercise";
            // 
            // shape1
            // 
            shape1.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0D), Telerik.Reporting.Drawing.Unit.Cm(2.619D));
            shape1.Name = "shape1";
            shape1.ShapeType = new Telerik.Reporting.Drawing.Shapes.LineShape(Telerik.Reporting.Drawing.Shapes.LineDirection.EW);
            shape1.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(16.96D), Telerik.Reporting.Drawing.Unit.Cm(0.132D));
            // 
            // panel1
            // 
            panel1.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            LogoPictureBox,
            textBox122});
            panel1.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.108D), Telerik.Reporting.Drawing.Unit.Cm(0.094D));
            panel1.Name = "panel1";
            panel1.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(16.744D), Telerik.Reporting.Drawing.Unit.Cm(2.3D));
            // 
            // LogoPictureBox
            // 
            LogoPictureBox.Docking = Telerik.Reporting.DockingStyle.Left;
            LogoPictureBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0D), Telerik.Reporting.Drawing.Unit.Cm(0D));
            LogoPictureBox.Name = "LogoPictureBox";
            LogoPictureBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(7D), Telerik.Reporting.Drawing.Unit.Cm(2.3D));
            LogoPictureBox.Sizing = Telerik.Reporting.Drawing.ImageSizeMode.ScaleProportional;
            // 
            // textBox122
            // 
            textBox122.Docking = Telerik.Reporting.DockingStyle.Left;
            textBox122.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(7D), Telerik.Reporting.Drawing.Unit.Cm(0D));
            textBox122.Name = "textBox122";
            textBox122.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(9.516D), Telerik.Reporting.Drawing.Unit.Cm(2.3D));
            textBox122.Style.Color = System.Drawing.Color.Black;
            textBox122.Style.Font.Bold = true;
            textBox122.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(14D);
            textBox122.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Point(6D);
            textBox122.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Left;
            textBox122.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            textBox122.Value = "=Fields.Organization";
            // 
            // textBox22
            // 
            textBox22.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(4.842D), Telerik.Reporting.Drawing.Unit.Cm(4.974D));
            textBox22.Name = "textBox22";
            textBox22.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(2.012D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            textBox22.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox22.Style.Font.Italic = true;
            textBox22.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(9D);
            textBox22.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            textBox22.Value = "PID:";
            // 
            // textBox23
            // 
            textBox23.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(7.518D), Telerik.Reporting.Drawing.Unit.Cm(4.974D));
            textBox23.Name = "textBox23";
            textBox23.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(2.012D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            textBox23.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox23.Style.Font.Italic = true;
            textBox23.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(9D);
            textBox23.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            textBox23.Value = "FID:";
            // 
            // textBox24
            // 
            textBox24.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(7.518D), Telerik.Reporting.Drawing.Unit.Cm(5.415D));
            textBox24.Name = "textBox24";
            textBox24.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(3.7D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            textBox24.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox24.Style.Font.Bold = true;
            textBox24.Value = "= Fields.PersonFid";
            // 
            // textBox25
            // 
            textBox25.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(4.842D), Telerik.Reporting.Drawing.Unit.Cm(5.415D));
            textBox25.Name = "textBox25";
            textBox25.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(2D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            textBox25.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox25.Style.Font.Bold = true;
            textBox25.Value = "= Fields.PersonPid";
            // 
            // detail
            // 
            detail.CanShrink = true;
            detail.Height = Telerik.Reporting.Drawing.Unit.Cm(9.216D);
            detail.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            list1,
            graph2,
            LeftParameterPanel,
            RightParameterPanel,
            list4});
            detail.Name = "detail";
            // 
            // list1
            // 
            list1.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Cm(15.7D)));
            list1.Body.Rows.Add(new Telerik.Reporting.TableBodyRow(Telerik.Reporting.Drawing.Unit.Cm(2.027D)));
            list1.Body.SetCellContent(0, 0, panel2);
            tableGroup1.Name = "ColumnGroup";
            list1.ColumnGroups.Add(tableGroup1);
            list1.DataSource = ContactTimeSummaryDataSource;
            list1.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            panel2});
            list1.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.2D), Telerik.Reporting.Drawing.Unit.Cm(7.066D));
            list1.Name = "list1";
            tableGroup2.Groupings.Add(new Telerik.Reporting.Grouping(null));
            tableGroup2.Name = "DetailGroup";
            list1.RowGroups.Add(tableGroup2);
            list1.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(15.7D), Telerik.Reporting.Drawing.Unit.Cm(2.027D));
            // 
            // panel2
            // 
            panel2.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            NumberOfJumpsLabel,
            FrequencyLabel,
            TotalTimeLabel,
            textBox14,
            textBox15,
            textBox16,
            textBox17,
            textBox19});
            panel2.Name = "panel2";
            panel2.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(15.7D), Telerik.Reporting.Drawing.Unit.Cm(2.027D));
            // 
            // NumberOfJumpsLabel
            // 
            NumberOfJumpsLabel.CanShrink = true;
            NumberOfJumpsLabel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0D), Telerik.Reporting.Drawing.Unit.Cm(0D));
            NumberOfJumpsLabel.Name = "NumberOfJumpsLabel";
            NumberOfJumpsLabel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(3.147D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            NumberOfJumpsLabel.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            NumberOfJumpsLabel.Style.Font.Italic = true;
            NumberOfJumpsLabel.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(9D);
            NumberOfJumpsLabel.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            NumberOfJumpsLabel.Value = "Number of contacts:";
            // 
            // FrequencyLabel
            // 
            FrequencyLabel.CanShrink = true;
            FrequencyLabel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0D), Telerik.Reporting.Drawing.Unit.Cm(1.224D));
            FrequencyLabel.Name = "FrequencyLabel";
            FrequencyLabel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(1.906D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            FrequencyLabel.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            FrequencyLabel.Style.Font.Italic = true;
            FrequencyLabel.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(9D);
            FrequencyLabel.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            FrequencyLabel.Value = "Frequency:";
            // 
            // TotalTimeLabel
            // 
            TotalTimeLabel.CanShrink = true;
            TotalTimeLabel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0D), Telerik.Reporting.Drawing.Unit.Cm(0.612D));
            TotalTimeLabel.Name = "TotalTimeLabel";
            TotalTimeLabel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(1.906D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            TotalTimeLabel.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            TotalTimeLabel.Style.Font.Italic = true;
            TotalTimeLabel.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(9D);
            TotalTimeLabel.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            TotalTimeLabel.Value = "Total time:";
            // 
            // textBox14
            // 
            textBox14.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(4.49D), Telerik.Reporting.Drawing.Unit.Cm(1.235D));
            textBox14.Name = "textBox14";
            textBox14.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(2.152D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            textBox14.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox14.Style.Font.Bold = true;
            textBox14.Value = "contacs/s";
            // 
            // textBox15
            // 
            textBox15.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(3.31D), Telerik.Reporting.Drawing.Unit.Cm(1.235D));
            textBox15.Name = "textBox15";
            textBox15.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(1.18D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            textBox15.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox15.Style.Font.Bold = true;
            textBox15.Value = "= Fields.Frequency";
            // 
            // textBox16
            // 
            textBox16.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(4.514D), Telerik.Reporting.Drawing.Unit.Cm(0.623D));
            textBox16.Name = "textBox16";
            textBox16.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(0.798D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            textBox16.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox16.Style.Font.Bold = true;
            textBox16.Value = "sec";
            // 
            // textBox17
            // 
            textBox17.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(3.298D), Telerik.Reporting.Drawing.Unit.Cm(0.623D));
            textBox17.Name = "textBox17";
            textBox17.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(1.216D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            textBox17.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox17.Style.Font.Bold = true;
            textBox17.Value = "= Fields.TotalTime";
            // 
            // textBox19
            // 
            textBox19.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(3.298D), Telerik.Reporting.Drawing.Unit.Cm(0.011D));
            textBox19.Name = "textBox19";
            textBox19.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(0.898D), Telerik.Reporting.Drawing.Unit.Cm(0.441D));
            textBox19.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox19.Style.Font.Bold = true;
            textBox19.Value = "= Fields.NumberOfContacts";
            // 
            // graph2
            // 
            graphGroup1.Groupings.Add(new Telerik.Reporting.Grouping("= Fields.Repetition"));
            graphGroup1.Name = "repetitionGroup1";
            graphGroup1.Sortings.Add(new Telerik.Reporting.Sorting("= Fields.Repetition", Telerik.Reporting.SortDirection.Asc));
            graph2.CategoryGroups.Add(graphGroup1);
            graph2.CoordinateSystems.Add(cartesianCoordinateSystem2);
            graph2.DataSource = GraphDataSource;
            graph2.Legend.Style.LineColor = System.Drawing.Color.LightGray;
            graph2.Legend.Style.LineWidth = Telerik.Reporting.Drawing.Unit.Cm(0D);
            graph2.Legend.Style.Visible = false;
            graph2.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.2D), Telerik.Reporting.Drawing.Unit.Cm(1.839D));
            graph2.Name = "graph2";
            graph2.PlotAreaStyle.LineColor = System.Drawing.Color.LightGray;
            graph2.PlotAreaStyle.LineWidth = Telerik.Reporting.Drawing.Unit.Cm(0D);
            graph2.Series.Add(barSeries2);
            graph2.SeriesGroups.Add(graphGroup2);
            graph2.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(16.572D), Telerik.Reporting.Drawing.Unit.Cm(5.027D));
            graph2.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            graph2.Style.BorderStyle.Default = Telerik.Reporting.Drawing.BorderType.Dashed;
            graph2.Style.Padding.Bottom = Telerik.Reporting.Drawing.Unit.Pixel(10D);
            graph2.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Pixel(10D);
            graph2.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Pixel(10D);
            graph2.Style.Padding.Top = Telerik.Reporting.Drawing.Unit.Pixel(10D);
            graphTitle1.Position = Telerik.Reporting.GraphItemPosition.TopCenter;
            graphTitle1.Style.LineColor = System.Drawing.Color.LightGray;
            graphTitle1.Style.LineWidth = Telerik.Reporting.Drawing.Unit.Cm(0D);
            graphTitle1.Text = "Contact time[ms]";
            graph2.Titles.Add(graphTitle1);
            // 
            // cartesianCoordinateSystem2
            // 
            cartesianCoordinateSystem2.Name = "cartesianCoordinateSystem2";
            cartesianCoordinateSystem2.XAxis = graphAxis8;
            cartesianCoordinateSystem2.YAxis = graphAxis3;
            // 
            // graphAxis8
            // 
            graphAxis8.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis8.MajorGridLineStyle.LineWidth = Telerik.Reporting.Drawing.Unit.Pixel(1D);
            graphAxis8.MajorTickMarkDisplayType = Telerik.Reporting.GraphAxisTickMarkDisplayType.Outside;
            graphAxis8.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis8.MinorGridLineStyle.LineWidth = Telerik.Reporting.Drawing.Unit.Pixel(1D);
            graphAxis8.MinorGridLineStyle.Visible = false;
            graphAxis8.Name = "GraphAxis1";
            numericalScale1.Minimum = 0D;
            graphAxis8.Scale = numericalScale1;
            graphAxis8.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(7D);
            // 
            // graphAxis3
            // 
            graphAxis3.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis3.MajorGridLineStyle.LineWidth = Telerik.Reporting.Drawing.Unit.Pixel(1D);
            graphAxis3.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis3.MinorGridLineStyle.LineWidth = Telerik.Reporting.Drawing.Unit.Pixel(1D);
            graphAxis3.MinorGridLineStyle.Visible = false;
            graphAxis3.Name = "graphAxis3";
            numericalScale2.Minimum = 0D;
            graphAxis3.Scale = numericalScale2;
            graphAxis3.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(7D);
            // 
            // barSeries2
            // 
            barSeries2.CategoryGroup = graphGroup1;
            barSeries2.CoordinateSystem = cartesianCoordinateSystem2;
            barSeries2.DataPointLabel = "= Sum(Fields.ContactTime)";
            barSeries2.DataPointLabelStyle.Visible = false;
            barSeries2.DataPointStyle.BackgroundColor = System.Drawing.Color.FromArgb(51, 193, 255);
            barSeries2.DataPointStyle.LineColor = System.Drawing.Color.DarkBlue;
            barSeries2.DataPointStyle.LineWidth = Telerik.Reporting.Drawing.Unit.Cm(0.01D);
            barSeries2.DataPointStyle.Visible = true;
            barSeries2.LegendItem.Value = "ContactTime";
            barSeries2.Name = "barSeries2";
            graphGroup2.Name = "seriesGroup1";
            barSeries2.SeriesGroup = graphGroup2;
            barSeries2.X = "= Sum(Fields.Repetition)";
            barSeries2.Y = "= Sum(Fields.ContactTime)";
            // 
            // LeftParameterPanel
            // 
            LeftParameterPanel.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            list3});
            LeftParameterPanel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.2D), Telerik.Reporting.Drawing.Unit.Cm(0.199D));
            LeftParameterPanel.Name = "LeftParameterPanel";
            LeftParameterPanel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(8.286D), Telerik.Reporting.Drawing.Unit.Cm(0.741D));
            LeftParameterPanel.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            LeftParameterPanel.Style.BorderStyle.Default = Telerik.Reporting.Drawing.BorderType.Dashed;
            LeftParameterPanel.Style.BorderWidth.Right = Telerik.Reporting.Drawing.Unit.Point(0D);
            // 
            // list3
            // 
            list3.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Cm(7.9D)));
            list3.Body.Rows.Add(new Telerik.Reporting.TableBodyRow(Telerik.Reporting.Drawing.Unit.Cm(0.553D)));
            list3.Body.SetCellContent(0, 0, panel6);
            tableGroup3.Name = "ColumnGroup";
            list3.ColumnGroups.Add(tableGroup3);
            list3.DataSource = LeftParametersDataSource;
            list3.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            panel6});
            list3.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.1D), Telerik.Reporting.Drawing.Unit.Cm(0.097D));
            list3.Name = "list3";
            tableGroup4.Groupings.Add(new Telerik.Reporting.Grouping(null));
            tableGroup4.Name = "DetailGroup";
            list3.RowGroups.Add(tableGroup4);
            list3.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Pixel(298.58D), Telerik.Reporting.Drawing.Unit.Pixel(20.9D));
            // 
            // panel6
            // 
            panel6.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            textBox130,
            textBox131});
            panel6.Name = "panel6";
            panel6.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(7.9D), Telerik.Reporting.Drawing.Unit.Cm(0.553D));
            // 
            // textBox130
            // 
            textBox130.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.047D), Telerik.Reporting.Drawing.Unit.Cm(0.046D));
            textBox130.Name = "textBox130";
            textBox130.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(3D), Telerik.Reporting.Drawing.Unit.Cm(0.459D));
            textBox130.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox130.Style.Font.Italic = true;
            textBox130.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(9D);
            textBox130.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            textBox130.Value = "= Format(\"{0:0}:\",Fields.Parameter)";
            // 
            // textBox131
            // 
            textBox131.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(3.047D), Telerik.Reporting.Drawing.Unit.Cm(0.046D));
            textBox131.Name = "textBox131";
            textBox131.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(4.795D), Telerik.Reporting.Drawing.Unit.Cm(0.459D));
            textBox131.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox131.Style.Font.Bold = true;
            textBox131.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            textBox131.Style.Visible = true;
            textBox131.Value = "= Fields.ParameterValue";
            // 
            // RightParameterPanel
            // 
            RightParameterPanel.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            list2});
            RightParameterPanel.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(8.502D), Telerik.Reporting.Drawing.Unit.Cm(0.199D));
            RightParameterPanel.Name = "RightParameterPanel";
            RightParameterPanel.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(8.27D), Telerik.Reporting.Drawing.Unit.Cm(0.741D));
            RightParameterPanel.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            RightParameterPanel.Style.BorderStyle.Default = Telerik.Reporting.Drawing.BorderType.Dashed;
            RightParameterPanel.Style.BorderWidth.Right = Telerik.Reporting.Drawing.Unit.Point(1D);
            // 
            // list2
            // 
            list2.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Cm(7.9D)));
            list2.Body.Rows.Add(new Telerik.Reporting.TableBodyRow(Telerik.Reporting.Drawing.Unit.Cm(0.553D)));
            list2.Body.SetCellContent(0, 0, panel4);
            tableGroup5.Name = "ColumnGroup";
            list2.ColumnGroups.Add(tableGroup5);
            list2.DataSource = RightParametersDataSource;
            list2.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            panel4});
            list2.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.269D), Telerik.Reporting.Drawing.Unit.Cm(0.097D));
            list2.Name = "list2";
            tableGroup6.Groupings.Add(new Telerik.Reporting.Grouping(null));
            tableGroup6.Name = "DetailGroup";
            list2.RowGroups.Add(tableGroup6);
            list2.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Pixel(298.58D), Telerik.Reporting.Drawing.Unit.Cm(0.553D));
            // 
            // panel4
            // 
            panel4.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            textBox128,
            textBox129});
            panel4.Name = "panel4";
            panel4.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(7.9D), Telerik.Reporting.Drawing.Unit.Cm(0.553D));
            // 
            // textBox128
            // 
            textBox128.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.053D), Telerik.Reporting.Drawing.Unit.Cm(0.048D));
            textBox128.Name = "textBox128";
            textBox128.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(3D), Telerik.Reporting.Drawing.Unit.Cm(0.459D));
            textBox128.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox128.Style.Font.Italic = true;
            textBox128.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(9D);
            textBox128.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            textBox128.Value = "= IIf(StringCompare(Fields.Parameter,\"\") = 0, \"\", Format(\"{0:0}:\", Fields.Parameter))";
            // 
            // textBox129
            // 
            textBox129.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(3.054D), Telerik.Reporting.Drawing.Unit.Cm(0.048D));
            textBox129.Name = "textBox129";
            textBox129.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(4.795D), Telerik.Reporting.Drawing.Unit.Cm(0.459D));
            textBox129.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox129.Style.Font.Bold = true;
            textBox129.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            textBox129.Style.Visible = true;
            textBox129.Value = "= Fields.ParameterValue";
            // 
            // list4
            // 
            list4.Bindings.Add(new Telerik.Reporting.Binding("Visible", "= IIf(Fields.NoComment = True, False, True)"));
            list4.Body.Columns.Add(new Telerik.Reporting.TableBodyColumn(Telerik.Reporting.Drawing.Unit.Pixel(626.34D)));
            list4.Body.Rows.Add(new Telerik.Reporting.TableBodyRow(Telerik.Reporting.Drawing.Unit.Cm(0.682D)));
            list4.Body.SetCellContent(0, 0, panel5);
            tableGroup7.Name = "ColumnGroup";
            list4.ColumnGroups.Add(tableGroup7);
            list4.DataSource = ParametersDataSource;
            list4.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            panel5});
            list4.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.2D), Telerik.Reporting.Drawing.Unit.Cm(0.957D));
            list4.Name = "list4";
            tableGroup8.Groupings.Add(new Telerik.Reporting.Grouping(null));
            tableGroup8.Name = "DetailGroup";
            list4.RowGroups.Add(tableGroup8);
            list4.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(16.572D), Telerik.Reporting.Drawing.Unit.Cm(0.682D));
            // 
            // panel5
            // 
            panel5.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            textBox132,
            textBox133});
            panel5.Name = "panel5";
            panel5.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Pixel(626.36D), Telerik.Reporting.Drawing.Unit.Cm(0.682D));
            panel5.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            panel5.Style.BorderStyle.Default = Telerik.Reporting.Drawing.BorderType.Dashed;
            // 
            // textBox132
            // 
            textBox132.Bindings.Add(new Telerik.Reporting.Binding("Visible", "= IIf(StringCompare(Fields.Parameter, \"NoComment\") = 0, false, true)"));
            textBox132.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(2.144D), Telerik.Reporting.Drawing.Unit.Cm(0.115D));
            textBox132.Name = "textBox132";
            textBox132.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(14.261D), Telerik.Reporting.Drawing.Unit.Cm(0.459D));
            textBox132.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox132.Style.Font.Bold = true;
            textBox132.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            textBox132.Style.Visible = true;
            textBox132.Value = "= Fields.ParameterValue";
            // 
            // textBox133
            // 
            textBox133.Bindings.Add(new Telerik.Reporting.Binding("Visible", "= IIf(StringCompare(Fields.Parameter, \"NoComment\") = 0, false, true)"));
            textBox133.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0.147D), Telerik.Reporting.Drawing.Unit.Cm(0.115D));
            textBox133.Name = "textBox133";
            textBox133.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(1.996D), Telerik.Reporting.Drawing.Unit.Cm(0.459D));
            textBox133.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox133.Style.Font.Italic = true;
            textBox133.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(9D);
            textBox133.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Middle;
            textBox133.Value = "= Format(\"{0:0}:\",Fields.Parameter)";
            // 
            // graphAxis4
            // 
            graphAxis4.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis4.MajorGridLineStyle.LineWidth = Telerik.Reporting.Drawing.Unit.Pixel(1D);
            graphAxis4.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis4.MinorGridLineStyle.LineWidth = Telerik.Reporting.Drawing.Unit.Pixel(1D);
            graphAxis4.MinorGridLineStyle.Visible = false;
            graphAxis4.Name = "graphAxis4";
            graphAxis4.Scale = categoryScale1;
            graphAxis4.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(7D);
            // 
            // graphAxis6
            // 
            graphAxis6.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis6.MajorGridLineStyle.LineWidth = Telerik.Reporting.Drawing.Unit.Pixel(1D);
            graphAxis6.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis6.MinorGridLineStyle.LineWidth = Telerik.Reporting.Drawing.Unit.Pixel(1D);
            graphAxis6.MinorGridLineStyle.Visible = false;
            graphAxis6.Name = "graphAxis6";
            graphAxis6.Scale = categoryScale2;
            graphAxis6.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(7D);
            // 
            // graphAxis2
            // 
            graphAxis2.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis2.MajorGridLineStyle.LineWidth = Telerik.Reporting.Drawing.Unit.Pixel(1D);
            graphAxis2.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis2.MinorGridLineStyle.LineWidth = Telerik.Reporting.Drawing.Unit.Pixel(1D);
            graphAxis2.MinorGridLineStyle.Visible = false;
            graphAxis2.Name = "graphAxis2";
            graphAxis2.Scale = categoryScale3;
            graphAxis2.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(7D);
            // 
            // pageFooterSection1
            // 
            pageFooterSection1.Height = Telerik.Reporting.Drawing.Unit.Cm(0.701D);
            pageFooterSection1.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            panel3});
            pageFooterSection1.Name = "pageFooterSection1";
            // 
            // panel3
            // 
            panel3.Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            PoweredByPictureBox,
            PoweredBytextBox,
            textBox37});
            panel3.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(6.853D), Telerik.Reporting.Drawing.Unit.Cm(0D));
            panel3.Name = "panel3";
            panel3.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(10.107D), Telerik.Reporting.Drawing.Unit.Cm(0.701D));
            // 
            // PoweredByPictureBox
            // 
            PoweredByPictureBox.Docking = Telerik.Reporting.DockingStyle.Right;
            PoweredByPictureBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(6.607D), Telerik.Reporting.Drawing.Unit.Cm(0D));
            PoweredByPictureBox.Name = "PoweredByPictureBox";
            PoweredByPictureBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(3.5D), Telerik.Reporting.Drawing.Unit.Cm(0.701D));
            PoweredByPictureBox.Sizing = Telerik.Reporting.Drawing.ImageSizeMode.ScaleProportional;
            // 
            // PoweredBytextBox
            // 
            PoweredBytextBox.Docking = Telerik.Reporting.DockingStyle.Right;
            PoweredBytextBox.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(4.967D), Telerik.Reporting.Drawing.Unit.Cm(0D));
            PoweredBytextBox.Name = "PoweredBytextBox";
            PoweredBytextBox.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(1.64D), Telerik.Reporting.Drawing.Unit.Cm(0.701D));
            PoweredBytextBox.Style.Color = System.Drawing.Color.LightGray;
            PoweredBytextBox.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(8D);
            PoweredBytextBox.Style.Padding.Bottom = Telerik.Reporting.Drawing.Unit.Point(2D);
            PoweredBytextBox.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            PoweredBytextBox.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Bottom;
            PoweredBytextBox.Value = "Powered by";
            // 
            // textBox37
            // 
            textBox37.Docking = Telerik.Reporting.DockingStyle.Left;
            textBox37.Location = new Telerik.Reporting.Drawing.PointU(Telerik.Reporting.Drawing.Unit.Cm(0D), Telerik.Reporting.Drawing.Unit.Cm(0D));
            textBox37.Name = "textBox37";
            textBox37.Size = new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(1.64D), Telerik.Reporting.Drawing.Unit.Cm(0.701D));
            textBox37.Style.Color = System.Drawing.Color.LightGray;
            textBox37.Style.Font.Bold = true;
            textBox37.Style.Font.Size = Telerik.Reporting.Drawing.Unit.Point(10D);
            textBox37.Style.Padding.Bottom = Telerik.Reporting.Drawing.Unit.Point(2D);
            textBox37.Style.TextAlign = Telerik.Reporting.Drawing.HorizontalAlign.Right;
            textBox37.Style.VerticalAlign = Telerik.Reporting.Drawing.VerticalAlign.Bottom;
            textBox37.Value = "= Format(\"{0} / {1}\", PageNumber, PageCount)";
            // 
            // CommonDataSource
            // 
            CommonDataSource.DataMember = "GetCommonData";
            CommonDataSource.DataSource = typeof(ReportsData);
            CommonDataSource.Name = "CommonDataSource";
            // 
            // ContactTimeSummaryDataSource
            // 
            ContactTimeSummaryDataSource.DataMember = "GetContactTimeSummaryData";
            ContactTimeSummaryDataSource.DataSource = typeof(ReportsData);
            ContactTimeSummaryDataSource.Name = "ContactTimeSummaryDataSource";
            // 
            // GraphDataSource
            // 
            GraphDataSource.DataMember = "GetContactTimeGraphData";
            GraphDataSource.DataSource = typeof(ReportsData);
            GraphDataSource.Name = "GraphDataSource";
            // 
            // ParametersDataSource
            // 
            ParametersDataSource.DataMember = "GetTestParameters";
            ParametersDataSource.DataSource = typeof(ReportsData);
            ParametersDataSource.Name = "ParametersDataSource";
            // 
            // LeftParametersDataSource
            // 
            LeftParametersDataSource.DataMember = "GetTestParameters";
            LeftParametersDataSource.DataSource = typeof(ReportsData);
            LeftParametersDataSource.Name = "LeftParametersDataSource";
            // 
            // RightParametersDataSource
            // 
            RightParametersDataSource.DataMember = "GetTestParameters";
            RightParametersDataSource.DataSource = typeof(ReportsData);
            RightParametersDataSource.Name = "RightParametersDataSource";
            // 
            // objectDataSource1
            // 
            objectDataSource1.Name = "objectDataSource1";
            // 
            // ContactTimeReport
            // 
            DataSource = CommonDataSource;
            Items.AddRange(new Telerik.Reporting.ReportItemBase[] {
            pageHeaderSection1,
            detail,
            pageFooterSection1});
            Name = "JumpReport";
            PageSettings.Margins = new Telerik.Reporting.Drawing.MarginsU(Telerik.Reporting.Drawing.Unit.Mm(25.4D), Telerik.Reporting.Drawing.Unit.Mm(15D), Telerik.Reporting.Drawing.Unit.Mm(10D), Telerik.Reporting.Drawing.Unit.Mm(21D));
            PageSettings.PaperKind = System.Drawing.Printing.PaperKind.A4;
            styleRule1.Selectors.AddRange(new Telerik.Reporting.Drawing.ISelector[] {
            new Telerik.Reporting.Drawing.TypeSelector(typeof(Telerik.Reporting.TextItemBase)),
            new Telerik.Reporting.Drawing.TypeSelector(typeof(Telerik.Reporting.HtmlTextBox))});
            styleRule1.Style.Padding.Left = Telerik.Reporting.Drawing.Unit.Point(2D);
            styleRule1.Style.Padding.Right = Telerik.Reporting.Drawing.Unit.Point(2D);
            StyleSheet.AddRange(new Telerik.Reporting.Drawing.StyleRule[] {
            styleRule1});
            Width = Telerik.Reporting.Drawing.Unit.Cm(16.96D);
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }
    }
}
