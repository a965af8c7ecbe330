namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    using Telerik.Reporting;
    using Telerik.Reporting.Drawing;
    using System.Collections.Generic;
    using Privivia.ObdeRex.Domain.Interfaces.TestResults;
    using System.Linq;
    using Privivia.ObdeRex.Domain.Entities.Enums;
    using Privivia.ObdeRex.Domain.Entities.Tests;
    using Privivia.ObdeRex.Domain.Entities.TestResults;
    using System;
    using System.Windows;
    using Bitmap = System.Drawing.Bitmap;
    using Privivia.ObdeRex.Domain.Interfaces.Tests;
    using Privivia.ObdeRex.Domain.Interfaces.Person;
    using Privivia.ObdeRex.Domain.Interfaces.Protocol;
    using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
    using Caliburn.Micro;

    public class IsometricReport : Telerik.Reporting.Report, IPriviviaReport
    {
        private readonly ILicenseChecker _licenseChecker = IoC.Get<ILicenseChecker>();
        List<ITestResult> _testResults = null;

        private DetailSection detail;
        private PageFooterSection pageFooterSection1;
        private ObjectDataSource CommonDataSource;
        private Telerik.Reporting.TextBox textBox1;
        private Telerik.Reporting.TextBox textBox2;
        private Telerik.Reporting.TextBox textBox3;
        private GraphAxis graphAxis2;
        private GraphAxis graphAxis1;
        private CartesianCoordinateSystem cartesianCoordinateSystem1;
        private BarSeries barSeries1;
        private CartesianCoordinateSystem cartesianCoordinateSystem4;
        private GraphAxis graphAxis8;
        private GraphAxis graphAxis7;
        private Telerik.Reporting.Table BothTable;
        private Telerik.Reporting.TextBox textBox25;
        private Telerik.Reporting.TextBox textBox26;
        private Telerik.Reporting.TextBox textBox28;
        private Telerik.Reporting.TextBox textBox30;
        private Telerik.Reporting.TextBox textBox31;
        private Telerik.Reporting.TextBox textBox39;
        private Telerik.Reporting.TextBox textBox42;
        private Telerik.Reporting.TextBox textBox45;
        private Telerik.Reporting.TextBox textBox46;
        private Telerik.Reporting.TextBox textBox47;
        private Telerik.Reporting.TextBox textBox48;
        private Telerik.Reporting.TextBox textBox49;
        private Telerik.Reporting.TextBox textBox50;
        private PageHeaderSection pageHeaderSection1;
        private Telerik.Reporting.TextBox textBox41;
        private Telerik.Reporting.TextBox textBox40;
        private Telerik.Reporting.TextBox textBox32;
        private Telerik.Reporting.TextBox textBox29;
        private Telerik.Reporting.TextBox ConditionLable;
        private Telerik.Reporting.TextBox NameLable;
        private Telerik.Reporting.Panel panel1;
        private Telerik.Reporting.PictureBox LogoPictureBox;
        private Telerik.Reporting.TextBox textBox21;
        private Telerik.Reporting.Shape shape1;
        private Telerik.Reporting.TextBox ExerciseTextBox;
        private Telerik.Reporting.PictureBox TestLogoPictureBox;
        private Telerik.Reporting.TextBox textBox34;
        private Telerik.Reporting.TextBox textBox80;
        private Telerik.Reporting.TextBox textBox67;
        private Telerik.Reporting.TextBox textBox5;
        private Telerik.Reporting.TextBox textBox4;
        private Graph BothGraph;
        private ObjectDataSource LeftParametersDataSource;
        private ObjectDataSource RightParametersDataSource;
        private Telerik.Reporting.TextBox textBox6;
        private CartesianCoordinateSystem cartesianCoordinateSystem2;
        private GraphAxis graphAxis3;
        private GraphAxis graphAxis4;
        private LineSeries bothLineSeries;
        private LineSeries leftLineSeries;
        private LineSeries rightLineSeries;
        private Telerik.Reporting.Panel LeftParameterPanel;
        private Telerik.Reporting.List list1;
        private Telerik.Reporting.Panel panel6;
        private Telerik.Reporting.TextBox textBox130;
        private Telerik.Reporting.TextBox textBox131;
        private Telerik.Reporting.Panel RightParameterPanel;
        private Telerik.Reporting.List list2;
        private Telerik.Reporting.Panel panel4;
        private Telerik.Reporting.TextBox textBox128;
        private Telerik.Reporting.TextBox textBox129;
        private Telerik.Reporting.List list4;
        private Telerik.Reporting.Panel panel5;
        private Telerik.Reporting.TextBox textBox132;
        private Telerik.Reporting.TextBox textBox133;
        private ObjectDataSource ParametersDataSource;
        private Telerik.Reporting.Panel panel2;
        private Telerik.Reporting.PictureBox PoweredByPictureBox;
        private Telerik.Reporting.TextBox PoweredBytextBox;
        private Telerik.Reporting.TextBox textBox37;
        private Telerik.Reporting.TextBox textBox8;
        private Telerik.Reporting.TextBox textBox7;
        private Telerik.Reporting.TextBox BothHeaderTextBox;
        private Telerik.Reporting.TextBox LeftRightHeaderTextBox;
        private Graph LeftRightGraph;
        private CartesianCoordinateSystem cartesianCoordinateSystem3;
        private GraphAxis graphAxis5;
        private GraphAxis graphAxis6;
        private LineSeries lineSeries2;
        private LineSeries lineSeries3;
        private Telerik.Reporting.Table LeftRightTable;
        private Telerik.Reporting.TextBox textBox11;
        private Telerik.Reporting.TextBox textBox12;
        private Telerik.Reporting.TextBox textBox13;
        private Telerik.Reporting.TextBox textBox14;
        private Telerik.Reporting.TextBox textBox15;
        private Telerik.Reporting.TextBox textBox16;
        private Telerik.Reporting.TextBox textBox17;
        private Telerik.Reporting.TextBox textBox18;
        private Telerik.Reporting.TextBox textBox9;
        private Telerik.Reporting.TextBox textBox19;
        private Telerik.Reporting.TextBox textBox20;
        private Telerik.Reporting.TextBox textBox22;
        private Telerik.Reporting.TextBox textBox23;
        private Telerik.Reporting.TextBox textBox24;
        private Telerik.Reporting.TextBox textBox27;
        private Telerik.Reporting.TextBox textBox33;
        private ObjectDataSource BothGraphDataSource;
        private ObjectDataSource LeftRightGraphDataSource;
        private ObjectDataSource BothTableDataSource;
        private ObjectDataSource LeftRightTableDataSource;
        private Telerik.Reporting.TextBox textBox35;
        private Telerik.Reporting.TextBox textBox10;
        private Telerik.Reporting.TextBox textBox43;
        private Telerik.Reporting.TextBox textBox36;

        public ITestBase Data { get; private set; }
        public IProtocol Protocol { get; private set; }
        public IPerson Person { get; private set; }
        public bool IsMainPage { get; private set; }
        public Bitmap Logo { get; private set; }

        public IsometricReport(ITestBase data = null, List<ITestResult> testResults = null)
        {
            InitializeComponent();

            Data = data;
            _testResults = testResults;
            Logo = ReportsData.GetLogo();
            LogoPictureBox.Value = new Bitmap(Logo);
            LogoPictureBox.Size = ReportsData.GetImageSize(Logo, LogoPictureBox.Size);

            Logo = ReportsData.GetLogo();
            TestLogoPictureBox.Value = new Bitmap(Logo);
            TestLogoPictureBox.Size = ReportsData.GetImageSize(Logo, TestLogoPictureBox.Size);

            var barbellImageResource = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Barbell.png"));
            if (barbellImageResource != null)
            {
                var barbellImage = new Bitmap(barbellImageResource.Stream);
                TestLogoPictureBox.Value = barbellImage;
            }
            var mlLogoImageResource = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Ml_Text.png"));
            if (mlLogoImageResource != null)
            {
                var mlLogoImage = new Bitmap(mlLogoImageResource.Stream);
                mlLogoImage = ReportsData.SetImageOpacity(mlLogoImage, (float)0.5);
                PoweredByPictureBox.Value = mlLogoImage;
            }
            if (Data is TestBase testBase)
            {
                testBase.ExtendRawData();
            }
            var organization = _licenseChecker.GetInfo(LicenseManagerENUM.Organization);
            CommonDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            CommonDataSource.Parameters.Add(new ObjectDataSourceParameter("organization", typeof(string), organization));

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
            BothGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("results", typeof(object[]), (Data as TestBase)?.Results.ToArray()));
            BothGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("bothGraph", typeof(bool), true));

            LeftRightGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            LeftRightGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("results", typeof(object[]), (Data as TestBase)?.Results.ToArray()));
            LeftRightGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("bothGraph", typeof(bool), false));

            BothTableDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            BothTableDataSource.Parameters.Add(new ObjectDataSourceParameter("testSide", typeof(string), "Both"));

            LeftRightTableDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            LeftRightTableDataSource.Parameters.Add(new ObjectDataSourceParameter("testSide", typeof(string), "LeftRight"));

            var testResultsByRepetition = (Data as TestBase)?.Results
                .Cast<IsometricStrengthTestResult>()
                .GroupBy(t => t.TestNumber)
                .ToList();

            BothGraph.Visible = false;
            BothTable.Visible = false;
            BothHeaderTextBox.Visible = false;
            LeftRightGraph.Visible = false;
            LeftRightTable.Visible = false;
            LeftRightHeaderTextBox.Visible = false;

            var alreadyBoth = false;
            var alreadyLeftRight = false;
            if (testResultsByRepetition != null)
            foreach (var result in testResultsByRepetition)
            {
                if (result.Any(g => g.Side == TestSide.Both) && !alreadyBoth)
                {
                    BothGraph.Visible = true;
                    BothTable.Visible = true;
                    BothHeaderTextBox.Visible = true;
                    alreadyBoth = true;
                }
                else if (!result.Any(g => g.Side == TestSide.Both) && !(result.Any(g => g.Side == TestSide.Both) && alreadyBoth))
                {
                    if (result.Any(g => g.Side == TestSide.Left || g.Side == TestSide.Right) && !alreadyLeftRight)
                    {
                        LeftRightGraph.Visible = true;
                        LeftRightTable.Visible = true;
                        LeftRightHeaderTextBox.Visible = true;
                        alreadyLeftRight = true;
                    }
                }
            }
        }
        public void ClearReport()
        {
            Person = null;
            Data = null;
            Protocol = null;
        }

        private void InitializeComponent()
        {
            FormattingRule formattingRule1 = new FormattingRule();
            FormattingRule formattingRule2 = new FormattingRule();
            TableGroup tableGroup1 = new TableGroup();
            TableGroup tableGroup2 = new TableGroup();
            TableGroup tableGroup3 = new TableGroup();
            TableGroup tableGroup4 = new TableGroup();
            TableGroup tableGroup5 = new TableGroup();
            TableGroup tableGroup6 = new TableGroup();
            TableGroup tableGroup7 = new TableGroup();
            TableGroup tableGroup8 = new TableGroup();
            TableGroup tableGroup9 = new TableGroup();
            TableGroup tableGroup10 = new TableGroup();
            GraphGroup graphGroup1 = new GraphGroup();
            NumericalScale numericalScale1 = new NumericalScale();
            NumericalScale numericalScale2 = new NumericalScale();
            GraphGroup graphGroup2 = new GraphGroup();
            TableGroup tableGroup11 = new TableGroup();
            TableGroup tableGroup12 = new TableGroup();
            TableGroup tableGroup13 = new TableGroup();
            TableGroup tableGroup14 = new TableGroup();
            TableGroup tableGroup15 = new TableGroup();
            TableGroup tableGroup16 = new TableGroup();
            GraphGroup graphGroup3 = new GraphGroup();
            NumericalScale numericalScale3 = new NumericalScale();
            NumericalScale numericalScale4 = new NumericalScale();
            GraphGroup graphGroup4 = new GraphGroup();
            TableGroup tableGroup17 = new TableGroup();
            TableGroup tableGroup18 = new TableGroup();
            TableGroup tableGroup19 = new TableGroup();
            TableGroup tableGroup20 = new TableGroup();
            TableGroup tableGroup21 = new TableGroup();
            TableGroup tableGroup22 = new TableGroup();
            TableGroup tableGroup23 = new TableGroup();
            TableGroup tableGroup24 = new TableGroup();
            TableGroup tableGroup25 = new TableGroup();
            TableGroup tableGroup26 = new TableGroup();
            CategoryScale categoryScale1 = new CategoryScale();
            NumericalScale numericalScale5 = new NumericalScale();
            GraphGroup graphGroup5 = new GraphGroup();
            GraphGroup graphGroup6 = new GraphGroup();
            CategoryScale categoryScale2 = new CategoryScale();
            NumericalScale numericalScale6 = new NumericalScale();
            Group group1 = new Group();
            Group group2 = new Group();
            StyleRule styleRule1 = new StyleRule();
            StyleRule styleRule2 = new StyleRule();
            StyleRule styleRule3 = new StyleRule();
            DescendantSelector descendantSelector1 = new DescendantSelector();
            StyleRule styleRule4 = new StyleRule();
            DescendantSelector descendantSelector2 = new DescendantSelector();
            textBox7 = new Telerik.Reporting.TextBox();
            textBox42 = new Telerik.Reporting.TextBox();
            textBox45 = new Telerik.Reporting.TextBox();
            textBox46 = new Telerik.Reporting.TextBox();
            textBox10 = new Telerik.Reporting.TextBox();
            textBox47 = new Telerik.Reporting.TextBox();
            textBox48 = new Telerik.Reporting.TextBox();
            textBox49 = new Telerik.Reporting.TextBox();
            textBox50 = new Telerik.Reporting.TextBox();
            textBox9 = new Telerik.Reporting.TextBox();
            textBox19 = new Telerik.Reporting.TextBox();
            textBox20 = new Telerik.Reporting.TextBox();
            textBox22 = new Telerik.Reporting.TextBox();
            textBox36 = new Telerik.Reporting.TextBox();
            textBox23 = new Telerik.Reporting.TextBox();
            textBox24 = new Telerik.Reporting.TextBox();
            textBox27 = new Telerik.Reporting.TextBox();
            textBox33 = new Telerik.Reporting.TextBox();
            textBox1 = new Telerik.Reporting.TextBox();
            textBox2 = new Telerik.Reporting.TextBox();
            textBox3 = new Telerik.Reporting.TextBox();
            detail = new DetailSection();
            BothTable = new Telerik.Reporting.Table();
            textBox25 = new Telerik.Reporting.TextBox();
            textBox26 = new Telerik.Reporting.TextBox();
            textBox28 = new Telerik.Reporting.TextBox();
            textBox30 = new Telerik.Reporting.TextBox();
            textBox31 = new Telerik.Reporting.TextBox();
            textBox39 = new Telerik.Reporting.TextBox();
            textBox6 = new Telerik.Reporting.TextBox();
            textBox8 = new Telerik.Reporting.TextBox();
            textBox35 = new Telerik.Reporting.TextBox();
            BothTableDataSource = new ObjectDataSource();
            BothGraph = new Graph();
            cartesianCoordinateSystem2 = new CartesianCoordinateSystem();
            graphAxis3 = new GraphAxis();
            graphAxis4 = new GraphAxis();
            BothGraphDataSource = new ObjectDataSource();
            bothLineSeries = new LineSeries();
            leftLineSeries = new LineSeries();
            rightLineSeries = new LineSeries();
            LeftParameterPanel = new Telerik.Reporting.Panel();
            list1 = new Telerik.Reporting.List();
            panel6 = new Telerik.Reporting.Panel();
            textBox130 = new Telerik.Reporting.TextBox();
            textBox131 = new Telerik.Reporting.TextBox();
            LeftParametersDataSource = new ObjectDataSource();
            RightParameterPanel = new Telerik.Reporting.Panel();
            list2 = new Telerik.Reporting.List();
            panel4 = new Telerik.Reporting.Panel();
            textBox128 = new Telerik.Reporting.TextBox();
            textBox129 = new Telerik.Reporting.TextBox();
            RightParametersDataSource = new ObjectDataSource();
            list4 = new Telerik.Reporting.List();
            panel5 = new Telerik.Reporting.Panel();
            textBox132 = new Telerik.Reporting.TextBox();
            textBox133 = new Telerik.Reporting.TextBox();
            ParametersDataSource = new ObjectDataSource();
            BothHeaderTextBox = new Telerik.Reporting.TextBox();
            LeftRightHeaderTextBox = new Telerik.Reporting.TextBox();
            LeftRightGraph = new Graph();
            cartesianCoordinateSystem3 = new CartesianCoordinateSystem();
            graphAxis5 = new GraphAxis();
            graphAxis6 = new GraphAxis();
            LeftRightGraphDataSource = new ObjectDataSource();
            lineSeries2 = new LineSeries();
            lineSeries3 = new LineSeries();
            LeftRightTable = new Telerik.Reporting.Table();
            textBox11 = new Telerik.Reporting.TextBox();
            textBox12 = new Telerik.Reporting.TextBox();
            textBox13 = new Telerik.Reporting.TextBox();
            textBox14 = new Telerik.Reporting.TextBox();
            textBox15 = new Telerik.Reporting.TextBox();
            textBox16 = new Telerik.Reporting.TextBox();
            textBox17 = new Telerik.Reporting.TextBox();
            textBox18 = new Telerik.Reporting.TextBox();
            textBox43 = new Telerik.Reporting.TextBox();
            LeftRightTableDataSource = new ObjectDataSource();
            pageFooterSection1 = new PageFooterSection();
            panel2 = new Telerik.Reporting.Panel();
            PoweredByPictureBox = new Telerik.Reporting.PictureBox();
            PoweredBytextBox = new Telerik.Reporting.TextBox();
            textBox37 = new Telerik.Reporting.TextBox();
            graphAxis2 = new GraphAxis();
            graphAxis1 = new GraphAxis();
            cartesianCoordinateSystem1 = new CartesianCoordinateSystem();
            barSeries1 = new BarSeries();
            cartesianCoordinateSystem4 = new CartesianCoordinateSystem();
            graphAxis8 = new GraphAxis();
            graphAxis7 = new GraphAxis();
            pageHeaderSection1 = new PageHeaderSection();
            textBox41 = new Telerik.Reporting.TextBox();
            textBox40 = new Telerik.Reporting.TextBox();
            textBox32 = new Telerik.Reporting.TextBox();
            textBox29 = new Telerik.Reporting.TextBox();
            ConditionLable = new Telerik.Reporting.TextBox();
            NameLable = new Telerik.Reporting.TextBox();
            panel1 = new Telerik.Reporting.Panel();
            LogoPictureBox = new Telerik.Reporting.PictureBox();
            textBox21 = new Telerik.Reporting.TextBox();
            shape1 = new Telerik.Reporting.Shape();
            ExerciseTextBox = new Telerik.Reporting.TextBox();
            TestLogoPictureBox = new Telerik.Reporting.PictureBox();
            textBox34 = new Telerik.Reporting.TextBox();
            textBox80 = new Telerik.Reporting.TextBox();
            textBox67 = new Telerik.Reporting.TextBox();
            textBox5 = new Telerik.Reporting.TextBox();
            textBox4 = new Telerik.Reporting.TextBox();
            CommonDataSource = new ObjectDataSource();
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();

            textBox7.Name = "textBox7";
            textBox7.Size = new SizeU(Unit.Cm(1.557D), Unit.Cm(0.606D));
            textBox7.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox7.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox7.Style.TextAlign = HorizontalAlign.Center;
            textBox7.StyleName = "Normal.TableHeader";
            textBox7.Value = "Time";

            textBox42.Name = "textBox42";
            textBox42.Size = new SizeU(Unit.Cm(2.219D), Unit.Cm(0.606D));
            textBox42.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox42.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox42.Style.BorderStyle.Left = BorderType.Dotted;
            textBox42.Style.BorderStyle.Top = BorderType.Dotted;
            textBox42.Style.Font.Size = Unit.Point(9D);
            textBox42.Style.TextAlign = HorizontalAlign.Center;
            textBox42.StyleName = "Normal.TableHeader";
            textBox42.Value = "Side";

            textBox45.Name = "textBox45";
            textBox45.Size = new SizeU(Unit.Cm(1.915D), Unit.Cm(0.606D));
            textBox45.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox45.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox45.Style.BorderStyle.Left = BorderType.Dotted;
            textBox45.Style.BorderStyle.Top = BorderType.Dotted;
            textBox45.Style.Font.Size = Unit.Point(9D);
            textBox45.Style.TextAlign = HorizontalAlign.Center;
            textBox45.StyleName = "Normal.TableHeader";
            textBox45.Value = "Max Force[N]";

            textBox46.Name = "textBox46";
            textBox46.Size = new SizeU(Unit.Cm(1.977D), Unit.Cm(0.606D));
            textBox46.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox46.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox46.Style.BorderStyle.Left = BorderType.Dotted;
            textBox46.Style.BorderStyle.Top = BorderType.Dotted;
            textBox46.Style.Font.Size = Unit.Point(9D);
            textBox46.Style.TextAlign = HorizontalAlign.Center;
            textBox46.StyleName = "Normal.TableHeader";
            textBox46.Value = "Time to Max[s]";

            textBox10.Name = "textBox10";
            textBox10.Size = new SizeU(Unit.Inch(0.866D), Unit.Cm(0.606D));
            textBox10.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox10.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox10.Style.TextAlign = HorizontalAlign.Center;
            textBox10.StyleName = "Normal.TableHeader";
            textBox10.Value = "Total Time[s]";

            textBox47.Name = "textBox47";
            textBox47.Size = new SizeU(Unit.Cm(1.359D), Unit.Cm(0.606D));
            textBox47.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox47.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox47.Style.BorderStyle.Left = BorderType.Dotted;
            textBox47.Style.BorderStyle.Top = BorderType.Dotted;
            textBox47.Style.Font.Size = Unit.Point(9D);
            textBox47.Style.TextAlign = HorizontalAlign.Center;
            textBox47.StyleName = "Normal.TableHeader";
            textBox47.Value = "RFD";

            textBox48.Name = "textBox48";
            textBox48.Size = new SizeU(Unit.Cm(1.608D), Unit.Cm(0.606D));
            textBox48.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox48.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox48.Style.BorderStyle.Left = BorderType.Dotted;
            textBox48.Style.BorderStyle.Top = BorderType.Dotted;
            textBox48.Style.Font.Size = Unit.Point(9D);
            textBox48.Style.TextAlign = HorizontalAlign.Center;
            textBox48.StyleName = "Normal.TableHeader";
            textBox48.Value = "Rfd Type";

            textBox49.Name = "textBox49";
            textBox49.Size = new SizeU(Unit.Cm(1.885D), Unit.Cm(0.606D));
            textBox49.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox49.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox49.Style.BorderStyle.Left = BorderType.Dotted;
            textBox49.Style.BorderStyle.Top = BorderType.Dotted;
            textBox49.Style.Font.Size = Unit.Point(9D);
            textBox49.Style.TextAlign = HorizontalAlign.Center;
            textBox49.StyleName = "Normal.TableHeader";
            textBox49.Value = "Window[ms]";

            textBox50.Name = "textBox50";
            textBox50.Size = new SizeU(Unit.Cm(1.816D), Unit.Cm(0.606D));
            textBox50.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox50.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox50.Style.BorderStyle.Left = BorderType.Dotted;
            textBox50.Style.BorderStyle.Top = BorderType.Dotted;
            textBox50.Style.Font.Size = Unit.Point(9D);
            textBox50.Style.TextAlign = HorizontalAlign.Center;
            textBox50.StyleName = "Normal.TableHeader";
            textBox50.Value = "Percent";

            textBox9.Name = "textBox9";
            textBox9.Size = new SizeU(Unit.Cm(1.547D), Unit.Cm(0.606D));
            textBox9.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox9.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox9.Style.TextAlign = HorizontalAlign.Center;
            textBox9.StyleName = "Normal.TableHeader";
            textBox9.Value = "Time";

            textBox19.Name = "textBox19";
            textBox19.Size = new SizeU(Unit.Cm(1.724D), Unit.Cm(0.606D));
            textBox19.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox19.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox19.Style.BorderStyle.Left = BorderType.Dotted;
            textBox19.Style.BorderStyle.Top = BorderType.Dotted;
            textBox19.Style.Font.Size = Unit.Point(9D);
            textBox19.Style.TextAlign = HorizontalAlign.Center;
            textBox19.StyleName = "Normal.TableHeader";
            textBox19.Value = "Side";

            textBox20.Name = "textBox20";
            textBox20.Size = new SizeU(Unit.Cm(1.88D), Unit.Cm(0.606D));
            textBox20.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox20.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox20.Style.BorderStyle.Left = BorderType.Dotted;
            textBox20.Style.BorderStyle.Top = BorderType.Dotted;
            textBox20.Style.Font.Size = Unit.Point(9D);
            textBox20.Style.TextAlign = HorizontalAlign.Center;
            textBox20.StyleName = "Normal.TableHeader";
            textBox20.Value = "Max Force[N]";

            textBox22.Name = "textBox22";
            textBox22.Size = new SizeU(Unit.Cm(1.964D), Unit.Cm(0.606D));
            textBox22.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox22.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox22.Style.BorderStyle.Left = BorderType.Dotted;
            textBox22.Style.BorderStyle.Top = BorderType.Dotted;
            textBox22.Style.Font.Size = Unit.Point(9D);
            textBox22.Style.TextAlign = HorizontalAlign.Center;
            textBox22.StyleName = "Normal.TableHeader";
            textBox22.Value = "Time to Max[s]";

            textBox36.Name = "textBox36";
            textBox36.Size = new SizeU(Unit.Inch(0.867D), Unit.Cm(0.606D));
            textBox36.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox36.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox36.Style.TextAlign = HorizontalAlign.Center;
            textBox36.StyleName = "Normal.TableHeader";
            textBox36.Value = "Total Time[s]";

            textBox23.Name = "textBox23";
            textBox23.Size = new SizeU(Unit.Cm(1.486D), Unit.Cm(0.606D));
            textBox23.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox23.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox23.Style.BorderStyle.Left = BorderType.Dotted;
            textBox23.Style.BorderStyle.Top = BorderType.Dotted;
            textBox23.Style.Font.Size = Unit.Point(9D);
            textBox23.Style.TextAlign = HorizontalAlign.Center;
            textBox23.StyleName = "Normal.TableHeader";
            textBox23.Value = "RFD";

            textBox24.Name = "textBox24";
            textBox24.Size = new SizeU(Unit.Cm(1.964D), Unit.Cm(0.606D));
            textBox24.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox24.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox24.Style.BorderStyle.Left = BorderType.Dotted;
            textBox24.Style.BorderStyle.Top = BorderType.Dotted;
            textBox24.Style.Font.Size = Unit.Point(9D);
            textBox24.Style.TextAlign = HorizontalAlign.Center;
            textBox24.StyleName = "Normal.TableHeader";
            textBox24.Value = "Rfd Type";

            textBox27.Name = "textBox27";
            textBox27.Size = new SizeU(Unit.Cm(1.826D), Unit.Cm(0.606D));
            textBox27.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox27.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox27.Style.BorderStyle.Left = BorderType.Dotted;
            textBox27.Style.BorderStyle.Top = BorderType.Dotted;
            textBox27.Style.Font.Size = Unit.Point(9D);
            textBox27.Style.TextAlign = HorizontalAlign.Center;
            textBox27.StyleName = "Normal.TableHeader";
            textBox27.Value = "Window[ms]";

            textBox33.Name = "textBox33";
            textBox33.Size = new SizeU(Unit.Cm(1.964D), Unit.Cm(0.606D));
            textBox33.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox33.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox33.Style.BorderStyle.Left = BorderType.Dotted;
            textBox33.Style.BorderStyle.Top = BorderType.Dotted;
            textBox33.Style.Font.Size = Unit.Point(9D);
            textBox33.Style.TextAlign = HorizontalAlign.Center;
            textBox33.StyleName = "Normal.TableHeader";
            textBox33.Value = "Percent";

            textBox1.CanShrink = true;
            formattingRule1.Filters.Add(new Filter("=Fields.Comment", FilterOperator.Equal, "thereisnocomment"));
            formattingRule1.Style.Visible = false;
            textBox1.ConditionalFormatting.AddRange(new FormattingRule[] { formattingRule1 });
            textBox1.Location = new PointU(Unit.Cm(0.106D), Unit.Cm(0.794D));
            textBox1.Name = "textBox1";
            textBox1.Size = new SizeU(Unit.Cm(1.906D), Unit.Cm(0.441D));
            textBox1.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox1.Style.Font.Italic = true;
            textBox1.Style.Font.Size = Unit.Point(9D);
            textBox1.Style.VerticalAlign = VerticalAlign.Middle;
            textBox1.Value = "Comment:";

            textBox2.CanShrink = true;
            formattingRule2.Filters.Add(new Filter("=Fields.Comment", FilterOperator.Equal, "thereisnocomment"));
            formattingRule2.Style.Visible = false;
            textBox2.ConditionalFormatting.AddRange(new FormattingRule[] { formattingRule2 });
            textBox2.Location = new PointU(Unit.Cm(0.106D), Unit.Cm(1.244D));
            textBox2.Name = "textBox2";
            textBox2.Size = new SizeU(Unit.Cm(16.742D), Unit.Cm(0.441D));
            textBox2.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox2.Style.Font.Bold = true;
            textBox2.TextWrap = false;
            textBox2.Value = "= Fields.Comment";

            textBox3.CanShrink = true;
            textBox3.Location = new PointU(Unit.Cm(7D), Unit.Cm(0.42D));
            textBox3.Name = "textBox3";
            textBox3.Size = new SizeU(Unit.Cm(1.906D), Unit.Cm(0.441D));
            textBox3.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox3.Style.Font.Italic = true;
            textBox3.Style.Font.Size = Unit.Point(9D);
            textBox3.Style.VerticalAlign = VerticalAlign.Middle;
            textBox3.Value = "Comment:";

            detail.Height = Unit.Cm(15.345D);
            detail.Items.AddRange(new ReportItemBase[] { BothTable, BothGraph, LeftParameterPanel, RightParameterPanel, list4, BothHeaderTextBox, LeftRightHeaderTextBox, LeftRightGraph, LeftRightTable });
            detail.Name = "detail";

            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.557D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(2.219D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.915D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.977D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Inch(0.866D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.359D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.608D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.885D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.816D)));
            BothTable.Body.Rows.Add(new TableBodyRow(Unit.Cm(0.5D)));
            BothTable.Body.SetCellContent(0, 2, textBox25);
            BothTable.Body.SetCellContent(0, 3, textBox26);
            BothTable.Body.SetCellContent(0, 6, textBox28);
            BothTable.Body.SetCellContent(0, 7, textBox30);
            BothTable.Body.SetCellContent(0, 8, textBox31);
            BothTable.Body.SetCellContent(0, 1, textBox39);
            BothTable.Body.SetCellContent(0, 5, textBox6);
            BothTable.Body.SetCellContent(0, 0, textBox8);
            BothTable.Body.SetCellContent(0, 4, textBox35);
            tableGroup1.Name = "group1";
            tableGroup1.ReportItem = textBox7;
            tableGroup2.Name = "group16";
            tableGroup2.ReportItem = textBox42;
            tableGroup3.Name = "group4";
            tableGroup3.ReportItem = textBox45;
            tableGroup4.Name = "group5";
            tableGroup4.ReportItem = textBox46;
            tableGroup5.Name = "group2";
            tableGroup5.ReportItem = textBox10;
            tableGroup6.Name = "group6";
            tableGroup6.ReportItem = textBox47;
            tableGroup7.Name = "group7";
            tableGroup7.ReportItem = textBox48;
            tableGroup8.Name = "group8";
            tableGroup8.ReportItem = textBox49;
            tableGroup9.Name = "group9";
            tableGroup9.ReportItem = textBox50;
            BothTable.ColumnGroups.Add(tableGroup1);
            BothTable.ColumnGroups.Add(tableGroup2);
            BothTable.ColumnGroups.Add(tableGroup3);
            BothTable.ColumnGroups.Add(tableGroup4);
            BothTable.ColumnGroups.Add(tableGroup5);
            BothTable.ColumnGroups.Add(tableGroup6);
            BothTable.ColumnGroups.Add(tableGroup7);
            BothTable.ColumnGroups.Add(tableGroup8);
            BothTable.ColumnGroups.Add(tableGroup9);
            BothTable.DataSource = BothTableDataSource;
            BothTable.Items.AddRange(new ReportItemBase[] { textBox8, textBox39, textBox25, textBox26, textBox35, textBox6, textBox28, textBox30, textBox31, textBox7, textBox42, textBox45, textBox46, textBox10, textBox47, textBox48, textBox49, textBox50 });
            BothTable.Location = new PointU(Unit.Cm(0.2D), Unit.Cm(7.298D));
            BothTable.Name = "BothTable";
            tableGroup10.Groupings.Add(new Grouping(null));
            tableGroup10.Name = "Detail";
            BothTable.RowGroups.Add(tableGroup10);
            BothTable.Size = new SizeU(Unit.Cm(16.535D), Unit.Cm(1.106D));
            BothTable.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            BothTable.StyleName = "Normal.TableNormal";

            textBox25.Name = "textBox25";
            textBox25.Size = new SizeU(Unit.Cm(1.915D), Unit.Cm(0.5D));
            textBox25.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox25.Style.BorderStyle.Left = BorderType.Dotted;
            textBox25.Style.BorderStyle.Top = BorderType.Dotted;
            textBox25.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox25.Style.Font.Size = Unit.Point(8D);
            textBox25.Style.TextAlign = HorizontalAlign.Center;
            textBox25.Style.VerticalAlign = VerticalAlign.Middle;
            textBox25.StyleName = "Normal.TableBody";
            textBox25.Value = "= Fields.MaxForce";

            textBox26.Name = "textBox26";
            textBox26.Size = new SizeU(Unit.Cm(1.977D), Unit.Cm(0.5D));
            textBox26.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox26.Style.BorderStyle.Left = BorderType.Dotted;
            textBox26.Style.BorderStyle.Top = BorderType.Dotted;
            textBox26.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox26.Style.Font.Size = Unit.Point(8D);
            textBox26.Style.TextAlign = HorizontalAlign.Center;
            textBox26.Style.VerticalAlign = VerticalAlign.Middle;
            textBox26.StyleName = "Normal.TableBody";
            textBox26.Value = "= Fields.TimeToMax";

            textBox28.Name = "textBox28";
            textBox28.Size = new SizeU(Unit.Cm(1.608D), Unit.Cm(0.5D));
            textBox28.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox28.Style.BorderStyle.Left = BorderType.Dotted;
            textBox28.Style.BorderStyle.Top = BorderType.Dotted;
            textBox28.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox28.Style.Font.Size = Unit.Point(8D);
            textBox28.Style.TextAlign = HorizontalAlign.Center;
            textBox28.Style.VerticalAlign = VerticalAlign.Middle;
            textBox28.StyleName = "Normal.TableBody";
            textBox28.Value = "= Fields.RfdType";

            textBox30.Name = "textBox30";
            textBox30.Size = new SizeU(Unit.Cm(1.885D), Unit.Cm(0.5D));
            textBox30.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox30.Style.BorderStyle.Left = BorderType.Dotted;
            textBox30.Style.BorderStyle.Top = BorderType.Dotted;
            textBox30.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox30.Style.Font.Size = Unit.Point(8D);
            textBox30.Style.TextAlign = HorizontalAlign.Center;
            textBox30.Style.VerticalAlign = VerticalAlign.Middle;
            textBox30.StyleName = "Normal.TableBody";
            textBox30.Value = "= Fields.RfdWindow";

            textBox31.Name = "textBox31";
            textBox31.Size = new SizeU(Unit.Cm(1.816D), Unit.Cm(0.5D));
            textBox31.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox31.Style.BorderStyle.Left = BorderType.Dotted;
            textBox31.Style.BorderStyle.Top = BorderType.Dotted;
            textBox31.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox31.Style.Font.Size = Unit.Point(8D);
            textBox31.Style.TextAlign = HorizontalAlign.Center;
            textBox31.Style.VerticalAlign = VerticalAlign.Middle;
            textBox31.StyleName = "Normal.TableBody";
            textBox31.Value = "= Fields.RfdPercent";

            textBox39.Name = "textBox39";
            textBox39.Size = new SizeU(Unit.Cm(2.219D), Unit.Cm(0.5D));
            textBox39.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox39.Style.BorderStyle.Left = BorderType.Dotted;
            textBox39.Style.BorderStyle.Top = BorderType.Dotted;
            textBox39.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox39.Style.Font.Size = Unit.Point(8D);
            textBox39.Style.TextAlign = HorizontalAlign.Center;
            textBox39.Style.VerticalAlign = VerticalAlign.Middle;
            textBox39.StyleName = "Normal.TableBody";
            textBox39.Value = "= Fields.Side";

            textBox6.Name = "textBox6";
            textBox6.Size = new SizeU(Unit.Cm(1.359D), Unit.Cm(0.5D));
            textBox6.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox6.Style.BorderStyle.Left = BorderType.Dotted;
            textBox6.Style.BorderStyle.Top = BorderType.Dotted;
            textBox6.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox6.Style.Font.Size = Unit.Point(8D);
            textBox6.Style.TextAlign = HorizontalAlign.Center;
            textBox6.Style.VerticalAlign = VerticalAlign.Middle;
            textBox6.StyleName = "Normal.TableBody";
            textBox6.Value = "= Fields.Rfd";

            textBox8.Name = "textBox8";
            textBox8.Size = new SizeU(Unit.Cm(1.557D), Unit.Cm(0.5D));
            textBox8.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox8.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox8.Style.Font.Size = Unit.Point(8D);
            textBox8.Style.TextAlign = HorizontalAlign.Center;
            textBox8.Style.VerticalAlign = VerticalAlign.Middle;
            textBox8.StyleName = "Normal.TableBody";
            textBox8.Value = "=Fields.TimeReport";

            textBox35.Name = "textBox35";
            textBox35.Size = new SizeU(Unit.Inch(0.866D), Unit.Cm(0.5D));
            textBox35.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox35.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox35.Style.Font.Size = Unit.Point(8D);
            textBox35.Style.TextAlign = HorizontalAlign.Center;
            textBox35.Style.VerticalAlign = VerticalAlign.Middle;
            textBox35.StyleName = "Normal.TableBody";
            textBox35.Value = "= Fields.TotalTime";

            BothTableDataSource.DataMember = "GetIsoTestTableData";
            BothTableDataSource.DataSource = typeof(ReportsData);
            BothTableDataSource.Name = "BothTableDataSource";

            graphGroup1.Groupings.Add(new Grouping("=Fields.Time"));
            graphGroup1.Name = "graphGroup";
            graphGroup1.Sortings.Add(new Sorting("=Fields.Time", SortDirection.Asc));
            BothGraph.CategoryGroups.Add(graphGroup1);
            BothGraph.CoordinateSystems.Add(cartesianCoordinateSystem2);
            BothGraph.DataSource = BothGraphDataSource;
            BothGraph.Legend.Position = GraphItemPosition.BottomRight;
            BothGraph.Legend.Style.Font.Size = Unit.Point(8D);
            BothGraph.Legend.Style.LineColor = System.Drawing.Color.LightGray;
            BothGraph.Legend.Style.LineWidth = Unit.Cm(0D);
            BothGraph.Location = new PointU(Unit.Cm(0.2D), Unit.Cm(2.681D));
            BothGraph.Name = "BothGraph";
            BothGraph.PlotAreaStyle.LineColor = System.Drawing.Color.LightGray;
            BothGraph.PlotAreaStyle.LineWidth = Unit.Cm(0D);
            BothGraph.Series.Add(bothLineSeries);
            BothGraph.Series.Add(leftLineSeries);
            BothGraph.Series.Add(rightLineSeries);
            BothGraph.SeriesGroups.Add(graphGroup2);
            BothGraph.Size = new SizeU(Unit.Cm(16.556D), Unit.Cm(4.5D));
            BothGraph.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            BothGraph.Style.BorderStyle.Default = BorderType.Solid;
            BothGraph.Style.Padding.Bottom = Unit.Pixel(3D);
            BothGraph.Style.Padding.Left = Unit.Pixel(3D);
            BothGraph.Style.Padding.Right = Unit.Pixel(3D);
            BothGraph.Style.Padding.Top = Unit.Pixel(3D);

            cartesianCoordinateSystem2.Name = "cartesianCoordinateSystem2";
            cartesianCoordinateSystem2.Style.Padding.Bottom = Unit.Cm(0D);
            cartesianCoordinateSystem2.Style.Padding.Left = Unit.Cm(0D);
            cartesianCoordinateSystem2.Style.Padding.Right = Unit.Cm(0D);
            cartesianCoordinateSystem2.Style.Padding.Top = Unit.Cm(0D);
            cartesianCoordinateSystem2.XAxis = graphAxis3;
            cartesianCoordinateSystem2.YAxis = graphAxis4;

            graphAxis3.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis3.MajorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis3.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis3.MinorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis3.MinorGridLineStyle.Visible = false;
            graphAxis3.Name = "GraphAxis1";
            graphAxis3.Scale = numericalScale1;
            graphAxis3.Style.Font.Size = Unit.Point(8D);
            graphAxis3.Style.Padding.Left = Unit.Cm(0D);
            graphAxis3.Style.Padding.Right = Unit.Cm(0D);
            graphAxis3.Title = "Time[sec]";
            graphAxis3.TitlePlacement = GraphAxisTitlePlacement.Centered;
            graphAxis3.TitleStyle.Color = System.Drawing.Color.Black;
            graphAxis3.TitleStyle.Font.Size = Unit.Point(8D);

            graphAxis4.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis4.MajorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis4.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis4.MinorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis4.MinorGridLineStyle.Visible = false;
            graphAxis4.Name = "GraphAxis2";
            graphAxis4.Scale = numericalScale2;
            graphAxis4.Style.Font.Size = Unit.Point(8D);
            graphAxis4.Title = "Force [N]";
            graphAxis4.TitlePlacement = GraphAxisTitlePlacement.Centered;

            BothGraphDataSource.DataMember = "GetIsoTestGraphData";
            BothGraphDataSource.DataSource = typeof(ReportsData);
            BothGraphDataSource.Name = "BothGraphDataSource";

            bothLineSeries.CategoryGroup = graphGroup1;
            bothLineSeries.CoordinateSystem = cartesianCoordinateSystem2;
            bothLineSeries.DataPointStyle.Visible = false;
            bothLineSeries.LegendItem.Value = "Both";
            bothLineSeries.LineStyle.Color = System.Drawing.Color.Black;
            bothLineSeries.LineStyle.LineColor = System.Drawing.Color.LimeGreen;
            bothLineSeries.LineStyle.LineWidth = Unit.Pixel(1D);
            bothLineSeries.MarkerMaxSize = Unit.Pixel(50D);
            bothLineSeries.MarkerMinSize = Unit.Pixel(5D);
            bothLineSeries.MarkerSize = Unit.Pixel(5D);
            bothLineSeries.MissingValuesLineStyle.LineWidth = Unit.Pixel(1D);
            bothLineSeries.Name = "bothLineSeries";
            graphGroup2.Name = "graphGroup1";
            bothLineSeries.SeriesGroup = graphGroup2;
            bothLineSeries.Size = null;
            bothLineSeries.X = "= Fields.Time";
            bothLineSeries.Y = "= Fields.BothData";

            leftLineSeries.CategoryGroup = graphGroup1;
            leftLineSeries.CoordinateSystem = cartesianCoordinateSystem2;
            leftLineSeries.DataPointStyle.Visible = false;
            leftLineSeries.LegendItem.Value = "Left";
            leftLineSeries.LineStyle.LineColor = System.Drawing.Color.Red;
            leftLineSeries.LineStyle.LineWidth = Unit.Pixel(1D);
            leftLineSeries.MarkerMaxSize = Unit.Pixel(50D);
            leftLineSeries.MarkerMinSize = Unit.Pixel(5D);
            leftLineSeries.MarkerSize = Unit.Pixel(5D);
            leftLineSeries.MissingValuesLineStyle.LineWidth = Unit.Pixel(1D);
            leftLineSeries.Name = "leftLineSeries";
            leftLineSeries.SeriesGroup = graphGroup2;
            leftLineSeries.Size = null;
            leftLineSeries.X = "= Fields.Time";
            leftLineSeries.Y = "= Fields.LeftData";

            rightLineSeries.CategoryGroup = graphGroup1;
            rightLineSeries.CoordinateSystem = cartesianCoordinateSystem2;
            rightLineSeries.DataPointStyle.Visible = false;
            rightLineSeries.LegendItem.Value = "Right";
            rightLineSeries.LineStyle.LineColor = System.Drawing.Color.DeepSkyBlue;
            rightLineSeries.LineStyle.LineWidth = Unit.Pixel(1D);
            rightLineSeries.MarkerMaxSize = Unit.Pixel(50D);
            rightLineSeries.MarkerMinSize = Unit.Pixel(5D);
            rightLineSeries.MarkerSize = Unit.Pixel(5D);
            rightLineSeries.MissingValuesLineStyle.LineWidth = Unit.Pixel(1D);
            rightLineSeries.Name = "rightLineSeries";
            rightLineSeries.SeriesGroup = graphGroup2;
            rightLineSeries.Size = null;
            rightLineSeries.X = "= Fields.Time";
            rightLineSeries.Y = "= Fields.RightData";

            LeftParameterPanel.Items.AddRange(new ReportItemBase[] { list1 });
            LeftParameterPanel.Location = new PointU(Unit.Cm(0.2D), Unit.Cm(0.2D));
            LeftParameterPanel.Name = "LeftParameterPanel";
            LeftParameterPanel.Size = new SizeU(Unit.Cm(8.941D), Unit.Cm(0.741D));
            LeftParameterPanel.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            LeftParameterPanel.Style.BorderStyle.Default = BorderType.Solid;
            LeftParameterPanel.Style.BorderWidth.Right = Unit.Point(0D);

            list1.Body.Columns.Add(new TableBodyColumn(Unit.Cm(8.707D)));
            list1.Body.Rows.Add(new TableBodyRow(Unit.Cm(0.553D)));
            list1.Body.SetCellContent(0, 0, panel6);
            tableGroup11.Name = "ColumnGroup";
            list1.ColumnGroups.Add(tableGroup11);
            list1.DataSource = LeftParametersDataSource;
            list1.Items.AddRange(new ReportItemBase[] { panel6 });
            list1.Location = new PointU(Unit.Cm(0.1D), Unit.Cm(0.097D));
            list1.Name = "list1";
            tableGroup12.Groupings.Add(new Grouping(null));
            tableGroup12.Name = "DetailGroup";
            list1.RowGroups.Add(tableGroup12);
            list1.Size = new SizeU(Unit.Pixel(298.58D), Unit.Pixel(20.9D));

            panel6.Items.AddRange(new ReportItemBase[] { textBox130, textBox131 });
            panel6.Name = "panel6";
            panel6.Size = new SizeU(Unit.Cm(7.9D), Unit.Cm(0.553D));

            textBox130.Location = new PointU(Unit.Cm(0.047D), Unit.Cm(0.046D));
            textBox130.Name = "textBox130";
            textBox130.Size = new SizeU(Unit.Cm(3D), Unit.Cm(0.459D));
            textBox130.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox130.Style.Font.Italic = true;
            textBox130.Style.Font.Size = Unit.Point(9D);
            textBox130.Style.VerticalAlign = VerticalAlign.Middle;
            textBox130.Value = "= Format(\"{0:0}:\",Fields.Parameter)";

            textBox131.Location = new PointU(Unit.Cm(3.047D), Unit.Cm(0.046D));
            textBox131.Name = "textBox131";
            textBox131.Size = new SizeU(Unit.Cm(4.795D), Unit.Cm(0.459D));
            textBox131.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox131.Style.Font.Bold = true;
            textBox131.Style.VerticalAlign = VerticalAlign.Middle;
            textBox131.Style.Visible = true;
            textBox131.Value = "= Fields.ParameterValue";

            LeftParametersDataSource.DataMember = "GetTestParameters";
            LeftParametersDataSource.DataSource = typeof(ReportsData);
            LeftParametersDataSource.Name = "LeftParametersDataSource";

            RightParameterPanel.Items.AddRange(new ReportItemBase[] { list2 });
            RightParameterPanel.Location = new PointU(Unit.Cm(8.486D), Unit.Cm(0.2D));
            RightParameterPanel.Name = "RightParameterPanel";
            RightParameterPanel.Size = new SizeU(Unit.Cm(8.27D), Unit.Cm(0.741D));
            RightParameterPanel.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            RightParameterPanel.Style.BorderStyle.Default = BorderType.Solid;
            RightParameterPanel.Style.BorderWidth.Right = Unit.Point(1D);

            list2.Body.Columns.Add(new TableBodyColumn(Unit.Cm(7.9D)));
            list2.Body.Rows.Add(new TableBodyRow(Unit.Cm(0.553D)));
            list2.Body.SetCellContent(0, 0, panel4);
            tableGroup13.Name = "ColumnGroup";
            list2.ColumnGroups.Add(tableGroup13);
            list2.DataSource = RightParametersDataSource;
            list2.Items.AddRange(new ReportItemBase[] { panel4 });
            list2.Location = new PointU(Unit.Cm(0.269D), Unit.Cm(0.097D));
            list2.Name = "list2";
            tableGroup14.Groupings.Add(new Grouping(null));
            tableGroup14.Name = "DetailGroup";
            list2.RowGroups.Add(tableGroup14);
            list2.Size = new SizeU(Unit.Pixel(298.58D), Unit.Cm(0.553D));

            panel4.Items.AddRange(new ReportItemBase[] { textBox128, textBox129 });
            panel4.Name = "panel4";
            panel4.Size = new SizeU(Unit.Cm(7.9D), Unit.Cm(0.553D));

            textBox128.Location = new PointU(Unit.Cm(0.053D), Unit.Cm(0.048D));
            textBox128.Name = "textBox128";
            textBox128.Size = new SizeU(Unit.Cm(3D), Unit.Cm(0.459D));
            textBox128.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox128.Style.Font.Italic = true;
            textBox128.Style.Font.Size = Unit.Point(9D);
            textBox128.Style.VerticalAlign = VerticalAlign.Middle;
            textBox128.Value = "= IIf(StringCompare(Fields.Parameter,\"\") = 0, \"\", Format(\"{0:0}:\", Fields.Parameter))";

            textBox129.Location = new PointU(Unit.Cm(3.054D), Unit.Cm(0.048D));
            textBox129.Name = "textBox129";
            textBox129.Size = new SizeU(Unit.Cm(4.795D), Unit.Cm(0.459D));
            textBox129.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox129.Style.Font.Bold = true;
            textBox129.Style.VerticalAlign = VerticalAlign.Middle;
            textBox129.Style.Visible = true;
            textBox129.Value = "= Fields.ParameterValue";

            RightParametersDataSource.DataMember = "GetTestParameters";
            RightParametersDataSource.DataSource = typeof(ReportsData);
            RightParametersDataSource.Name = "RightParametersDataSource";

            list4.Bindings.Add(new Binding("Visible", "= IIf(Fields.NoComment = True, False, True)"));
            list4.Body.Columns.Add(new TableBodyColumn(Unit.Pixel(625.74D)));
            list4.Body.Rows.Add(new TableBodyRow(Unit.Cm(0.682D)));
            list4.Body.SetCellContent(0, 0, panel5);
            tableGroup15.Name = "ColumnGroup";
            list4.ColumnGroups.Add(tableGroup15);
            list4.DataSource = ParametersDataSource;
            list4.Items.AddRange(new ReportItemBase[] { panel5 });
            list4.Location = new PointU(Unit.Cm(0.2D), Unit.Cm(0.958D));
            list4.Name = "list4";
            tableGroup16.Groupings.Add(new Grouping(null));
            tableGroup16.Name = "DetailGroup";
            list4.RowGroups.Add(tableGroup16);
            list4.Size = new SizeU(Unit.Cm(16.556D), Unit.Cm(0.682D));

            panel5.Items.AddRange(new ReportItemBase[] { textBox132, textBox133 });
            panel5.Name = "panel5";
            panel5.Size = new SizeU(Unit.Pixel(625.75D), Unit.Cm(0.682D));
            panel5.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            panel5.Style.BorderStyle.Default = BorderType.Solid;

            textBox132.Bindings.Add(new Binding("Visible", "= IIf(StringCompare(Fields.Parameter, \"NoComment\") = 0, false, true)"));
            textBox132.Location = new PointU(Unit.Cm(2.144D), Unit.Cm(0.115D));
            textBox132.Name = "textBox132";
            textBox132.Size = new SizeU(Unit.Cm(14.261D), Unit.Cm(0.459D));
            textBox132.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox132.Style.Font.Bold = true;
            textBox132.Style.VerticalAlign = VerticalAlign.Middle;
            textBox132.Style.Visible = true;
            textBox132.Value = "= Fields.ParameterValue";

            textBox133.Bindings.Add(new Binding("Visible", "= IIf(StringCompare(Fields.Parameter, \"NoComment\") = 0, false, true)"));
            textBox133.Location = new PointU(Unit.Cm(0.147D), Unit.Cm(0.115D));
            textBox133.Name = "textBox133";
            textBox133.Size = new SizeU(Unit.Cm(1.996D), Unit.Cm(0.459D));
            textBox133.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox133.Style.Font.Italic = true;
            textBox133.Style.Font.Size = Unit.Point(9D);
            textBox133.Style.VerticalAlign = VerticalAlign.Middle;
            textBox133.Value = "= Format(\"{0:0}:\",Fields.Parameter)";

            ParametersDataSource.DataMember = "GetTestParameters";
            ParametersDataSource.DataSource = typeof(ReportsData);
            ParametersDataSource.Name = "ParametersDataSource";

            BothHeaderTextBox.Location = new PointU(Unit.Cm(6.981D), Unit.Cm(1.949D));
            BothHeaderTextBox.Name = "BothHeaderTextBox";
            BothHeaderTextBox.Size = new SizeU(Unit.Cm(3D), Unit.Cm(0.6D));
            BothHeaderTextBox.Style.Font.Bold = true;
            BothHeaderTextBox.Style.Font.Name = "Arial";
            BothHeaderTextBox.Style.Font.Size = Unit.Point(16D);
            BothHeaderTextBox.Style.TextAlign = HorizontalAlign.Center;
            BothHeaderTextBox.Style.VerticalAlign = VerticalAlign.Middle;
            BothHeaderTextBox.Value = "Bilateral";

            LeftRightHeaderTextBox.Location = new PointU(Unit.Cm(6.981D), Unit.Cm(8.837D));
            LeftRightHeaderTextBox.Name = "LeftRightHeaderTextBox";
            LeftRightHeaderTextBox.Size = new SizeU(Unit.Cm(3D), Unit.Cm(0.6D));
            LeftRightHeaderTextBox.Style.Font.Bold = true;
            LeftRightHeaderTextBox.Style.Font.Name = "Arial";
            LeftRightHeaderTextBox.Style.Font.Size = Unit.Point(16D);
            LeftRightHeaderTextBox.Style.TextAlign = HorizontalAlign.Center;
            LeftRightHeaderTextBox.Style.VerticalAlign = VerticalAlign.Middle;
            LeftRightHeaderTextBox.Value = "Unilateral";

            graphGroup3.Groupings.Add(new Grouping("=Fields.Time"));
            graphGroup3.Name = "graphGroup";
            graphGroup3.Sortings.Add(new Sorting("=Fields.Time", SortDirection.Asc));
            LeftRightGraph.CategoryGroups.Add(graphGroup3);
            LeftRightGraph.CoordinateSystems.Add(cartesianCoordinateSystem3);
            LeftRightGraph.DataSource = LeftRightGraphDataSource;
            LeftRightGraph.Legend.Position = GraphItemPosition.BottomRight;
            LeftRightGraph.Legend.Style.Font.Size = Unit.Point(8D);
            LeftRightGraph.Legend.Style.LineColor = System.Drawing.Color.LightGray;
            LeftRightGraph.Legend.Style.LineWidth = Unit.Cm(0D);
            LeftRightGraph.Location = new PointU(Unit.Cm(0.2D), Unit.Cm(9.569D));
            LeftRightGraph.Name = "LeftRightGraph";
            LeftRightGraph.PlotAreaStyle.LineColor = System.Drawing.Color.LightGray;
            LeftRightGraph.PlotAreaStyle.LineWidth = Unit.Cm(0D);
            LeftRightGraph.Series.Add(lineSeries2);
            LeftRightGraph.Series.Add(lineSeries3);
            LeftRightGraph.SeriesGroups.Add(graphGroup4);
            LeftRightGraph.Size = new SizeU(Unit.Cm(16.556D), Unit.Cm(4.5D));
            LeftRightGraph.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            LeftRightGraph.Style.BorderStyle.Default = BorderType.Solid;
            LeftRightGraph.Style.Padding.Bottom = Unit.Pixel(3D);
            LeftRightGraph.Style.Padding.Left = Unit.Pixel(3D);
            LeftRightGraph.Style.Padding.Right = Unit.Pixel(3D);
            LeftRightGraph.Style.Padding.Top = Unit.Pixel(3D);

            cartesianCoordinateSystem3.Name = "cartesianCoordinateSystem2";
            cartesianCoordinateSystem3.Style.Padding.Bottom = Unit.Cm(0D);
            cartesianCoordinateSystem3.Style.Padding.Left = Unit.Cm(0D);
            cartesianCoordinateSystem3.Style.Padding.Right = Unit.Cm(0D);
            cartesianCoordinateSystem3.Style.Padding.Top = Unit.Cm(0D);
            cartesianCoordinateSystem3.XAxis = graphAxis5;
            cartesianCoordinateSystem3.YAxis = graphAxis6;

            graphAxis5.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis5.MajorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis5.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis5.MinorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis5.MinorGridLineStyle.Visible = false;
            graphAxis5.Name = "GraphAxis1";
            graphAxis5.Scale = numericalScale3;
            graphAxis5.Style.Font.Size = Unit.Point(8D);
            graphAxis5.Style.Padding.Left = Unit.Cm(0D);
            graphAxis5.Style.Padding.Right = Unit.Cm(0D);
            graphAxis5.Title = "Time[sec]";
            graphAxis5.TitlePlacement = GraphAxisTitlePlacement.Centered;
            graphAxis5.TitleStyle.Color = System.Drawing.Color.Black;
            graphAxis5.TitleStyle.Font.Size = Unit.Point(8D);

            graphAxis6.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis6.MajorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis6.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis6.MinorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis6.MinorGridLineStyle.Visible = false;
            graphAxis6.Name = "GraphAxis2";
            graphAxis6.Scale = numericalScale4;
            graphAxis6.Style.Font.Size = Unit.Point(8D);
            graphAxis6.Title = "Force [N]";
            graphAxis6.TitlePlacement = GraphAxisTitlePlacement.Centered;

            LeftRightGraphDataSource.DataMember = "GetIsoTestGraphData";
            LeftRightGraphDataSource.DataSource = typeof(ReportsData);
            LeftRightGraphDataSource.Name = "LeftRightGraphDataSource";

            lineSeries2.CategoryGroup = graphGroup3;
            lineSeries2.CoordinateSystem = cartesianCoordinateSystem3;
            lineSeries2.DataPointStyle.Visible = false;
            lineSeries2.LegendItem.Value = "Left";
            lineSeries2.LineStyle.LineColor = System.Drawing.Color.Red;
            lineSeries2.LineStyle.LineWidth = Unit.Pixel(1D);
            lineSeries2.MarkerMaxSize = Unit.Pixel(50D);
            lineSeries2.MarkerMinSize = Unit.Pixel(5D);
            lineSeries2.MarkerSize = Unit.Pixel(5D);
            lineSeries2.MissingValuesLineStyle.LineWidth = Unit.Pixel(1D);
            lineSeries2.Name = "leftLineSeries";
            graphGroup4.Name = "graphGroup1";
            lineSeries2.SeriesGroup = graphGroup4;
            lineSeries2.Size = null;
            lineSeries2.X = "= Fields.Time";
            lineSeries2.Y = "= Fields.LeftData";

            lineSeries3.CategoryGroup = graphGroup3;
            lineSeries3.CoordinateSystem = cartesianCoordinateSystem3;
            lineSeries3.DataPointStyle.Visible = false;
            lineSeries3.LegendItem.Value = "Right";
            lineSeries3.LineStyle.LineColor = System.Drawing.Color.DeepSkyBlue;
            lineSeries3.LineStyle.LineWidth = Unit.Pixel(1D);
            lineSeries3.MarkerMaxSize = Unit.Pixel(50D);
            lineSeries3.MarkerMinSize = Unit.Pixel(5D);
            lineSeries3.MarkerSize = Unit.Pixel(5D);
            lineSeries3.MissingValuesLineStyle.LineWidth = Unit.Pixel(1D);
            lineSeries3.Name = "rightLineSeries";
            lineSeries3.SeriesGroup = graphGroup4;
            lineSeries3.Size = null;
            lineSeries3.X = "= Fields.Time";
            lineSeries3.Y = "= Fields.RightData";

            LeftRightTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.547D)));
            LeftRightTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.724D)));
            LeftRightTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.88D)));
            LeftRightTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.964D)));
            LeftRightTable.Body.Columns.Add(new TableBodyColumn(Unit.Inch(0.867D)));
            LeftRightTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.486D)));
            LeftRightTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.964D)));
            LeftRightTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.826D)));
            LeftRightTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.964D)));
            LeftRightTable.Body.Rows.Add(new TableBodyRow(Unit.Cm(0.5D)));
            LeftRightTable.Body.SetCellContent(0, 2, textBox11);
            LeftRightTable.Body.SetCellContent(0, 3, textBox12);
            LeftRightTable.Body.SetCellContent(0, 6, textBox13);
            LeftRightTable.Body.SetCellContent(0, 7, textBox14);
            LeftRightTable.Body.SetCellContent(0, 8, textBox15);
            LeftRightTable.Body.SetCellContent(0, 1, textBox16);
            LeftRightTable.Body.SetCellContent(0, 5, textBox17);
            LeftRightTable.Body.SetCellContent(0, 0, textBox18);
            LeftRightTable.Body.SetCellContent(0, 4, textBox43);
            tableGroup17.Name = "group1";
            tableGroup17.ReportItem = textBox9;
            tableGroup18.Name = "group16";
            tableGroup18.ReportItem = textBox19;
            tableGroup19.Name = "group4";
            tableGroup19.ReportItem = textBox20;
            tableGroup20.Name = "group5";
            tableGroup20.ReportItem = textBox22;
            tableGroup21.Name = "group3";
            tableGroup21.ReportItem = textBox36;
            tableGroup22.Name = "group6";
            tableGroup22.ReportItem = textBox23;
            tableGroup23.Name = "group7";
            tableGroup23.ReportItem = textBox24;
            tableGroup24.Name = "group8";
            tableGroup24.ReportItem = textBox27;
            tableGroup25.Name = "group9";
            tableGroup25.ReportItem = textBox33;
            LeftRightTable.ColumnGroups.Add(tableGroup17);
            LeftRightTable.ColumnGroups.Add(tableGroup18);
            LeftRightTable.ColumnGroups.Add(tableGroup19);
            LeftRightTable.ColumnGroups.Add(tableGroup20);
            LeftRightTable.ColumnGroups.Add(tableGroup21);
            LeftRightTable.ColumnGroups.Add(tableGroup22);
            LeftRightTable.ColumnGroups.Add(tableGroup23);
            LeftRightTable.ColumnGroups.Add(tableGroup24);
            LeftRightTable.ColumnGroups.Add(tableGroup25);
            LeftRightTable.DataSource = LeftRightTableDataSource;
            LeftRightTable.Items.AddRange(new ReportItemBase[] { textBox18, textBox16, textBox11, textBox12, textBox43, textBox17, textBox13, textBox14, textBox15, textBox9, textBox19, textBox20, textBox22, textBox36, textBox23, textBox24, textBox27, textBox33 });
            LeftRightTable.Location = new PointU(Unit.Cm(0.2D), Unit.Cm(14.16D));
            LeftRightTable.Name = "LeftRightTable";
            tableGroup26.Groupings.Add(new Grouping(null));
            tableGroup26.Name = "Detail";
            LeftRightTable.RowGroups.Add(tableGroup26);
            LeftRightTable.Size = new SizeU(Unit.Cm(16.557D), Unit.Cm(1.106D));
            LeftRightTable.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            LeftRightTable.StyleName = "Normal.TableNormal";

            textBox11.Name = "textBox11";
            textBox11.Size = new SizeU(Unit.Cm(1.88D), Unit.Cm(0.5D));
            textBox11.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox11.Style.BorderStyle.Left = BorderType.Dotted;
            textBox11.Style.BorderStyle.Top = BorderType.Dotted;
            textBox11.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox11.Style.Font.Size = Unit.Point(8D);
            textBox11.Style.TextAlign = HorizontalAlign.Center;
            textBox11.Style.VerticalAlign = VerticalAlign.Middle;
            textBox11.StyleName = "Normal.TableBody";
            textBox11.Value = "= Fields.MaxForce";

            textBox12.Name = "textBox12";
            textBox12.Size = new SizeU(Unit.Cm(1.964D), Unit.Cm(0.5D));
            textBox12.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox12.Style.BorderStyle.Left = BorderType.Dotted;
            textBox12.Style.BorderStyle.Top = BorderType.Dotted;
            textBox12.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox12.Style.Font.Size = Unit.Point(8D);
            textBox12.Style.TextAlign = HorizontalAlign.Center;
            textBox12.Style.VerticalAlign = VerticalAlign.Middle;
            textBox12.StyleName = "Normal.TableBody";
            textBox12.Value = "= Fields.TimeToMax";

            textBox13.Name = "textBox13";
            textBox13.Size = new SizeU(Unit.Cm(1.964D), Unit.Cm(0.5D));
            textBox13.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox13.Style.BorderStyle.Left = BorderType.Dotted;
            textBox13.Style.BorderStyle.Top = BorderType.Dotted;
            textBox13.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox13.Style.Font.Size = Unit.Point(8D);
            textBox13.Style.TextAlign = HorizontalAlign.Center;
            textBox13.Style.VerticalAlign = VerticalAlign.Middle;
            textBox13.StyleName = "Normal.TableBody";
            textBox13.Value = "= Fields.RfdType";

            textBox14.Name = "textBox14";
            textBox14.Size = new SizeU(Unit.Cm(1.826D), Unit.Cm(0.5D));
            textBox14.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox14.Style.BorderStyle.Left = BorderType.Dotted;
            textBox14.Style.BorderStyle.Top = BorderType.Dotted;
            textBox14.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox14.Style.Font.Size = Unit.Point(8D);
            textBox14.Style.TextAlign = HorizontalAlign.Center;
            textBox14.Style.VerticalAlign = VerticalAlign.Middle;
            textBox14.StyleName = "Normal.TableBody";
            textBox14.Value = "= Fields.RfdWindow";

            textBox15.Name = "textBox15";
            textBox15.Size = new SizeU(Unit.Cm(1.964D), Unit.Cm(0.5D));
            textBox15.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox15.Style.BorderStyle.Left = BorderType.Dotted;
            textBox15.Style.BorderStyle.Top = BorderType.Dotted;
            textBox15.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox15.Style.Font.Size = Unit.Point(8D);
            textBox15.Style.TextAlign = HorizontalAlign.Center;
            textBox15.Style.VerticalAlign = VerticalAlign.Middle;
            textBox15.StyleName = "Normal.TableBody";
            textBox15.Value = "= Fields.RfdPercent";

            textBox16.Name = "textBox16";
            textBox16.Size = new SizeU(Unit.Cm(1.724D), Unit.Cm(0.5D));
            textBox16.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox16.Style.BorderStyle.Left = BorderType.Dotted;
            textBox16.Style.BorderStyle.Top = BorderType.Dotted;
            textBox16.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox16.Style.Font.Size = Unit.Point(8D);
            textBox16.Style.TextAlign = HorizontalAlign.Center;
            textBox16.Style.VerticalAlign = VerticalAlign.Middle;
            textBox16.StyleName = "Normal.TableBody";
            textBox16.Value = "= Fields.Side";

            textBox17.Name = "textBox17";
            textBox17.Size = new SizeU(Unit.Cm(1.486D), Unit.Cm(0.5D));
            textBox17.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox17.Style.BorderStyle.Left = BorderType.Dotted;
            textBox17.Style.BorderStyle.Top = BorderType.Dotted;
            textBox17.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox17.Style.Font.Size = Unit.Point(8D);
            textBox17.Style.TextAlign = HorizontalAlign.Center;
            textBox17.Style.VerticalAlign = VerticalAlign.Middle;
            textBox17.StyleName = "Normal.TableBody";
            textBox17.Value = "= Fields.Rfd";

            textBox18.Name = "textBox18";
            textBox18.Size = new SizeU(Unit.Cm(1.547D), Unit.Cm(0.5D));
            textBox18.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox18.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox18.Style.Font.Size = Unit.Point(8D);
            textBox18.Style.TextAlign = HorizontalAlign.Center;
            textBox18.Style.VerticalAlign = VerticalAlign.Middle;
            textBox18.StyleName = "Normal.TableBody";
            textBox18.Value = "=Fields.TimeReport";

            textBox43.Name = "textBox43";
            textBox43.Size = new SizeU(Unit.Inch(0.867D), Unit.Cm(0.5D));
            textBox43.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox43.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox43.Style.Font.Size = Unit.Point(8D);
            textBox43.Style.TextAlign = HorizontalAlign.Center;
            textBox43.Style.VerticalAlign = VerticalAlign.Middle;
            textBox43.StyleName = "Normal.TableBody";
            textBox43.Value = "= Fields.TotalTime";

            LeftRightTableDataSource.DataMember = "GetIsoTestTableData";
            LeftRightTableDataSource.DataSource = typeof(ReportsData);
            LeftRightTableDataSource.Name = "LeftRightTableDataSource";

            pageFooterSection1.Height = Unit.Cm(0.701D);
            pageFooterSection1.Items.AddRange(new ReportItemBase[] { panel2 });
            pageFooterSection1.Name = "pageFooterSection1";

            panel2.Items.AddRange(new ReportItemBase[] { PoweredByPictureBox, PoweredBytextBox, textBox37 });
            panel2.Location = new PointU(Unit.Cm(6.849D), Unit.Cm(0D));
            panel2.Name = "panel2";
            panel2.Size = new SizeU(Unit.Cm(10.107D), Unit.Cm(0.701D));

            PoweredByPictureBox.Docking = DockingStyle.Right;
            PoweredByPictureBox.Location = new PointU(Unit.Cm(6.607D), Unit.Cm(0D));
            PoweredByPictureBox.Name = "PoweredByPictureBox";
            PoweredByPictureBox.Size = new SizeU(Unit.Cm(3.5D), Unit.Cm(0.701D));
            PoweredByPictureBox.Sizing = ImageSizeMode.Stretch;

            PoweredBytextBox.Docking = DockingStyle.Right;
            PoweredBytextBox.Location = new PointU(Unit.Cm(4.967D), Unit.Cm(0D));
            PoweredBytextBox.Name = "PoweredBytextBox";
            PoweredBytextBox.Size = new SizeU(Unit.Cm(1.64D), Unit.Cm(0.701D));
            PoweredBytextBox.Style.Color = System.Drawing.Color.LightGray;
            PoweredBytextBox.Style.Font.Size = Unit.Point(8D);
            PoweredBytextBox.Style.Padding.Bottom = Unit.Point(2D);
            PoweredBytextBox.Style.TextAlign = HorizontalAlign.Right;
            PoweredBytextBox.Style.VerticalAlign = VerticalAlign.Bottom;
            PoweredBytextBox.Value = "Powered by";

            textBox37.Docking = DockingStyle.Left;
            textBox37.Location = new PointU(Unit.Cm(0D), Unit.Cm(0D));
            textBox37.Name = "textBox37";
            textBox37.Size = new SizeU(Unit.Cm(1.64D), Unit.Cm(0.701D));
            textBox37.Style.Color = System.Drawing.Color.LightGray;
            textBox37.Style.Font.Bold = true;
            textBox37.Style.Font.Size = Unit.Point(10D);
            textBox37.Style.Padding.Bottom = Unit.Point(2D);
            textBox37.Style.TextAlign = HorizontalAlign.Right;
            textBox37.Style.VerticalAlign = VerticalAlign.Bottom;
            textBox37.Value = "= Format(\"{0} / {1}\", PageNumber, PageCount)";

            graphAxis2.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis2.MajorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis2.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis2.MinorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis2.MinorGridLineStyle.Visible = false;
            graphAxis2.Name = "graphAxis2";
            graphAxis2.Scale = categoryScale1;
            graphAxis2.Style.Font.Size = Unit.Point(7D);

            graphAxis1.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis1.MajorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis1.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis1.MinorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis1.MinorGridLineStyle.Visible = false;
            graphAxis1.Name = "graphAxis1";
            graphAxis1.Scale = numericalScale5;
            graphAxis1.Style.Font.Size = Unit.Point(7D);

            cartesianCoordinateSystem1.Name = "cartesianCoordinateSystem1";
            cartesianCoordinateSystem1.XAxis = graphAxis2;
            cartesianCoordinateSystem1.YAxis = graphAxis1;

            graphGroup5.Groupings.Add(new Grouping("= Fields.Repetition"));
            graphGroup5.Name = "repetitionGroup";
            graphGroup5.Sortings.Add(new Sorting("= Fields.Repetition", SortDirection.Asc));
            barSeries1.CategoryGroup = graphGroup5;
            barSeries1.CoordinateSystem = cartesianCoordinateSystem1;
            barSeries1.DataPointLabel = "= Sum(Fields.Displacement)";
            barSeries1.DataPointLabelStyle.Visible = false;
            barSeries1.DataPointStyle.BackgroundColor = System.Drawing.Color.FromArgb(0, 192, 0);
            barSeries1.DataPointStyle.LineColor = System.Drawing.Color.DarkGreen;
            barSeries1.DataPointStyle.LineWidth = Unit.Cm(0.01D);
            barSeries1.DataPointStyle.Visible = true;
            barSeries1.LegendItem.Value = "Displacement";
            barSeries1.Name = "barSeries1";
            graphGroup6.Name = "seriesGroup";
            barSeries1.SeriesGroup = graphGroup6;
            barSeries1.Y = "= Sum(Fields.Displacement)";

            cartesianCoordinateSystem4.Name = "cartesianCoordinateSystem4";
            cartesianCoordinateSystem4.XAxis = graphAxis8;
            cartesianCoordinateSystem4.YAxis = graphAxis7;

            graphAxis8.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis8.MajorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis8.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis8.MinorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis8.MinorGridLineStyle.Visible = false;
            graphAxis8.Name = "graphAxis8";
            graphAxis8.Scale = categoryScale2;

            graphAxis7.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis7.MajorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis7.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis7.MinorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis7.MinorGridLineStyle.Visible = false;
            graphAxis7.Name = "graphAxis7";
            graphAxis7.Scale = numericalScale6;

            pageHeaderSection1.Bindings.Add(new Binding("Style.Visible", "= IIf(PageNumber<2, True, False)"));
            pageHeaderSection1.Height = Unit.Cm(6.945D);
            pageHeaderSection1.Items.AddRange(new ReportItemBase[] { textBox41, textBox40, textBox32, textBox29, ConditionLable, NameLable, panel1, shape1, ExerciseTextBox, TestLogoPictureBox, textBox34, textBox80, textBox67, textBox5, textBox4 });
            pageHeaderSection1.Name = "pageHeaderSection1";
            pageHeaderSection1.PrintOnLastPage = true;
            pageHeaderSection1.Style.BorderColor.Default = System.Drawing.Color.DimGray;
            pageHeaderSection1.Style.BorderStyle.Bottom = BorderType.Solid;
            pageHeaderSection1.Style.BorderStyle.Top = BorderType.Solid;
            pageHeaderSection1.Style.Color = System.Drawing.Color.DimGray;
            pageHeaderSection1.Style.LineColor = System.Drawing.Color.DimGray;

            textBox41.Location = new PointU(Unit.Cm(0.11D), Unit.Cm(5.953D));
            textBox41.Name = "textBox41";
            textBox41.Size = new SizeU(Unit.Cm(1.906D), Unit.Cm(0.441D));
            textBox41.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox41.Style.Font.Italic = true;
            textBox41.Style.Font.Size = Unit.Point(9D);
            textBox41.Style.VerticalAlign = VerticalAlign.Middle;
            textBox41.Value = "Test Type:";

            textBox40.CanShrink = true;
            textBox40.Location = new PointU(Unit.Cm(0.11D), Unit.Cm(6.402D));
            textBox40.Name = "textBox40";
            textBox40.Size = new SizeU(Unit.Cm(4.423D), Unit.Cm(0.441D));
            textBox40.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox40.Style.Font.Bold = true;
            textBox40.Value = "= Fields.TestType";

            textBox32.Location = new PointU(Unit.Cm(4.8D), Unit.Cm(6.407D));
            textBox32.Name = "textBox32";
            textBox32.Size = new SizeU(Unit.Cm(5.885D), Unit.Cm(0.441D));
            textBox32.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox32.Style.Font.Bold = true;
            textBox32.Style.Visible = true;
            textBox32.Value = "= Fields.TestCondition";

            textBox29.Location = new PointU(Unit.Cm(0.11D), Unit.Cm(5.45D));
            textBox29.Name = "textBox29";
            textBox29.Size = new SizeU(Unit.Cm(4.5D), Unit.Cm(0.441D));
            textBox29.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox29.Style.Font.Bold = true;
            textBox29.Style.VerticalAlign = VerticalAlign.Top;
            textBox29.Value = "= Fields.PersonName";

            ConditionLable.Location = new PointU(Unit.Cm(4.8D), Unit.Cm(5.953D));
            ConditionLable.Name = "ConditionLable";
            ConditionLable.Size = new SizeU(Unit.Cm(1.668D), Unit.Cm(0.441D));
            ConditionLable.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            ConditionLable.Style.Font.Italic = true;
            ConditionLable.Style.Font.Size = Unit.Point(9D);
            ConditionLable.Style.VerticalAlign = VerticalAlign.Middle;
            ConditionLable.Value = "Condition:";

            NameLable.Location = new PointU(Unit.Cm(0.11D), Unit.Cm(5D));
            NameLable.Name = "NameLable";
            NameLable.Size = new SizeU(Unit.Cm(2.012D), Unit.Cm(0.441D));
            NameLable.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            NameLable.Style.Font.Italic = true;
            NameLable.Style.Font.Size = Unit.Point(9D);
            NameLable.Style.VerticalAlign = VerticalAlign.Middle;
            NameLable.Value = "Name:";

            panel1.Items.AddRange(new ReportItemBase[] { LogoPictureBox, textBox21 });
            panel1.Location = new PointU(Unit.Cm(0.109D), Unit.Cm(0.202D));
            panel1.Name = "panel1";
            panel1.Size = new SizeU(Unit.Cm(16.744D), Unit.Cm(2.3D));

            LogoPictureBox.Docking = DockingStyle.Left;
            LogoPictureBox.Location = new PointU(Unit.Cm(0D), Unit.Cm(0D));
            LogoPictureBox.Name = "LogoPictureBox";
            LogoPictureBox.Size = new SizeU(Unit.Cm(7D), Unit.Cm(2.3D));
            LogoPictureBox.Sizing = ImageSizeMode.Stretch;

            textBox21.Docking = DockingStyle.Left;
            textBox21.Location = new PointU(Unit.Cm(7D), Unit.Cm(0D));
            textBox21.Name = "textBox21";
            textBox21.Size = new SizeU(Unit.Cm(9.516D), Unit.Cm(2.3D));
            textBox21.Style.Color = System.Drawing.Color.Black;
            textBox21.Style.Font.Bold = true;
            textBox21.Style.Font.Size = Unit.Point(14D);
            textBox21.Style.Padding.Left = Unit.Point(6D);
            textBox21.Style.TextAlign = HorizontalAlign.Left;
            textBox21.Style.VerticalAlign = VerticalAlign.Middle;
            textBox21.Value = "=Fields.Organization";

            shape1.Location = new PointU(Unit.Cm(0.003D), Unit.Cm(2.742D));
            shape1.Name = "shape1";
            shape1.ShapeType = new Telerik.Reporting.Drawing.Shapes.LineShape(Telerik.Reporting.Drawing.Shapes.LineDirection.EW);
            shape1.Size = new SizeU(Unit.Cm(16.953D), Unit.Cm(0.132D));

            ExerciseTextBox.CanGrow = false;
            ExerciseTextBox.CanShrink = false;
            ExerciseTextBox.Location = new PointU(Unit.Cm(2.252D), Unit.Cm(2.875D));
            ExerciseTextBox.Name = "ExerciseTextBox";
            ExerciseTextBox.Size = new SizeU(Unit.Cm(14.483D), Unit.Cm(0.999D));
            ExerciseTextBox.Style.Color = System.Drawing.Color.FromArgb(64, 64, 64);
            ExerciseTextBox.Style.Font.Bold = true;
            ExerciseTextBox.Style.Font.Size = Unit.Point(22D);
            ExerciseTextBox.Style.TextAlign = HorizontalAlign.Center;
            ExerciseTextBox.Style.VerticalAlign = VerticalAlign.Middle;
            ExerciseTextBox.Value = "= Fields.Exercise";

            TestLogoPictureBox.Location = new PointU(Unit.Cm(0.347D), Unit.Cm(3.245D));
            TestLogoPictureBox.MimeType = "";
            TestLogoPictureBox.Name = "TestLogoPictureBox";
            TestLogoPictureBox.Size = new SizeU(Unit.Cm(1.5D), Unit.Cm(1.5D));
            TestLogoPictureBox.Sizing = ImageSizeMode.Stretch;
            TestLogoPictureBox.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            TestLogoPictureBox.Style.BorderStyle.Default = BorderType.Dotted;
            TestLogoPictureBox.Style.TextAlign = HorizontalAlign.Center;
            TestLogoPictureBox.Style.VerticalAlign = VerticalAlign.Middle;
            TestLogoPictureBox.Value = "";

            textBox34.CanGrow = false;
            textBox34.CanShrink = false;
            textBox34.Location = new PointU(Unit.Cm(2.252D), Unit.Cm(3.88D));
            textBox34.Name = "textBox34";
            textBox34.Size = new SizeU(Unit.Cm(14.483D), Unit.Cm(0.999D));
            textBox34.Style.Color = System.Drawing.Color.FromArgb(64, 64, 64);
            textBox34.Style.Font.Bold = true;
            textBox34.Style.Font.Size = Unit.Point(14D);
            textBox34.Style.TextAlign = HorizontalAlign.Center;
            textBox34.Style.VerticalAlign = VerticalAlign.Middle;
            textBox34.Value = "= IIf(Fields.TestDescription = \"Start a new test definition\", \"\",  Fields.TestDescription) ";

            textBox80.Location = new PointU(Unit.Cm(4.8D), Unit.Cm(5D));
            textBox80.Name = "textBox80";
            textBox80.Size = new SizeU(Unit.Cm(2.012D), Unit.Cm(0.441D));
            textBox80.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox80.Style.Font.Italic = true;
            textBox80.Style.Font.Size = Unit.Point(9D);
            textBox80.Style.VerticalAlign = VerticalAlign.Middle;
            textBox80.Value = "PID:";

            textBox67.Location = new PointU(Unit.Cm(7.476D), Unit.Cm(5D));
            textBox67.Name = "textBox67";
            textBox67.Size = new SizeU(Unit.Cm(2.012D), Unit.Cm(0.441D));
            textBox67.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox67.Style.Font.Italic = true;
            textBox67.Style.Font.Size = Unit.Point(9D);
            textBox67.Style.VerticalAlign = VerticalAlign.Middle;
            textBox67.Value = "FID:";

            textBox5.Location = new PointU(Unit.Cm(7.476D), Unit.Cm(5.441D));
            textBox5.Name = "textBox5";
            textBox5.Size = new SizeU(Unit.Cm(3.7D), Unit.Cm(0.441D));
            textBox5.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox5.Style.Font.Bold = true;
            textBox5.Value = "= Fields.PersonFid";

            textBox4.Location = new PointU(Unit.Cm(4.8D), Unit.Cm(5.441D));
            textBox4.Name = "textBox4";
            textBox4.Size = new SizeU(Unit.Cm(2D), Unit.Cm(0.441D));
            textBox4.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox4.Style.Font.Bold = true;
            textBox4.Value = "= Fields.PersonPid";

            CommonDataSource.DataMember = "GetCommonData";
            CommonDataSource.DataSource = typeof(ReportsData);
            CommonDataSource.Name = "CommonDataSource";

            DataSource = CommonDataSource;
            group2.Name = "group";
            Groups.AddRange(new Group[] { group1, group2 });
            Items.AddRange(new ReportItemBase[] { detail, pageFooterSection1, pageHeaderSection1 });
            Name = "DynamicStrengthReport";
            PageNumberingStyle = PageNumberingStyle.ResetNumberingAndCount;
            PageSettings.Landscape = false;
            PageSettings.Margins = new MarginsU(Unit.Mm(25.4D), Unit.Mm(15D), Unit.Mm(10D), Unit.Mm(21D));
            PageSettings.PaperKind = System.Drawing.Printing.PaperKind.A4;

            styleRule1.Selectors.AddRange(new ISelector[] { new TypeSelector(typeof(TextItemBase)), new TypeSelector(typeof(HtmlTextBox)) });
            styleRule1.Style.Padding.Left = Unit.Point(2D);
            styleRule1.Style.Padding.Right = Unit.Point(2D);

            styleRule2.Selectors.AddRange(new ISelector[] { new StyleSelector(typeof(Telerik.Reporting.Table), "Normal.TableNormal") });
            styleRule2.Style.BorderColor.Default = System.Drawing.Color.Black;
            styleRule2.Style.BorderStyle.Default = BorderType.Solid;
            styleRule2.Style.BorderWidth.Default = Unit.Pixel(1D);
            styleRule2.Style.Color = System.Drawing.Color.Black;
            styleRule2.Style.Font.Name = "Tahoma";
            styleRule2.Style.Font.Size = Unit.Point(9D);

            descendantSelector1.Selectors.AddRange(new ISelector[] { new TypeSelector(typeof(Telerik.Reporting.Table)), new StyleSelector(typeof(ReportItem), "Normal.TableBody") });
            styleRule3.Selectors.AddRange(new ISelector[] { descendantSelector1 });
            styleRule3.Style.BorderColor.Default = System.Drawing.Color.Black;
            styleRule3.Style.BorderStyle.Default = BorderType.Solid;
            styleRule3.Style.BorderWidth.Default = Unit.Pixel(1D);
            styleRule3.Style.Font.Name = "Tahoma";
            styleRule3.Style.Font.Size = Unit.Point(9D);

            descendantSelector2.Selectors.AddRange(new ISelector[] { new TypeSelector(typeof(Telerik.Reporting.Table)), new StyleSelector(typeof(ReportItem), "Normal.TableHeader") });
            styleRule4.Selectors.AddRange(new ISelector[] { descendantSelector2 });
            styleRule4.Style.BorderColor.Default = System.Drawing.Color.Black;
            styleRule4.Style.BorderStyle.Default = BorderType.Solid;
            styleRule4.Style.BorderWidth.Default = Unit.Pixel(1D);
            styleRule4.Style.Font.Name = "Tahoma";
            styleRule4.Style.Font.Size = Unit.Point(10D);
            styleRule4.Style.VerticalAlign = VerticalAlign.Middle;

            StyleSheet.AddRange(new StyleRule[] { styleRule1, styleRule2, styleRule3, styleRule4 });
            Width = Unit.Cm(16.96D);
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
        }
    }
}
