using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    /// <summary>
    /// Summary description for RunningEconomyReport.
    /// </summary>
    public partial class RunningEconomyReport : Telerik.Reporting.Report, IPriviviaReport
    {
        private Telerik.Reporting.PageHeaderSection pageHeaderSection1;
        private Telerik.Reporting.DetailSection detail;
        private Telerik.Reporting.PageFooterSection pageFooterSection1;
        private Telerik.Reporting.TextBox NameLabel;
        private Telerik.Reporting.TextBox textBox29;
        private Telerik.Reporting.TextBox TestTypeLabel;
        private Telerik.Reporting.TextBox TestTypeTextBox;
        private Telerik.Reporting.TextBox ConditionTextBox;
        private Telerik.Reporting.TextBox ConditionLabel;
        /// <summary>
        /// Receives both the test and the licensed organization's name.
        /// </summary>
        private Telerik.Reporting.ObjectDataSource CommonDataSource;
        private Telerik.Reporting.List list2;
        private Telerik.Reporting.TextBox textBox23;
        private Telerik.Reporting.TextBox textBox24;
        private Telerik.Reporting.TextBox textBox25;
        private Telerik.Reporting.TextBox textBox27;
        private Telerik.Reporting.TextBox textBox28;
        private Telerik.Reporting.TextBox textBox32;
        private Telerik.Reporting.TextBox textBox41;
        private Telerik.Reporting.TextBox textBox42;
        private Telerik.Reporting.TextBox textBox43;
        private Telerik.Reporting.TextBox textBox45;
        private Telerik.Reporting.TextBox textBox46;
        private Telerik.Reporting.TextBox textBox47;
        private Telerik.Reporting.TextBox textBox105;
        private Telerik.Reporting.TextBox textBox103;
        private Telerik.Reporting.TextBox textBox102;
        private Telerik.Reporting.TextBox textBox100;
        private Telerik.Reporting.TextBox textBox99;
        private Telerik.Reporting.TextBox textBox98;
        private Telerik.Reporting.TextBox textBox50;
        private Telerik.Reporting.TextBox textBox21;
        private Telerik.Reporting.TextBox textBox61;
        private Telerik.Reporting.TextBox textBox64;
        private Telerik.Reporting.TextBox textBox76;
        private Telerik.Reporting.ObjectDataSource TableDataSource;
        private Telerik.Reporting.TextBox textBox107;
        private Telerik.Reporting.TextBox textBox108;
        private Telerik.Reporting.TextBox textBox109;
        private Telerik.Reporting.ObjectDataSource GraphDataSource;
        private Telerik.Reporting.Graph graph1;
        private Telerik.Reporting.CartesianCoordinateSystem cartesianCoordinateSystem1;
        private Telerik.Reporting.GraphAxis graphAxis2;
        private Telerik.Reporting.GraphAxis graphAxis1;
        private Telerik.Reporting.LineSeries lineSeries1;
        private Telerik.Reporting.TextBox textBox12;
        private Telerik.Reporting.TextBox textBox1;
        private Telerik.Reporting.TextBox textBox3;
        private Telerik.Reporting.TextBox textBox4;
        private Telerik.Reporting.TextBox textBox5;
        private Telerik.Reporting.TextBox textBox6;
        private Telerik.Reporting.TextBox textBox8;
        private Telerik.Reporting.TextBox textBox9;
        private Telerik.Reporting.TextBox textBox10;
        private Telerik.Reporting.TextBox textBox11;
        private Telerik.Reporting.TextBox textBox13;
        private Telerik.Reporting.TextBox textBox14;
        private Telerik.Reporting.TextBox textBox15;
        private Telerik.Reporting.TextBox textBox16;
        private Telerik.Reporting.TextBox textBox17;
        private Telerik.Reporting.TextBox textBox18;
        private Telerik.Reporting.TextBox textBox19;
        private Telerik.Reporting.TextBox textBox48;
        private Telerik.Reporting.TextBox textBox49;
        private Telerik.Reporting.TextBox textBox34;
        private Telerik.Reporting.TextBox textBox60;
        private Telerik.Reporting.TextBox textBox36;
        private Telerik.Reporting.TextBox textBox65;
        private Telerik.Reporting.TextBox textBox66;
        private Telerik.Reporting.TextBox textBox67;
        private Telerik.Reporting.TextBox textBox69;
        private Telerik.Reporting.TextBox textBox70;
        private Telerik.Reporting.TextBox textBox26;
        private Telerik.Reporting.TextBox textBox62;
        private Telerik.Reporting.TextBox textBox53;
        private Telerik.Reporting.TextBox textBox52;
        private Telerik.Reporting.TextBox textBox54;
        private Telerik.Reporting.TextBox textBox55;
        private Telerik.Reporting.TextBox textBox57;
        private Telerik.Reporting.TextBox textBox58;
        private Telerik.Reporting.TextBox textBox59;
        private Telerik.Reporting.TextBox textBox40;
        private Telerik.Reporting.TextBox textBox71;
        private Telerik.Reporting.TextBox textBox2;
        private Telerik.Reporting.TextBox textBox20;
        private Telerik.Reporting.TextBox textBox22;
        private Telerik.Reporting.TextBox textBox39;
        private Telerik.Reporting.TextBox textBox51;
        private Telerik.Reporting.TextBox textBox63;
        private Telerik.Reporting.TextBox textBox72;
        private Telerik.Reporting.TextBox textBox74;
        private Telerik.Reporting.TextBox textBox75;
        private Telerik.Reporting.TextBox textBox77;
        private Telerik.Reporting.TextBox textBox78;
        private Telerik.Reporting.TextBox textBox81;
        private Telerik.Reporting.TextBox textBox73;
        private Telerik.Reporting.TextBox textBox79;
        private Telerik.Reporting.TextBox ExerciseTextBox;
        /// <summary>
        /// Holds the treadmill or field-run picture selected by the protocol condition code.
        /// </summary>
        private Telerik.Reporting.PictureBox TestLogoPictureBox;
        private Telerik.Reporting.TextBox textBox7;
        private Telerik.Reporting.Panel panel2;
        private Telerik.Reporting.PictureBox LogoPictureBox;
        private Telerik.Reporting.TextBox textBox33;
        private Telerik.Reporting.Shape shape1;
        private Telerik.Reporting.TextBox textBox56;
        private Telerik.Reporting.TextBox textBox44;
        private Telerik.Reporting.TextBox textBox31;
        private Telerik.Reporting.TextBox textBox30;
        /// <summary>
        /// Holds the list fed by LeftParametersDataSource, which passes leftTable as true.
        /// </summary>
        private Telerik.Reporting.Panel LeftParameterPanel;
        private Telerik.Reporting.List list3;
        private Telerik.Reporting.Panel panel6;
        private Telerik.Reporting.TextBox textBox130;
        private Telerik.Reporting.TextBox textBox131;
        private Telerik.Reporting.ObjectDataSource LeftParametersDataSource;
        /// <summary>
        /// Holds the list fed by RightParametersDataSource, which passes leftTable as false.
        /// </summary>
        private Telerik.Reporting.Panel RightParameterPanel;
        private Telerik.Reporting.List list1;
        private Telerik.Reporting.Panel panel4;
        private Telerik.Reporting.TextBox textBox128;
        private Telerik.Reporting.TextBox textBox129;
        private Telerik.Reporting.ObjectDataSource RightParametersDataSource;
        private Telerik.Reporting.List list4;
        private Telerik.Reporting.Panel panel5;
        private Telerik.Reporting.TextBox textBox132;
        private Telerik.Reporting.TextBox textBox133;
        /// <summary>
        /// Passes commentOnly as true. The left and right parameter sources both pass false.
        /// </summary>
        private Telerik.Reporting.ObjectDataSource ParametersDataSource;
        private Telerik.Reporting.Panel panel3;
        /// <summary>
        /// Holds the faded "powered by" image set in the constructor.
        /// </summary>
        private Telerik.Reporting.PictureBox PoweredByPictureBox;
        private Telerik.Reporting.TextBox textBox35;
        private Telerik.Reporting.TextBox textBox37;

        public Domain.Interfaces.Tests.ITestBase Data { get; private set; }
        public Domain.Interfaces.Protocol.IProtocol Protocol { get; private set; }
        public Domain.Interfaces.Person.IPerson Person { get; private set; }
        public bool IsMainPage { get; private set; }
        public Bitmap Logo { get; private set; }

        public void ClearReport()
        {
            Person = null;
            Data = null;
            Protocol = null;
        }

        /// <summary>
        /// This field is resolved from the Caliburn.Micro container when the instance is created,
        /// before the constructor body runs. The container must therefore already be able to supply
        /// ILicenseChecker.
        /// </summary>
        private readonly ILicenseChecker _licenseChecker =
            IoC.Get<ILicenseChecker>();

        /// <summary>
        /// Initialize new MLa report
        /// </summary>
        public RunningEconomyReport(Domain.Interfaces.Tests.ITestBase data)
        {
            //
            // Required for telerik Reporting designer support
            //
            InitializeComponent();

            this.Data = data;
            // The argument must be a Domain.Entities.Tests.TestBase with
            // ProtocolStep.Template.Condition filled in. Any other ITestBase makes the "as" cast
            // yield null, and this line then throws a NullReferenceException. The data sources
            // below also declare their "test" parameter as TestBase.
            var protocolType = (this.Data as Domain.Entities.Tests.TestBase).ProtocolStep.Template.Condition.Code;

            Logo = ReportsData.GetLogo();
            // The picture box gets its own Bitmap copy, so the Logo property keeps the original
            // image.
            LogoPictureBox.Value = new Bitmap(Logo);
            // The box size is derived from the logo image and the size the designer gave the box.
            this.LogoPictureBox.Size = ReportsData.GetImageSize(Logo, this.LogoPictureBox.Size);

            // Declared outside the branches because it is reassigned for the "powered by" image
            // further down.
            System.Windows.Resources.StreamResourceInfo resourceInfo = null;

            // Only the condition codes "TMA" (treadmill picture) and "FA" (field-run picture)
            // choose an image. The comparison is exact and case-sensitive. Any other code leaves
            // resourceInfo null, so TestLogoPictureBox keeps its designer value.
            if (protocolType == "TMA")
            {
                var s = new System.Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_RunTreadmill.png");
                resourceInfo = System.Windows.Application.GetResourceStream(s);
            }
            else if (protocolType == "FA")
            {
                var s = new System.Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Run.png");
                resourceInfo = System.Windows.Application.GetResourceStream(s);
            }

            // When no stream info came back, the test picture is skipped and the report still
            // builds.
            if (resourceInfo != null)
            {
                // GDI+ reads image data from the stream for as long as the Bitmap lives. The
                // resource stream is therefore left open here and must not be wrapped in a using
                // block.
                var testLogo = new System.Drawing.Bitmap(resourceInfo.Stream);
                TestLogoPictureBox.Value = testLogo;
            }

            var textUri = new System.Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Ml_Text.png");
            resourceInfo = System.Windows.Application.GetResourceStream(textUri);

            // When no stream info came back, PoweredByPictureBox stays as the designer left it.
            if (resourceInfo != null)
            {
                var logo = new System.Drawing.Bitmap(resourceInfo.Stream);

                // A factor of 0.5f draws the "powered by" mark at half opacity. The returned
                // bitmap replaces the one read from the stream.
                logo = ReportsData.SetImageOpacity(logo, 0.5f);

                this.PoweredByPictureBox.Value = logo;
            }

            // Each parameter name added below must match an argument name of the member its data
            // source calls, because Telerik binds ObjectDataSource parameters by name. The three
            // parameter lists share one signature. The left list passes leftTable true, the right
            // list passes leftTable false, and the third list passes commentOnly true.
            var organization = _licenseChecker.GetInfo(LicenseManagerENUM.Organization);

            this.CommonDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(Domain.Entities.Tests.TestBase), Data));
            this.CommonDataSource.Parameters.Add(new ObjectDataSourceParameter("organization", typeof(string), organization));
            this.TableDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(Domain.Entities.Tests.TestBase), Data));
            this.GraphDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(Domain.Entities.Tests.TestBase), Data));
            this.LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(Domain.Entities.Tests.TestBase), Data));
            this.LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("leftTable", typeof(bool), true));
            this.LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("testResults", typeof(object[]), null));
            this.LeftParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("commentOnly", typeof(bool), false));
            this.RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(Domain.Entities.Tests.TestBase), Data));
            this.RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("leftTable", typeof(bool), false));
            this.RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("testResults", typeof(object[]), null));
            this.RightParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("commentOnly", typeof(bool), false));
            this.ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("test", typeof(Domain.Entities.Tests.TestBase), Data));
            this.ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("leftTable", typeof(bool), false));
            this.ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("testResults", typeof(object[]), null));
            this.ParametersDataSource.Parameters.Add(new ObjectDataSourceParameter("commentOnly", typeof(bool), true));
        }
    }
}
