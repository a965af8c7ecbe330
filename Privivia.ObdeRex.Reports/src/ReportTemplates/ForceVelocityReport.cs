/*
 * Configures a Telerik report for a set of dynamic strength test results that share one test. The
 * constructor takes the test from the first result and loads the logo and two embedded images into
 * picture boxes. It then hands the test, the organization name from the license checker and the
 * result list to the report's object data sources as named parameters. Three data sources receive
 * the same test with different flag combinations, giving a left parameter table, a right parameter
 * table and a comments-only block. ClearReport later drops the person, test and protocol
 * references.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Telerik.Reporting;
using Caliburn.Micro;
using Report = Telerik.Reporting.Report;

namespace Privivia.ObdeRex.Reports.ReportTemplates;

public partial class ForceVelocityReport : Telerik.Reporting.Report, IPriviviaReport
{
    /// <summary>
    /// Filled once in the constructor with a List copy of the passed results; this one instance is
    /// the value given to the summary, table and graph data sources.
    /// </summary>
    private List<DynamicStrengthTestResult> _allResults;
    private PageHeaderSection pageHeaderSection1;
    private DetailSection detail;
    private PageFooterSection pageFooterSection1;
    private TextBox ConditionLabel;
    private TextBox ConditionTextBox;
    private TextBox TestTypeTextBox;
    private TextBox TestTypeLabel;
    private TextBox textBox29;
    private TextBox ExerciseTextBox;
    private TextBox NameLabel;
    private PictureBox TestLogoPictureBox;
    private TextBox textBox1;
    private ObjectDataSource CommonDataSource;
    private Table table1;
    private TextBox textBox11;
    private TextBox textBox12;
    private TextBox textBox13;
    private TextBox textBox14;
    private TextBox textBox15;
    private TextBox textBox16;
    private TextBox textBox17;
    private TextBox textBox18;
    private TextBox textBox19;
    private ObjectDataSource FvSummaryDataSource;
    private TextBox textBox2;
    private TextBox textBox3;
    private TextBox textBox4;
    private TextBox textBox5;
    private TextBox textBox6;
    private TextBox textBox7;
    private TextBox textBox8;
    private TextBox textBox9;
    private TextBox textBox10;
    private ObjectDataSource FvGraphDataSource;
    private Table table2;
    private TextBox textBox41;
    private TextBox textBox42;
    private TextBox textBox43;
    private TextBox textBox44;
    private TextBox textBox45;
    private TextBox textBox46;
    private TextBox textBox47;
    private TextBox textBox48;
    private TextBox textBox49;
    private TextBox textBox50;
    private TextBox textBox51;
    private TextBox textBox52;
    private TextBox textBox53;
    private TextBox textBox54;
    private TextBox textBox55;
    private TextBox textBox20;
    private TextBox textBox56;
    private TextBox textBox21;
    private TextBox textBox22;
    private TextBox textBox57;
    private TextBox textBox23;
    private TextBox textBox24;
    private TextBox textBox25;
    private TextBox textBox26;
    private TextBox textBox27;
    private TextBox textBox28;
    private TextBox textBox32;
    private TextBox textBox59;
    private TextBox textBox33;
    private TextBox textBox34;
    private TextBox textBox36;
    private TextBox textBox39;
    private TextBox textBox40;
    private TextBox textBox66;
    private ObjectDataSource FvTableDataSource;
    private Graph graph2;
    private CartesianCoordinateSystem cartesianCoordinateSystem2;
    private GraphAxis graphAxis3;
    private GraphAxis graphAxis4;
    private LineSeries lineSeries4;
    private LineSeries lineSeries5;
    private LineSeries lineSeries6;
    private Panel panel1;
    private PictureBox LogoPictureBox;
    private TextBox textBox58;
    private Shape shape1;
    private TextBox textBox61;
    private TextBox textBox63;
    private TextBox textBox62;
    private TextBox textBox60;
    private TextBox textBox65;
    private TextBox textBox64;
    private TextBox textBox31;
    private TextBox textBox30;
    private List list4;
    private Panel panel5;
    private TextBox textBox132;
    private TextBox textBox133;
    private ObjectDataSource ParametersDataSource;
    private Panel LeftParameterPanel;
    private List list1;
    private Panel panel6;
    private TextBox textBox130;
    private TextBox textBox131;
    private ObjectDataSource LeftParametersDataSource;
    private Panel RightParameterPanel;
    private List list2;
    private Panel panel4;
    private TextBox textBox128;
    private TextBox textBox129;
    private ObjectDataSource RightParametersDataSource;
    private Panel panel2;
    private PictureBox PoweredByPictureBox;
    private TextBox PoweredBytextBox;
    private TextBox textBox37;
    /// <summary>
    /// Resolved from Caliburn.Micro's IoC container as a field initializer, so it is fetched when
    /// the report object is created, before the constructor body runs.
    /// </summary>
    private readonly ILicenseChecker _licenseChecker = IoC.Get<ILicenseChecker>();

    /// <summary>
    /// The constructor for the report.
    /// </summary>
    public ForceVelocityReport(IReadOnlyList<DynamicStrengthTestResult> allResults)
    {
        // Has to come first, because the picture boxes and data sources configured below are the
        // members this call initializes.
        InitializeComponent();
        // Requires at least one result, since an empty list fails at this index. Only the first
        // result's test is kept, so every result is treated as coming from that same test.
        Data = allResults[0].Test;
        _allResults = allResults.ToList();

        // Retrieve the logo
        Logo = ReportsData.GetLogo();
        // The Logo property keeps the original image, while the picture box gets its own Bitmap
        // built from it.
        LogoPictureBox.Value = new Bitmap(Logo);
        // The new size is derived from the logo and the box's current size, so it must be read
        // before the size is replaced here.
        LogoPictureBox.Size = ReportsData.GetImageSize(Logo, LogoPictureBox.Size);

        var resourceStreamInfo = Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Barbell.png"));
        // When no stream comes back, the test picture box keeps whatever value it already has.
        if (resourceStreamInfo != null)
        {
            var image = new Bitmap(resourceStreamInfo!.Stream);
            TestLogoPictureBox.Value = image;
        }

        // The variable is reused for the second embedded image, which goes to the powered-by
        // picture box.
        resourceStreamInfo = Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Ml_Text.png"));
        if (resourceStreamInfo != null)
        {
            var image = new Bitmap(resourceStreamInfo!.Stream);
            // The image passes through ReportsData.SetImageOpacity at 0.5 before it is placed in
            // the box.
            PoweredByPictureBox.Value = ReportsData.SetImageOpacity(image, 0.5f);
        }

        var test = Data;
        // Fetch organization name from license manager
        var organization = _licenseChecker.GetInfo(LicenseManagerENUM.Organization);

        // Send and add common data parameters
        CommonDataSource.Parameters.Add("test", typeof(TestBase), Data);
        // Telerik's ObjectDataSource binds parameters to the data member's method arguments by
        // name, so "test" and "organization" must match that method's parameter names.
        CommonDataSource.Parameters.Add("organization", typeof(string), organization);

        // Store test data in data sources
        FvSummaryDataSource.Parameters.Add("allResults", typeof(List<DynamicStrengthTestResult>), _allResults);
        // All three result sources receive the same list instance, so the summary, table and graph
        // are built from identical data.
        FvTableDataSource.Parameters.Add("allResults", typeof(List<DynamicStrengthTestResult>), _allResults);
        FvGraphDataSource.Parameters.Add("allResults", typeof(List<DynamicStrengthTestResult>), _allResults);

        // Store test data in the parameter table data sources
        LeftParametersDataSource.Parameters.Add("test", typeof(TestBase), Data);
        // Set optional left table parameter
        LeftParametersDataSource.Parameters.Add("leftTable", typeof(bool), true);
        // Every parameter source gets null for testResults, and only the leftTable and commentOnly
        // flags differ between them.
        LeftParametersDataSource.Parameters.Add("testResults", typeof(object[]), null);
        LeftParametersDataSource.Parameters.Add("commentOnly", typeof(bool), false);

        // The right table's settings differ from the left one's only in leftTable being false.
        RightParametersDataSource.Parameters.Add("test", typeof(TestBase), Data);
        RightParametersDataSource.Parameters.Add("leftTable", typeof(bool), false);
        RightParametersDataSource.Parameters.Add("testResults", typeof(object[]), null);
        RightParametersDataSource.Parameters.Add("commentOnly", typeof(bool), false);

        // commentOnly is true only here, which is the combination used for the comments part of
        // the report.
        ParametersDataSource.Parameters.Add("test", typeof(TestBase), Data);
        ParametersDataSource.Parameters.Add("leftTable", typeof(bool), false);
        ParametersDataSource.Parameters.Add("testResults", typeof(object[]), null);
        ParametersDataSource.Parameters.Add("commentOnly", typeof(bool), true);
    }

    /// <summary>
    /// Set from the first result's test in the constructor and reset to null by ClearReport.
    /// </summary>
    public ITestBase Data { get; private set; }
    public IProtocol Protocol { get; private set; }
    public IPerson Person { get; private set; }
    public bool IsMainPage { get; private set; }
    public Bitmap Logo { get; private set; }

    /// <summary>
    /// Drops the person, test and protocol references. The result list, the logo and the data
    /// source parameters already added stay as they are.
    /// </summary>
    public void ClearReport()
    {
        Person = null;
        Data = null;
        Protocol = null;
    }
}
