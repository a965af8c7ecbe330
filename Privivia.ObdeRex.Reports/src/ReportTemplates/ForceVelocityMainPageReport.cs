/*
 * Builds a one-page Telerik report of a force/velocity graph for a list of dynamic strength test
 * results. The constructor fills in tests that lack a protocol step, then takes the header data
 * from the first result's test. It binds both designer data sources to ReportsData methods through
 * named parameters and loads the logo and footer images. It then groups the results by person,
 * collection and side, and adds three line series to the graph for each group. The designer layout
 * from InitializeComponent must exist before any of this runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;
using Bitmap = System.Drawing.Bitmap;
using Button = System.Windows.Controls.Button;
using CartesianCoordinateSystem = Telerik.Reporting.CartesianCoordinateSystem;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;
using UriKind = System.UriKind;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    /// <summary>
    /// Every report item the constructor touches is a designer field, so the object is usable only
    /// after the constructor has run to its end.
    /// </summary>
    public class ForceVelocityMainPageReport : Telerik.Reporting.Report, IPriviviaReport
    {
        public ITestBase Data { get; private set; }
        public IProtocol Protocol { get; private set; }
        public IPerson Person { get; private set; }
        /// <summary>
        /// This is a field initialiser, so the container is asked for the licence checker before
        /// the constructor body, and InitializeComponent, run.
        /// </summary>
        private readonly ILicenseChecker _licenseChecker = IoC.Get<ILicenseChecker>();
        public bool IsMainPage { get; private set; }
        public System.Drawing.Bitmap Logo { get; private set; }

        /// <summary>
        /// Only the three reference properties are released; Logo, _allResults, the legend texts
        /// and the added graph series stay in place.
        /// </summary>
        public void ClearReport()
        {
            Person = null;
            Data = null;
            Protocol = null;
        }

        public ForceVelocityMainPageReport(IReadOnlyList<DynamicStrengthTestResult> allResults)
        {
            // The later steps write to LogoPictureBox, the two data sources and FvGraph, which are
            // null until this call creates them.
            InitializeComponent();
            // This must run before the legend is built, since the legend reads each test's
            // ProtocolStep. CorrectResults gets a new list, but the result objects are the same
            // ones as in allResults, so the updates are seen through allResults too.
            CorrectResults(allResults.ToList());
            // allResults must hold at least one result. An empty list fails here.
            Data = allResults[0].Test;
            IsMainPage = true;
            // Logo keeps the source bitmap; the picture box below gets a separate copy of it.
            Logo = ReportsData.GetLogo();
            // The picture box gets its own copy of the logo, and its size is then fitted to the
            // logo's proportions within the box size from the designer.
            LogoPictureBox.Value = new Bitmap(Logo);
            LogoPictureBox.Size = ReportsData.GetImageSize(Logo,
                                                           LogoPictureBox.Size);

            var combinedGifStream = System.Windows.Application.GetResourceStream(
                new Uri(@"pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Barbell.png"));
            // The resource is optional: if it is missing, the picture box keeps its empty value.
            if (combinedGifStream != null)
            {
                var combinedBitmap = new Bitmap(combinedGifStream.Stream);
                TestLogoPictureBox.Value = combinedBitmap;
            }


            var mlGifStream = System.Windows.Application.GetResourceStream(
                new Uri(@"pack://application:,,,/Privivia.ObdeRex;component/Images/Ml_Text.png"));
            if (mlGifStream != null)
            {
                var mlBitmap = new Bitmap(mlGifStream.Stream);
                // The "Powered by" image is drawn at half opacity.
                mlBitmap = ReportsData.SetImageOpacity(mlBitmap, 0.5f);
                PoweredByPictureBox.Value = mlBitmap;

            }


            // The organisation name is read from the licence info and passed as a parameter to the
            // common data source. It is shown by textBox8 through Fields.Organization.
            var organization = _licenseChecker.GetInfo(3);
            // ObjectDataSource parameters are matched by name to the parameters of the data
            // member, here ReportsData.GetCommonData, so "test" and "organization" must keep those
            // spellings.
            CommonDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(TestBase), Data));
            CommonDataSource.Parameters.Add(new ObjectDataSourceParameter("organization", typeof(string), organization));
            // Both the graph data source and the grouping use this copy, not the caller's list.
            _allResults = allResults.ToList();
            // The graph data source receives the same list that the grouping below works on, so
            // the column numbering matches the series.
            FvMultiGraphDataSource.Parameters.Add(new ObjectDataSourceParameter("allResults", typeof(List<DynamicStrengthTestResult>), _allResults));
            // A group is one person, one collection and one side. Its order here sets both the
            // legend text order and the column number N used in the series below, so the two must
            // stay in step with the data source's columns.
            var groupedResults = _allResults.GroupBy(r => new { r.Test.Person, r.Test.CollectionId, r.Side });

            // The legend text reads "Name, date, condition, side" from the group's first test.
            // Condition is taken through ProtocolStep.Template, which CorrectResults is meant to
            // supply for tests that lack it.
            _legendsList = groupedResults
                .Select(group => new { group, test = group.First().Test })
                .Select(c => new { c, date = c.test.Taken.ToShortDateString() })
                .Select(c => new { c, con = c.c.test.ProtocolStep.Template.Condition.Name })
                .Select(c => new { c, side = c.c.c.test.TestSide.ToString() })
                .Select(c => $"{c.c.c.c.group.Key.Person.Name}, {c.c.c.date}, {c.c.con}, {c.side}")
                .ToList();

            //generate series
            var countSeries = groupedResults.Count();

            // The two counters always move together, with colorIndex one behind legendIndex.
            // colorIndex is a zero-based index into _legendsList, while legendIndex is the
            // one-based column suffix. With three groups, i takes 1, 4 and 7, and the loop stops
            // at 10. The second group then gets ForestGreen, legend entry [1], columns Results2,
            // Force2 and Power2, and series lineSeries4 to lineSeries6.
            var colorIndex = 0;
            var legendIndex = 1;
            // Each group adds three series (points, force line, power curve), so i runs 1, 4, 7…
            // and the series are named lineSeries1..3, lineSeries4..6 and so on. legendIndex picks
            // the group's ResultsN, ForceN and PowerN columns, starting at 1.
            for (var i = 1; i <= countSeries * 3; i = i + 3)
            {
                // With seven groups, the seventh gives (7 - 1) % 6 = 0 and is drawn in SteelBlue
                // again, like the first.
                var color = _colorList[(legendIndex - 1) % _colorList.Count];
                // Only the markers are drawn, with the connecting line hidden, so the measured
                // points show as a scatter. This is the only series of the three whose legend
                // entry is visible, so each group gets one legend line.
                var lineSeriesForce = new LineSeries
                {
                    LineType = LineSeries.LineTypes.Straight,
                    LineStyle =
                    {
                        Visible = false,
                        LineColor = color,
                    },
                    DataPointStyle =
                    {
                        Visible = true,
                        LineColor = color,
                    },
                    CoordinateSystem = cartesianCoordinateSystem2,
                    CategoryGroup = FvGraph.CategoryGroups[0],
                    SeriesGroup = FvGraph.SeriesGroups[0],
                    X = "=Sum(Fields.Velocity)",
                    Y = $"=Sum(Fields.Results{legendIndex})",
                    Name = $"lineSeries{i}",
                    LegendItem =
                    {
                        Value = _legendsList[colorIndex]
                    }
                };
                // The series are added in points, force line, power order, so that the names
                // lineSeriesN follow the order they appear in FvGraph.Series.
                FvGraph.Series.Add(lineSeriesForce);


                // This is the group's force line, plotted against the same Velocity column in the
                // group's colour. Its legend entry is hidden so that each group keeps one legend
                // line.
                var lineSeriesForceLine = new LineSeries
                {
                    LineType = LineSeries.LineTypes.Straight,
                    LineStyle =
                    {
                        LineColor = color,
                    },
                    CoordinateSystem = cartesianCoordinateSystem2,
                    CategoryGroup = FvGraph.CategoryGroups[0],
                    SeriesGroup = FvGraph.SeriesGroups[0],
                    X = "=Sum(Fields.Velocity)",
                    Y = $"=Sum(Fields.Force{legendIndex})",
                    Name = $"lineSeries{i + 1}",
                    LegendItem =
                    {
                        Style =
                        {
                            Visible = false
                        }
                    }
                };
                FvGraph.Series.Add(lineSeriesForceLine);


                // The power values are joined with a smoothed curve rather than straight segments,
                // but still use the group's colour and a hidden legend entry.
                var lineSeriesPower = new LineSeries
                {
                    LineType = LineSeries.LineTypes.Smooth,
                    LineStyle =
                    {
                        LineColor = color,
                    },
                    CoordinateSystem = cartesianCoordinateSystem2,
                    CategoryGroup = FvGraph.CategoryGroups[0],
                    SeriesGroup = FvGraph.SeriesGroups[0],
                    X = "=Sum(Fields.Velocity)",
                    Y = $"=Sum(Fields.Power{legendIndex})",
                    Name = $"lineSeries{i + 2}",
                    LegendItem =
                    {
                        Style =
                        {
                            Visible = false
                        }
                    }
                };
                FvGraph.Series.Add(lineSeriesPower);
                // colorIndex selects the next legend text, and legendIndex moves both the colour
                // and the data columns to the next group.
                colorIndex++;
                legendIndex++;

            }
        }
        /// <summary>
        /// Colours are indexed by legendIndex - 1 with wrap-around, so more than six
        /// person/collection/side groups reuse colours from the start of this list.
        /// </summary>
        private readonly List<Color> _colorList = new List<Color>
                         {
                             Color.SteelBlue,
                             Color.ForestGreen,
                             Color.OrangeRed,
                             Color.MidnightBlue,
                             Color.SaddleBrown,
                             Color.Crimson
                         };

        /// <summary>
        /// After the constructor, this list holds one text per group, in the same order as the
        /// groups.
        /// </summary>
        private List<string> _legendsList = new List<string>();

        /// <summary>
        /// Fix older and problematic test results by creating a missing protocol 
        /// for those tests.
        /// </summary>
        /// <param name="results">Test results</param>
        private void CorrectResults(List<DynamicStrengthTestResult> results)
        {
            // Only results whose test has no ProtocolStep are updated. The rest are left as they
            // are.
            var resultsWithoutProtocol = results.Where(r => r.Test.ProtocolStep == null).ToList();
            // When every test already has a protocol step, nothing is changed.
            if (!resultsWithoutProtocol.Any()) return;

            // Each result is changed in place, which is why the caller's own result objects see
            // the update.
            foreach (var result in resultsWithoutProtocol)
                result.UpdateTest();
        }
        /// <summary>
        /// This list is set once in the constructor and passed to FvMultiGraphDataSource as the
        /// "allResults" parameter.
        /// </summary>
        private List<DynamicStrengthTestResult> _allResults;

        /// <summary>
        /// These items are created and laid out by InitializeComponent; the constructor later sets
        /// the images and adds graph series to them.
        /// </summary>
        private PageHeaderSection pageHeaderSection1;
        private DetailSection detail;
        private PageFooterSection pageFooterSection1;
        private TextBox textBox1;
        private PictureBox TestLogoPictureBox;
        private ObjectDataSource CommonDataSource;
        private ObjectDataSource FvMultiGraphDataSource;
        private Graph FvGraph;
        private CartesianCoordinateSystem cartesianCoordinateSystem2;
        private GraphAxis graphAxis3;
        private GraphAxis graphAxis4;
        private Panel panel1;
        private PictureBox LogoPictureBox;
        private TextBox textBox8;
        private Shape shape1;
        private TextBox ExerciseTextBox;
        private Panel panel2;
        private PictureBox PoweredByPictureBox;
        private TextBox PoweredBytextBox;

        /// <summary>
        /// Creates the designer layout. The page header holds a panel with the logo and the
        /// organisation name, a rule line, the exercise name and the test description. The test
        /// description is blanked when it equals the placeholder text "Start a new test
        /// definition". The detail section holds only FvGraph, bound to GetFvMultiGraphData with
        /// numeric velocity and force/power axes. No series are defined here, because the
        /// constructor adds them. The footer holds the half-opacity "Powered by" image. The report
        /// itself reads from GetCommonData, on A4 paper.
        /// </summary>
        private void InitializeComponent()
        {
            var graphGroup1 = new GraphGroup();
            var graphGroup2 = new GraphGroup();
            var graphTitle1 = new GraphTitle();
            var numericalScale1 = new NumericalScale();
            var numericalScale2 = new NumericalScale();
            var styleRule1 = new StyleRule();
            pageHeaderSection1 = new PageHeaderSection();
            textBox1 = new TextBox();
            TestLogoPictureBox = new PictureBox();
            detail = new DetailSection();
            FvGraph = new Graph();
            cartesianCoordinateSystem2 = new CartesianCoordinateSystem();
            graphAxis3 = new GraphAxis();
            graphAxis4 = new GraphAxis();
            FvMultiGraphDataSource = new ObjectDataSource();
            pageFooterSection1 = new PageFooterSection();
            CommonDataSource = new ObjectDataSource();
            textBox8 = new TextBox();
            LogoPictureBox = new PictureBox();
            panel1 = new Panel();
            shape1 = new Shape();
            ExerciseTextBox = new TextBox();
            panel2 = new Panel();
            PoweredByPictureBox = new PictureBox();
            PoweredBytextBox = new TextBox();
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            // 
            // pageHeaderSection1
            // 
            pageHeaderSection1.Height = Unit.Cm(4.888750076293945D);
            pageHeaderSection1.Items.AddRange(new ReportItemBase[] { textBox1, TestLogoPictureBox, panel1, shape1, ExerciseTextBox });
            pageHeaderSection1.Name = "pageHeaderSection1";
            pageHeaderSection1.Style.BorderColor.Default = Color.DimGray;
            pageHeaderSection1.Style.BorderStyle.Bottom = BorderType.Dashed;
            pageHeaderSection1.Style.BorderStyle.Top = BorderType.Solid;
            pageHeaderSection1.Style.Color = Color.DimGray;
            pageHeaderSection1.Style.LineColor = Color.DimGray;
            // 
            // textBox1
            // 
            textBox1.CanGrow = false;
            textBox1.CanShrink = false;
            textBox1.Location = new PointU(Unit.Cm(2.2448959350585938D), Unit.Cm(3.750869035720825D));
            textBox1.Name = "textBox1";
            textBox1.Size = new SizeU(Unit.Cm(14.483041763305664D), Unit.Cm(1D));
            textBox1.Style.Color = Color.FromArgb(64, 64, 64);
            textBox1.Style.Font.Bold = true;
            textBox1.Style.Font.Size = Unit.Point(14D);
            textBox1.Style.TextAlign = HorizontalAlign.Center;
            textBox1.Style.VerticalAlign = VerticalAlign.Middle;
            textBox1.Value = "= IIf(Fields.TestDescription = \"Start a new test definition\", \"\",  Fields.TestDescription) ";
            // 
            // TestLogoPictureBox
            // 
            TestLogoPictureBox.Location = new PointU(Unit.Cm(0.32567697763442993D), Unit.Cm(3.13531231880188D));
            TestLogoPictureBox.MimeType = "";
            TestLogoPictureBox.Name = "TestLogoPictureBox";
            TestLogoPictureBox.Size = new SizeU(Unit.Cm(1.5D), Unit.Cm(1.5D));
            TestLogoPictureBox.Sizing = ImageSizeMode.ScaleProportional;
            TestLogoPictureBox.Style.BorderColor.Default = Color.LightBlue;
            TestLogoPictureBox.Style.BorderStyle.Default = BorderType.Solid;
            TestLogoPictureBox.Style.TextAlign = HorizontalAlign.Center;
            TestLogoPictureBox.Style.VerticalAlign = VerticalAlign.Middle;
            TestLogoPictureBox.Value = "";
            // 
            // detail
            // 
            detail.Height = Unit.Cm(17.42218780517578D);
            detail.Items.AddRange(new ReportItemBase[] { FvGraph });
            detail.Name = "detail";
            // 
            // FvGraph
            // 
            graphGroup1.Groupings.Add(new Grouping(""));
            graphGroup1.Name = "categoryGroup";
            FvGraph.CategoryGroups.Add(graphGroup1);
            FvGraph.CoordinateSystems.Add(cartesianCoordinateSystem2);
            FvGraph.DataSource = FvMultiGraphDataSource;
            FvGraph.Legend.Style.Font.Size = Unit.Point(7D);
            FvGraph.Legend.Style.LineColor = Color.LightGray;
            FvGraph.Legend.Style.LineWidth = Unit.Cm(0D);
            FvGraph.Location = new PointU(Unit.Cm(0.11401033401489258D), Unit.Cm(2.0066659450531006D));
            FvGraph.Name = "FvGraph";
            FvGraph.PlotAreaStyle.LineColor = Color.LightGray;
            FvGraph.PlotAreaStyle.LineWidth = Unit.Cm(0D);
            graphGroup2.Name = "seriesGroup";
            FvGraph.SeriesGroups.Add(graphGroup2);
            FvGraph.Size = new SizeU(Unit.Cm(16.77505874633789D), Unit.Cm(10.239374160766602D));
            FvGraph.Style.BorderColor.Default = Color.LightGray;
            FvGraph.Style.BorderStyle.Default = BorderType.Dashed;
            FvGraph.Style.Padding.Bottom = Unit.Pixel(10D);
            FvGraph.Style.Padding.Left = Unit.Pixel(10D);
            FvGraph.Style.Padding.Right = Unit.Pixel(10D);
            FvGraph.Style.Padding.Top = Unit.Pixel(10D);
            graphTitle1.Position = GraphItemPosition.TopCenter;
            graphTitle1.Style.LineColor = Color.LightGray;
            graphTitle1.Style.LineWidth = Unit.Cm(0D);
            graphTitle1.Text = "Force/Velocity";
            FvGraph.Titles.Add(graphTitle1);
            // 
            // cartesianCoordinateSystem2
            // 
            cartesianCoordinateSystem2.Name = "cartesianCoordinateSystem2";
            cartesianCoordinateSystem2.XAxis = graphAxis3;
            cartesianCoordinateSystem2.YAxis = graphAxis4;
            // 
            // graphAxis3
            // 
            graphAxis3.MajorGridLineStyle.LineColor = Color.LightGray;
            graphAxis3.MajorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis3.MinorGridLineStyle.LineColor = Color.LightGray;
            graphAxis3.MinorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis3.MinorGridLineStyle.Visible = false;
            graphAxis3.Name = "graphAxis3";
            graphAxis3.Scale = numericalScale1;
            graphAxis3.Title = "Velocity[m/s]";
            // 
            // graphAxis4
            // 
            graphAxis4.MajorGridLineStyle.LineColor = Color.LightGray;
            graphAxis4.MajorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis4.MinorGridLineStyle.LineColor = Color.LightGray;
            graphAxis4.MinorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis4.MinorGridLineStyle.Visible = false;
            graphAxis4.Name = "graphAxis4";
            graphAxis4.Scale = numericalScale2;
            graphAxis4.Title = "Force[N] & Power[W]";
            // 
            // FvMultiGraphDataSource
            // 
            FvMultiGraphDataSource.DataMember = "GetFvMultiGraphData";
            FvMultiGraphDataSource.DataSource = typeof(ReportsData);
            FvMultiGraphDataSource.Name = "FvMultiGraphDataSource";
            // 
            // pageFooterSection1
            // 
            pageFooterSection1.Height = Unit.Cm(0.7012459635734558D);
            pageFooterSection1.Items.AddRange(new ReportItemBase[] { panel2 });
            pageFooterSection1.Name = "pageFooterSection1";
            // 
            // CommonDataSource
            // 
            CommonDataSource.DataMember = "GetCommonData";
            CommonDataSource.DataSource = typeof(ReportsData);
            CommonDataSource.Name = "CommonDataSource";
            // 
            // textBox8
            // 
            textBox8.Docking = DockingStyle.Left;
            textBox8.Location = new PointU(Unit.Cm(7D), Unit.Cm(0D));
            textBox8.Name = "textBox8";
            textBox8.Size = new SizeU(Unit.Cm(9.516271591186523D), Unit.Cm(2.299999952316284D));
            textBox8.Style.Color = Color.Black;
            textBox8.Style.Font.Bold = true;
            textBox8.Style.Font.Size = Unit.Point(14D);
            textBox8.Style.Padding.Left = Unit.Point(6D);
            textBox8.Style.TextAlign = HorizontalAlign.Left;
            textBox8.Style.VerticalAlign = VerticalAlign.Middle;
            textBox8.Value = "=Fields.Organization";
            // 
            // LogoPictureBox
            // 
            LogoPictureBox.Docking = DockingStyle.Left;
            LogoPictureBox.Location = new PointU(Unit.Cm(0D), Unit.Cm(0D));
            LogoPictureBox.Name = "LogoPictureBox";
            LogoPictureBox.Size = new SizeU(Unit.Cm(7D), Unit.Cm(2.299999952316284D));
            LogoPictureBox.Sizing = ImageSizeMode.ScaleProportional;
            // 
            // panel1
            // 
            panel1.Items.AddRange(new ReportItemBase[] { LogoPictureBox, textBox8 });
            panel1.Location = new PointU(Unit.Cm(0.09921874850988388D), Unit.Cm(0.0859895795583725D));
            panel1.Name = "panel1";
            panel1.Size = new SizeU(Unit.Cm(16.74369239807129D), Unit.Cm(2.299999952316284D));
            // 
            // shape1
            // 
            shape1.Location = new PointU(Unit.Cm(0D), Unit.Cm(2.619374990463257D));
            shape1.Name = "shape1";
            shape1.ShapeType = new Telerik.Reporting.Drawing.Shapes.LineShape(Telerik.Reporting.Drawing.Shapes.LineDirection.EW);
            shape1.Size = new SizeU(Unit.Cm(16.959699630737305D), Unit.Cm(0.13229165971279144D));
            // 
            // ExerciseTextBox
            // 
            ExerciseTextBox.CanGrow = false;
            ExerciseTextBox.CanShrink = false;
            ExerciseTextBox.Location = new PointU(Unit.Cm(2.2448959350585938D), Unit.Cm(2.7518668174743652D));
            ExerciseTextBox.Name = "ExerciseTextBox";
            ExerciseTextBox.Size = new SizeU(Unit.Cm(14.483040809631348D), Unit.Cm(0.9988023042678833D));
            ExerciseTextBox.Style.Color = Color.FromArgb(64, 64, 64);
            ExerciseTextBox.Style.Font.Bold = true;
            ExerciseTextBox.Style.Font.Size = Unit.Point(22D);
            ExerciseTextBox.Style.TextAlign = HorizontalAlign.Center;
            ExerciseTextBox.Style.VerticalAlign = VerticalAlign.Middle;
            ExerciseTextBox.Value = "= Fields.Exercise";
            // 
            // panel2
            // 
            panel2.Items.AddRange(new ReportItemBase[] { PoweredByPictureBox, PoweredBytextBox });
            panel2.Location = new PointU(Unit.Cm(6.852616310119629D), Unit.Cm(0.00010012308484874666D));
            panel2.Name = "panel2";
            panel2.Size = new SizeU(Unit.Cm(10.107083320617676D), Unit.Cm(0.7011458277702332D));
            // 
            // PoweredByPictureBox
            // 
            PoweredByPictureBox.Docking = DockingStyle.Right;
            PoweredByPictureBox.Location = new PointU(Unit.Cm(6.607082843780518D), Unit.Cm(0D));
            PoweredByPictureBox.Name = "PoweredByPictureBox";
            PoweredByPictureBox.Size = new SizeU(Unit.Cm(3.5D), Unit.Cm(0.7011458277702332D));
            PoweredByPictureBox.Sizing = ImageSizeMode.ScaleProportional;
            // 
            // PoweredBytextBox
            // 
            PoweredBytextBox.Docking = DockingStyle.Right;
            PoweredBytextBox.Location = new PointU(Unit.Cm(4.966666221618652D), Unit.Cm(0D));
            PoweredBytextBox.Name = "PoweredBytextBox";
            PoweredBytextBox.Size = new SizeU(Unit.Cm(1.6404166221618652D), Unit.Cm(0.7011458277702332D));
            PoweredBytextBox.Style.Color = Color.LightGray;
            PoweredBytextBox.Style.Font.Size = Unit.Point(8D);
            PoweredBytextBox.Style.Padding.Bottom = Unit.Point(2D);
            PoweredBytextBox.Style.TextAlign = HorizontalAlign.Right;
            PoweredBytextBox.Style.VerticalAlign = VerticalAlign.Bottom;
            PoweredBytextBox.Value = "Powered by";
            // 
            // ForceVelocityMainPageReport
            // 
            DataSource = CommonDataSource;
            Items.AddRange(new ReportItemBase[] { pageHeaderSection1, detail, pageFooterSection1 });
            Name = "ForceVelocityMainPageReport";
            PageSettings.Margins = new MarginsU(Unit.Mm(25.399999618530273D), Unit.Mm(15D), Unit.Mm(10D), Unit.Mm(21D));
            PageSettings.PaperKind = PaperKind.A4;
            styleRule1.Selectors.AddRange(new ISelector[] { new TypeSelector(typeof(TextItemBase)), new TypeSelector(typeof(HtmlTextBox)) });
            styleRule1.Style.Padding.Left = Unit.Point(2D);
            styleRule1.Style.Padding.Right = Unit.Point(2D);
            StyleSheet.AddRange(new StyleRule[] { styleRule1 });
            Width = Unit.Cm(16.959999084472656D);
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
        }
    }
}
