using System.ComponentModel;
using Telerik.Reporting;
using Telerik.Reporting.Drawing;
using Telerik.Reporting.Drawing.Shapes;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    partial class DropJumpReport
    {
        private Telerik.Reporting.PageHeaderSection pageHeaderSection1;
        private Telerik.Reporting.DetailSection detail;
        private Telerik.Reporting.PageFooterSection pageFooterSection1;
        private Telerik.Reporting.TextBox ConditionLabel;
        private Telerik.Reporting.TextBox ConditionTextBox;
        private Telerik.Reporting.TextBox TestTypeTextBox;
        private Telerik.Reporting.TextBox TestTypeLabel;
        private Telerik.Reporting.TextBox textBox29;
        private Telerik.Reporting.TextBox NameLabel;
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
        private Telerik.Reporting.Table BothTable;
        private Telerik.Reporting.TextBox textBox8;
        private Telerik.Reporting.TextBox textBox9;
        private Telerik.Reporting.TextBox textBox10;
        private Telerik.Reporting.TextBox textBox11;
        private Telerik.Reporting.TextBox textBox35;
        private Telerik.Reporting.TextBox textBox2;
        private Telerik.Reporting.TextBox textBox4;
        private Telerik.Reporting.TextBox textBox5;
        private Telerik.Reporting.TextBox textBox6;
        private Telerik.Reporting.TextBox textBox34;
        private Telerik.Reporting.ObjectDataSource CommonDataSource;
        private Telerik.Reporting.Panel panel2;
        private Telerik.Reporting.PictureBox PoweredByPictureBox;
        private Telerik.Reporting.TextBox PoweredBytextBox;
        private Telerik.Reporting.TextBox textBox37;
        private Telerik.Reporting.TextBox textBox13;
        private Telerik.Reporting.TextBox textBox15;
        private Telerik.Reporting.TextBox textBox17;
        private Telerik.Reporting.TextBox textBox14;
        private Telerik.Reporting.TextBox textBox16;
        private Telerik.Reporting.TextBox textBox12;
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
        private Telerik.Reporting.Graph BothGraph;
        private Telerik.Reporting.CartesianCoordinateSystem cartesianCoordinateSystem1;
        private Telerik.Reporting.GraphAxis graphAxis1;
        private Telerik.Reporting.GraphAxis graphAxis3;
        private Telerik.Reporting.ObjectDataSource BothGraphDataSource;
        private Telerik.Reporting.LineSeries bothSeries;
        private Telerik.Reporting.LineSeries bLeftSeries;
        private Telerik.Reporting.LineSeries bRightSeries;
        private Telerik.Reporting.TextBox LeftRighHeaderTextBox;
        private Telerik.Reporting.Graph LeftRightGraph;
        private Telerik.Reporting.CartesianCoordinateSystem cartesianCoordinateSystem2;
        private Telerik.Reporting.GraphAxis graphAxis5;
        private Telerik.Reporting.GraphAxis graphAxis7;
        private Telerik.Reporting.ObjectDataSource LeftRightGraphDataSource;
        private Telerik.Reporting.LineSeries leftSeries;
        private Telerik.Reporting.LineSeries rightSeries;
        private Telerik.Reporting.Table table1;
        private Telerik.Reporting.TextBox textBox20;
        private Telerik.Reporting.TextBox textBox23;
        private Telerik.Reporting.TextBox textBox24;
        private Telerik.Reporting.TextBox textBox25;
        private Telerik.Reporting.TextBox textBox26;
        private Telerik.Reporting.TextBox textBox27;
        private Telerik.Reporting.TextBox textBox28;
        private Telerik.Reporting.TextBox textBox30;
        private Telerik.Reporting.TextBox textBox38;
        private Telerik.Reporting.TextBox textBox39;
        private Telerik.Reporting.TextBox textBox40;
        private Telerik.Reporting.TextBox textBox41;
        private Telerik.Reporting.TextBox textBox46;
        private Telerik.Reporting.TextBox textBox47;
        private Telerik.Reporting.TextBox textBox48;
        private Telerik.Reporting.TextBox textBox49;
        private Telerik.Reporting.TextBox textBox31;
        private Telerik.Reporting.ObjectDataSource BothTableDataSource;
        private Telerik.Reporting.ObjectDataSource LeftRightTableDataSource;
        private Telerik.Reporting.TextBox textBox1;
        private Telerik.Reporting.TextBox textBox18;
        private Telerik.Reporting.TextBox textBox7;

        private void InitializeComponent()
        {
            var tableGroup1 = new TableGroup();
            var tableGroup2 = new TableGroup();
            var tableGroup3 = new TableGroup();
            var tableGroup4 = new TableGroup();
            var tableGroup5 = new TableGroup();
            var tableGroup6 = new TableGroup();
            var tableGroup7 = new TableGroup();
            var tableGroup8 = new TableGroup();
            var tableGroup9 = new TableGroup();
            var tableGroup10 = new TableGroup();
            var tableGroup11 = new TableGroup();
            var tableGroup12 = new TableGroup();
            var tableGroup13 = new TableGroup();
            var tableGroup14 = new TableGroup();
            var tableGroup15 = new TableGroup();
            var tableGroup16 = new TableGroup();
            var graphGroup1 = new GraphGroup();
            var numericalScale1 = new NumericalScale();
            var numericalScaleCrossAxisPosition1 = new NumericalScaleCrossAxisPosition();
            var numericalScale2 = new NumericalScale();
            var graphGroup2 = new GraphGroup();
            var graphGroup3 = new GraphGroup();
            var numericalScale3 = new NumericalScale();
            var numericalScaleCrossAxisPosition2 = new NumericalScaleCrossAxisPosition();
            var numericalScale4 = new NumericalScale();
            var graphGroup4 = new GraphGroup();
            var tableGroup17 = new TableGroup();
            var tableGroup18 = new TableGroup();
            var tableGroup19 = new TableGroup();
            var tableGroup20 = new TableGroup();
            var tableGroup21 = new TableGroup();
            var tableGroup22 = new TableGroup();
            var tableGroup23 = new TableGroup();
            var tableGroup24 = new TableGroup();
            var tableGroup25 = new TableGroup();
            var tableGroup26 = new TableGroup();
            var styleRule1 = new StyleRule();
            textBox2 = new Telerik.Reporting.TextBox();
            textBox4 = new Telerik.Reporting.TextBox();
            textBox14 = new Telerik.Reporting.TextBox();
            textBox5 = new Telerik.Reporting.TextBox();
            textBox16 = new Telerik.Reporting.TextBox();
            textBox6 = new Telerik.Reporting.TextBox();
            textBox12 = new Telerik.Reporting.TextBox();
            textBox34 = new Telerik.Reporting.TextBox();
            textBox1 = new Telerik.Reporting.TextBox();
            textBox38 = new Telerik.Reporting.TextBox();
            textBox39 = new Telerik.Reporting.TextBox();
            textBox40 = new Telerik.Reporting.TextBox();
            textBox41 = new Telerik.Reporting.TextBox();
            textBox46 = new Telerik.Reporting.TextBox();
            textBox47 = new Telerik.Reporting.TextBox();
            textBox48 = new Telerik.Reporting.TextBox();
            textBox49 = new Telerik.Reporting.TextBox();
            textBox31 = new Telerik.Reporting.TextBox();
            pageHeaderSection1 = new PageHeaderSection();
            ConditionLabel = new Telerik.Reporting.TextBox();
            ConditionTextBox = new Telerik.Reporting.TextBox();
            TestTypeTextBox = new Telerik.Reporting.TextBox();
            TestTypeLabel = new Telerik.Reporting.TextBox();
            textBox29 = new Telerik.Reporting.TextBox();
            NameLabel = new Telerik.Reporting.TextBox();
            textBox3 = new Telerik.Reporting.TextBox();
            TestLogoPictureBox = new PictureBox();
            ExerciseTextBox = new Telerik.Reporting.TextBox();
            shape1 = new Telerik.Reporting.Shape();
            panel1 = new Panel();
            LogoPictureBox = new PictureBox();
            textBox33 = new Telerik.Reporting.TextBox();
            textBox45 = new Telerik.Reporting.TextBox();
            textBox44 = new Telerik.Reporting.TextBox();
            textBox43 = new Telerik.Reporting.TextBox();
            textBox42 = new Telerik.Reporting.TextBox();
            detail = new DetailSection();
            BothTable = new Table();
            textBox8 = new Telerik.Reporting.TextBox();
            textBox9 = new Telerik.Reporting.TextBox();
            textBox10 = new Telerik.Reporting.TextBox();
            textBox11 = new Telerik.Reporting.TextBox();
            textBox35 = new Telerik.Reporting.TextBox();
            textBox13 = new Telerik.Reporting.TextBox();
            textBox15 = new Telerik.Reporting.TextBox();
            textBox17 = new Telerik.Reporting.TextBox();
            BothTableDataSource = new ObjectDataSource();
            LeftParameterPanel = new Panel();
            list1 = new List();
            panel6 = new Panel();
            textBox130 = new Telerik.Reporting.TextBox();
            textBox131 = new Telerik.Reporting.TextBox();
            LeftParametersDataSource = new ObjectDataSource();
            RightParameterPanel = new Panel();
            list2 = new List();
            panel4 = new Panel();
            textBox128 = new Telerik.Reporting.TextBox();
            textBox129 = new Telerik.Reporting.TextBox();
            RightParametersDataSource = new ObjectDataSource();
            list4 = new List();
            panel5 = new Panel();
            textBox132 = new Telerik.Reporting.TextBox();
            textBox133 = new Telerik.Reporting.TextBox();
            ParametersDataSource = new ObjectDataSource();
            BothHeaderTextBox = new Telerik.Reporting.TextBox();
            BothGraph = new Graph();
            cartesianCoordinateSystem1 = new CartesianCoordinateSystem();
            graphAxis1 = new GraphAxis();
            graphAxis3 = new GraphAxis();
            BothGraphDataSource = new ObjectDataSource();
            bothSeries = new LineSeries();
            bLeftSeries = new LineSeries();
            bRightSeries = new LineSeries();
            LeftRighHeaderTextBox = new Telerik.Reporting.TextBox();
            LeftRightGraph = new Graph();
            cartesianCoordinateSystem2 = new CartesianCoordinateSystem();
            graphAxis5 = new GraphAxis();
            graphAxis7 = new GraphAxis();
            LeftRightGraphDataSource = new ObjectDataSource();
            leftSeries = new LineSeries();
            rightSeries = new LineSeries();
            table1 = new Table();
            textBox20 = new Telerik.Reporting.TextBox();
            textBox23 = new Telerik.Reporting.TextBox();
            textBox24 = new Telerik.Reporting.TextBox();
            textBox25 = new Telerik.Reporting.TextBox();
            textBox26 = new Telerik.Reporting.TextBox();
            textBox27 = new Telerik.Reporting.TextBox();
            textBox28 = new Telerik.Reporting.TextBox();
            textBox30 = new Telerik.Reporting.TextBox();
            LeftRightTableDataSource = new ObjectDataSource();
            pageFooterSection1 = new PageFooterSection();
            panel2 = new Panel();
            PoweredByPictureBox = new PictureBox();
            PoweredBytextBox = new Telerik.Reporting.TextBox();
            textBox37 = new Telerik.Reporting.TextBox();
            CommonDataSource = new ObjectDataSource();
            textBox18 = new Telerik.Reporting.TextBox();
            textBox7 = new Telerik.Reporting.TextBox();
            ((ISupportInitialize)this).BeginInit();
            // 
            // textBox2
            // 
            textBox2.Name = "textBox2";
            textBox2.Size = new SizeU(Unit.Cm(1.586D), Unit.Cm(0.609D));
            textBox2.Style.BackgroundColor = System.Drawing.Color.FromArgb(192, 255, 192);
            textBox2.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox2.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox2.Style.BorderStyle.Default = BorderType.Solid;
            textBox2.Style.BorderStyle.Left = BorderType.None;
            textBox2.Style.BorderStyle.Right = BorderType.Solid;
            textBox2.Style.BorderStyle.Top = BorderType.None;
            textBox2.Style.Font.Bold = false;
            textBox2.Style.Font.Name = "Tahoma";
            textBox2.Style.Font.Size = Unit.Point(9D);
            textBox2.Style.TextAlign = HorizontalAlign.Center;
            textBox2.Style.VerticalAlign = VerticalAlign.Middle;
            textBox2.StyleName = "Normal.TableHeader";
            textBox2.Value = "Time";
            // 
            // textBox4
            // 
            textBox4.Name = "textBox4";
            textBox4.Size = new SizeU(Unit.Cm(2.246D), Unit.Cm(0.609D));
            textBox4.Style.BackgroundColor = System.Drawing.Color.FromArgb(192, 255, 192);
            textBox4.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox4.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox4.Style.BorderStyle.Default = BorderType.Solid;
            textBox4.Style.BorderStyle.Left = BorderType.None;
            textBox4.Style.BorderStyle.Right = BorderType.None;
            textBox4.Style.BorderStyle.Top = BorderType.None;
            textBox4.Style.Font.Bold = false;
            textBox4.Style.Font.Name = "Tahoma";
            textBox4.Style.Font.Size = Unit.Point(9D);
            textBox4.Style.TextAlign = HorizontalAlign.Center;
            textBox4.Style.VerticalAlign = VerticalAlign.Middle;
            textBox4.StyleName = "Normal.TableHeader";
            textBox4.Value = "Side";
            // 
            // textBox14
            // 
            textBox14.Name = "textBox14";
            textBox14.Size = new SizeU(Unit.Cm(2.57D), Unit.Cm(0.609D));
            textBox14.Style.BackgroundColor = System.Drawing.Color.FromArgb(192, 255, 192);
            textBox14.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox14.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox14.Style.BorderStyle.Default = BorderType.Solid;
            textBox14.Style.BorderStyle.Right = BorderType.Solid;
            textBox14.Style.Font.Bold = false;
            textBox14.Style.Font.Name = "Tahoma";
            textBox14.Style.Font.Size = Unit.Point(9D);
            textBox14.Style.TextAlign = HorizontalAlign.Center;
            textBox14.Style.VerticalAlign = VerticalAlign.Middle;
            textBox14.StyleName = "Normal.TableHeader";
            textBox14.Value = "Drop height[cm]";
            // 
            // textBox5
            // 
            textBox5.Name = "textBox5";
            textBox5.Size = new SizeU(Unit.Cm(1.635D), Unit.Cm(0.609D));
            textBox5.Style.BackgroundColor = System.Drawing.Color.FromArgb(192, 255, 192);
            textBox5.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox5.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox5.Style.BorderStyle.Default = BorderType.Solid;
            textBox5.Style.BorderStyle.Left = BorderType.None;
            textBox5.Style.BorderStyle.Right = BorderType.None;
            textBox5.Style.BorderStyle.Top = BorderType.None;
            textBox5.Style.Font.Bold = false;
            textBox5.Style.Font.Name = "Tahoma";
            textBox5.Style.Font.Size = Unit.Point(9D);
            textBox5.Style.TextAlign = HorizontalAlign.Center;
            textBox5.Style.VerticalAlign = VerticalAlign.Middle;
            textBox5.StyleName = "Normal.TableHeader";
            textBox5.Value = "hcg[cm]";
            // 
            // textBox16
            // 
            textBox16.Name = "textBox16";
            textBox16.Size = new SizeU(Unit.Cm(1.483D), Unit.Cm(0.609D));
            textBox16.Style.BackgroundColor = System.Drawing.Color.FromArgb(192, 255, 192);
            textBox16.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox16.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox16.Style.BorderStyle.Default = BorderType.Solid;
            textBox16.Style.BorderStyle.Right = BorderType.Solid;
            textBox16.Style.Font.Bold = false;
            textBox16.Style.Font.Name = "Tahoma";
            textBox16.Style.Font.Size = Unit.Point(9D);
            textBox16.Style.TextAlign = HorizontalAlign.Center;
            textBox16.Style.VerticalAlign = VerticalAlign.Middle;
            textBox16.StyleName = "Normal.TableHeader";
            textBox16.Value = "tc[ms]";
            // 
            // textBox6
            // 
            textBox6.Name = "textBox6";
            textBox6.Size = new SizeU(Unit.Cm(1.255D), Unit.Cm(0.609D));
            textBox6.Style.BackgroundColor = System.Drawing.Color.FromArgb(192, 255, 192);
            textBox6.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox6.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox6.Style.BorderStyle.Default = BorderType.Solid;
            textBox6.Style.BorderStyle.Left = BorderType.None;
            textBox6.Style.BorderStyle.Right = BorderType.None;
            textBox6.Style.BorderStyle.Top = BorderType.None;
            textBox6.Style.Font.Bold = false;
            textBox6.Style.Font.Name = "Tahoma";
            textBox6.Style.Font.Size = Unit.Point(9D);
            textBox6.Style.TextAlign = HorizontalAlign.Center;
            textBox6.Style.VerticalAlign = VerticalAlign.Middle;
            textBox6.StyleName = "Normal.TableHeader";
            textBox6.Value = "tf[ms]";
            // 
            // textBox12
            // 
            textBox12.Name = "textBox12";
            textBox12.Size = new SizeU(Unit.Cm(2.275D), Unit.Cm(0.609D));
            textBox12.Style.BackgroundColor = System.Drawing.Color.FromArgb(192, 255, 192);
            textBox12.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox12.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox12.Style.BorderStyle.Default = BorderType.Solid;
            textBox12.Style.BorderStyle.Right = BorderType.None;
            textBox12.Style.Font.Bold = false;
            textBox12.Style.Font.Name = "Tahoma";
            textBox12.Style.Font.Size = Unit.Point(9D);
            textBox12.Style.TextAlign = HorizontalAlign.Center;
            textBox12.Style.VerticalAlign = VerticalAlign.Middle;
            textBox12.StyleName = "Normal.TableHeader";
            textBox12.Value = "Power[W/kg]";
            // 
            // textBox34
            // 
            textBox34.Name = "textBox34";
            textBox34.Size = new SizeU(Unit.Cm(1.459D), Unit.Cm(0.609D));
            textBox34.Style.BackgroundColor = System.Drawing.Color.FromArgb(192, 255, 192);
            textBox34.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox34.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox34.Style.BorderStyle.Default = BorderType.Solid;
            textBox34.Style.BorderStyle.Right = BorderType.None;
            textBox34.Style.Font.Bold = false;
            textBox34.Style.Font.Name = "Tahoma";
            textBox34.Style.Font.Size = Unit.Point(9D);
            textBox34.Style.TextAlign = HorizontalAlign.Center;
            textBox34.Style.VerticalAlign = VerticalAlign.Middle;
            textBox34.StyleName = "Normal.TableHeader";
            textBox34.Value = "RSI";
            // 
            // textBox1
            // 
            textBox1.Name = "textBox1";
            textBox1.Size = new SizeU(Unit.Cm(2.048D), Unit.Cm(0.609D));
            textBox1.Style.BackgroundColor = System.Drawing.Color.FromArgb(192, 255, 192);
            textBox1.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox1.Style.BorderStyle.Default = BorderType.Solid;
            textBox1.Style.BorderStyle.Right = BorderType.None;
            textBox1.Style.Font.Name = "Tahoma";
            textBox1.Style.Font.Size = Unit.Point(9D);
            textBox1.Style.TextAlign = HorizontalAlign.Center;
            textBox1.Style.VerticalAlign = VerticalAlign.Middle;
            textBox1.StyleName = "Normal.TableHeader";
            textBox1.Value = "pF[N/kg]";
            // 
            // textBox38
            // 
            textBox38.Name = "textBox38";
            textBox38.Size = new SizeU(Unit.Cm(1.552D), Unit.Cm(0.609D));
            textBox38.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox38.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox38.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox38.Style.BorderStyle.Default = BorderType.Solid;
            textBox38.Style.BorderStyle.Left = BorderType.None;
            textBox38.Style.BorderStyle.Right = BorderType.Solid;
            textBox38.Style.BorderStyle.Top = BorderType.None;
            textBox38.Style.Font.Bold = false;
            textBox38.Style.Font.Name = "Tahoma";
            textBox38.Style.Font.Size = Unit.Point(9D);
            textBox38.Style.TextAlign = HorizontalAlign.Center;
            textBox38.Style.VerticalAlign = VerticalAlign.Middle;
            textBox38.StyleName = "Normal.TableHeader";
            textBox38.Value = "Time";
            // 
            // textBox39
            // 
            textBox39.Name = "textBox39";
            textBox39.Size = new SizeU(Unit.Cm(1.955D), Unit.Cm(0.609D));
            textBox39.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox39.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox39.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox39.Style.BorderStyle.Default = BorderType.Solid;
            textBox39.Style.BorderStyle.Left = BorderType.None;
            textBox39.Style.BorderStyle.Right = BorderType.None;
            textBox39.Style.BorderStyle.Top = BorderType.None;
            textBox39.Style.Font.Bold = false;
            textBox39.Style.Font.Name = "Tahoma";
            textBox39.Style.Font.Size = Unit.Point(9D);
            textBox39.Style.TextAlign = HorizontalAlign.Center;
            textBox39.Style.VerticalAlign = VerticalAlign.Middle;
            textBox39.StyleName = "Normal.TableHeader";
            textBox39.Value = "Side";
            // 
            // textBox40
            // 
            textBox40.Name = "textBox40";
            textBox40.Size = new SizeU(Unit.Cm(2.491D), Unit.Cm(0.609D));
            textBox40.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox40.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox40.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox40.Style.BorderStyle.Default = BorderType.Solid;
            textBox40.Style.BorderStyle.Right = BorderType.Solid;
            textBox40.Style.Font.Bold = false;
            textBox40.Style.Font.Name = "Tahoma";
            textBox40.Style.Font.Size = Unit.Point(9D);
            textBox40.Style.TextAlign = HorizontalAlign.Center;
            textBox40.Style.VerticalAlign = VerticalAlign.Middle;
            textBox40.StyleName = "Normal.TableHeader";
            textBox40.Value = "Drop height[cm]";
            // 
            // textBox41
            // 
            textBox41.Name = "textBox41";
            textBox41.Size = new SizeU(Unit.Cm(2.106D), Unit.Cm(0.609D));
            textBox41.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox41.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox41.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox41.Style.BorderStyle.Default = BorderType.Solid;
            textBox41.Style.BorderStyle.Left = BorderType.None;
            textBox41.Style.BorderStyle.Right = BorderType.None;
            textBox41.Style.BorderStyle.Top = BorderType.None;
            textBox41.Style.Font.Bold = false;
            textBox41.Style.Font.Name = "Tahoma";
            textBox41.Style.Font.Size = Unit.Point(9D);
            textBox41.Style.TextAlign = HorizontalAlign.Center;
            textBox41.Style.VerticalAlign = VerticalAlign.Middle;
            textBox41.StyleName = "Normal.TableHeader";
            textBox41.Value = "hcg[cm]";
            // 
            // textBox46
            // 
            textBox46.Name = "textBox46";
            textBox46.Size = new SizeU(Unit.Cm(1.476D), Unit.Cm(0.609D));
            textBox46.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox46.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox46.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox46.Style.BorderStyle.Default = BorderType.Solid;
            textBox46.Style.BorderStyle.Right = BorderType.Solid;
            textBox46.Style.Font.Bold = false;
            textBox46.Style.Font.Name = "Tahoma";
            textBox46.Style.Font.Size = Unit.Point(9D);
            textBox46.Style.TextAlign = HorizontalAlign.Center;
            textBox46.Style.VerticalAlign = VerticalAlign.Middle;
            textBox46.StyleName = "Normal.TableHeader";
            textBox46.Value = "tc[ms]";
            // 
            // textBox47
            // 
            textBox47.Name = "textBox47";
            textBox47.Size = new SizeU(Unit.Cm(1.39D), Unit.Cm(0.609D));
            textBox47.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox47.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox47.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox47.Style.BorderStyle.Default = BorderType.Solid;
            textBox47.Style.BorderStyle.Left = BorderType.None;
            textBox47.Style.BorderStyle.Right = BorderType.None;
            textBox47.Style.BorderStyle.Top = BorderType.None;
            textBox47.Style.Font.Bold = false;
            textBox47.Style.Font.Name = "Tahoma";
            textBox47.Style.Font.Size = Unit.Point(9D);
            textBox47.Style.TextAlign = HorizontalAlign.Center;
            textBox47.Style.VerticalAlign = VerticalAlign.Middle;
            textBox47.StyleName = "Normal.TableHeader";
            textBox47.Value = "tf[ms]";
            // 
            // textBox48
            // 
            textBox48.Name = "textBox48";
            textBox48.Size = new SizeU(Unit.Cm(2.125D), Unit.Cm(0.609D));
            textBox48.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox48.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox48.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox48.Style.BorderStyle.Default = BorderType.Solid;
            textBox48.Style.BorderStyle.Right = BorderType.None;
            textBox48.Style.Font.Bold = false;
            textBox48.Style.Font.Name = "Tahoma";
            textBox48.Style.Font.Size = Unit.Point(9D);
            textBox48.Style.TextAlign = HorizontalAlign.Center;
            textBox48.Style.VerticalAlign = VerticalAlign.Middle;
            textBox48.StyleName = "Normal.TableHeader";
            textBox48.Value = "Power[W/kg]";
            // 
            // textBox49
            // 
            textBox49.Name = "textBox49";
            textBox49.Size = new SizeU(Unit.Cm(1.699D), Unit.Cm(0.609D));
            textBox49.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox49.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox49.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox49.Style.BorderStyle.Default = BorderType.Solid;
            textBox49.Style.BorderStyle.Right = BorderType.None;
            textBox49.Style.Font.Bold = false;
            textBox49.Style.Font.Name = "Tahoma";
            textBox49.Style.Font.Size = Unit.Point(9D);
            textBox49.Style.TextAlign = HorizontalAlign.Center;
            textBox49.Style.VerticalAlign = VerticalAlign.Middle;
            textBox49.StyleName = "Normal.TableHeader";
            textBox49.Value = "RSI";
            // 
            // textBox31
            // 
            textBox31.Name = "textBox31";
            textBox31.Size = new SizeU(Unit.Cm(1.762D), Unit.Cm(0.609D));
            textBox31.Style.BackgroundColor = System.Drawing.Color.FromArgb(223, 248, 255);
            textBox31.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox31.Style.BorderStyle.Default = BorderType.Solid;
            textBox31.Style.BorderStyle.Right = BorderType.None;
            textBox31.Style.Font.Bold = false;
            textBox31.Style.Font.Name = "Tahoma";
            textBox31.Style.Font.Size = Unit.Point(9D);
            textBox31.Style.TextAlign = HorizontalAlign.Center;
            textBox31.Style.VerticalAlign = VerticalAlign.Middle;
            textBox31.StyleName = "Normal.TableHeader";
            textBox31.Value = "pF[N/kg]";
            // 
            // pageHeaderSection1
            // 
            pageHeaderSection1.Bindings.Add(new Binding("Visible", "= IIf(PageNumber<2, True, False)"));
            pageHeaderSection1.Height = Unit.Cm(6.945D);
            pageHeaderSection1.Items.AddRange(new ReportItemBase[] {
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
                textBox45,
                textBox44,
                textBox43,
                textBox42});
            pageHeaderSection1.Name = "pageHeaderSection1";
            pageHeaderSection1.PrintOnLastPage = true;
            pageHeaderSection1.Style.BorderColor.Default = System.Drawing.Color.DimGray;
            pageHeaderSection1.Style.BorderStyle.Bottom = BorderType.Solid;
            pageHeaderSection1.Style.BorderStyle.Top = BorderType.Solid;
            pageHeaderSection1.Style.Color = System.Drawing.Color.DimGray;
            pageHeaderSection1.Style.LineColor = System.Drawing.Color.DimGray;
            // 
            // ConditionLabel
            // 
            ConditionLabel.Location = new PointU(Unit.Cm(5.948D), Unit.Cm(5.931D));
            ConditionLabel.Name = "ConditionLabel";
            ConditionLabel.Size = new SizeU(Unit.Cm(1.668D), Unit.Cm(0.441D));
            ConditionLabel.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            ConditionLabel.Style.Font.Italic = true;
            ConditionLabel.Style.Font.Size = Unit.Point(9D);
            ConditionLabel.Style.VerticalAlign = VerticalAlign.Middle;
            ConditionLabel.Value = "Condition:";
            // 
            // ConditionTextBox
            // 
            ConditionTextBox.Location = new PointU(Unit.Cm(5.948D), Unit.Cm(6.38D));
            ConditionTextBox.Name = "ConditionTextBox";
            ConditionTextBox.Size = new SizeU(Unit.Cm(5.888D), Unit.Cm(0.441D));
            ConditionTextBox.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            ConditionTextBox.Style.Font.Bold = true;
            ConditionTextBox.Value = "= Fields.TestCondition";
            // 
            // TestTypeTextBox
            // 
            TestTypeTextBox.CanShrink = true;
            TestTypeTextBox.Location = new PointU(Unit.Cm(0.073D), Unit.Cm(6.38D));
            TestTypeTextBox.Name = "TestTypeTextBox";
            TestTypeTextBox.Size = new SizeU(Unit.Cm(4.844D), Unit.Cm(0.441D));
            TestTypeTextBox.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            TestTypeTextBox.Style.Font.Bold = true;
            TestTypeTextBox.Value = "= Fields.TestType";
            // 
            // TestTypeLabel
            // 
            TestTypeLabel.Location = new PointU(Unit.Cm(0.073D), Unit.Cm(5.931D));
            TestTypeLabel.Name = "TestTypeLabel";
            TestTypeLabel.Size = new SizeU(Unit.Cm(1.906D), Unit.Cm(0.441D));
            TestTypeLabel.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            TestTypeLabel.Style.Font.Italic = true;
            TestTypeLabel.Style.Font.Size = Unit.Point(9D);
            TestTypeLabel.Style.VerticalAlign = VerticalAlign.Middle;
            TestTypeLabel.Value = "Test Type:";
            // 
            // textBox29
            // 
            textBox29.Location = new PointU(Unit.Cm(0.073D), Unit.Cm(5.428D));
            textBox29.Name = "textBox29";
            textBox29.Size = new SizeU(Unit.Cm(5.003D), Unit.Cm(0.441D));
            textBox29.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox29.Style.Font.Bold = true;
            textBox29.Style.VerticalAlign = VerticalAlign.Top;
            textBox29.Value = "= Fields.PersonName";
            // 
            // NameLabel
            // 
            NameLabel.Location = new PointU(Unit.Cm(0.073D), Unit.Cm(4.978D));
            NameLabel.Name = "NameLabel";
            NameLabel.Size = new SizeU(Unit.Cm(2.012D), Unit.Cm(0.441D));
            NameLabel.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            NameLabel.Style.Font.Italic = true;
            NameLabel.Style.Font.Size = Unit.Point(9D);
            NameLabel.Style.VerticalAlign = VerticalAlign.Middle;
            NameLabel.Value = "Name:";
            // 
            // textBox3
            // 
            textBox3.CanGrow = false;
            textBox3.CanShrink = false;
            textBox3.Location = new PointU(Unit.Cm(2.203D), Unit.Cm(3.761D));
            textBox3.Name = "textBox3";
            textBox3.Size = new SizeU(Unit.Cm(14.592D), Unit.Cm(0.992D));
            textBox3.Style.Color = System.Drawing.Color.FromArgb(64, 64, 64);
            textBox3.Style.Font.Bold = true;
            textBox3.Style.Font.Size = Unit.Point(14D);
            textBox3.Style.TextAlign = HorizontalAlign.Center;
            textBox3.Style.VerticalAlign = VerticalAlign.Middle;
            textBox3.Value = "= IIf(Fields.TestDescription = \"Start a new test definition\", \"\",  Fields.TestDescription) ";
            // 
            // TestLogoPictureBox
            // 
            TestLogoPictureBox.Location = new PointU(Unit.Cm(0.298D), Unit.Cm(3.139D));
            TestLogoPictureBox.MimeType = "";
            TestLogoPictureBox.Name = "TestLogoPictureBox";
            TestLogoPictureBox.Size = new SizeU(Unit.Cm(1.5D), Unit.Cm(1.5D));
            TestLogoPictureBox.Sizing = ImageSizeMode.ScaleProportional;
            TestLogoPictureBox.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            TestLogoPictureBox.Style.BorderStyle.Default = BorderType.None;
            TestLogoPictureBox.Style.TextAlign = HorizontalAlign.Center;
            TestLogoPictureBox.Style.VerticalAlign = VerticalAlign.Middle;
            TestLogoPictureBox.Value = "";
            // 
            // ExerciseTextBox
            // 
            ExerciseTextBox.CanGrow = false;
            ExerciseTextBox.CanShrink = false;
            ExerciseTextBox.Location = new PointU(Unit.Cm(2.203D), Unit.Cm(2.769D));
            ExerciseTextBox.Name = "ExerciseTextBox";
            ExerciseTextBox.Size = new SizeU(Unit.Cm(14.592D), Unit.Cm(0.992D));
            ExerciseTextBox.Style.Color = System.Drawing.Color.FromArgb(64, 64, 64);
            ExerciseTextBox.Style.Font.Bold = true;
            ExerciseTextBox.Style.Font.Size = Unit.Point(22D);
            ExerciseTextBox.Style.TextAlign = HorizontalAlign.Center;
            ExerciseTextBox.Style.VerticalAlign = VerticalAlign.Middle;
            ExerciseTextBox.Value = "= Fields.Exercise";
            // 
            // shape1
            // 
            shape1.Location = new PointU(Unit.Cm(0D), Unit.Cm(2.623D));
            shape1.Name = "shape1";
            shape1.ShapeType = new LineShape(LineDirection.EW);
            shape1.Size = new SizeU(Unit.Cm(16.96D), Unit.Cm(0.132D));
            // 
            // panel1
            // 
            panel1.Items.AddRange(new ReportItemBase[] {
                LogoPictureBox,
                textBox33});
            panel1.Location = new PointU(Unit.Cm(0.079D), Unit.Cm(0.097D));
            panel1.Name = "panel1";
            panel1.Size = new SizeU(Unit.Cm(16.744D), Unit.Cm(2.3D));
            // 
            // LogoPictureBox
            // 
            LogoPictureBox.Docking = DockingStyle.Left;
            LogoPictureBox.Location = new PointU(Unit.Cm(0D), Unit.Cm(0D));
            LogoPictureBox.Name = "LogoPictureBox";
            LogoPictureBox.Size = new SizeU(Unit.Cm(7D), Unit.Cm(2.3D));
            LogoPictureBox.Sizing = ImageSizeMode.ScaleProportional;
            // 
            // textBox33
            // 
            textBox33.Docking = DockingStyle.Left;
            textBox33.Location = new PointU(Unit.Cm(7D), Unit.Cm(0D));
            textBox33.Name = "textBox33";
            textBox33.Size = new SizeU(Unit.Cm(9.516D), Unit.Cm(2.3D));
            textBox33.Style.Color = System.Drawing.Color.Black;
            textBox33.Style.Font.Bold = true;
            textBox33.Style.Font.Size = Unit.Point(14D);
            textBox33.Style.Padding.Left = Unit.Point(6D);
            textBox33.Style.TextAlign = HorizontalAlign.Left;
            textBox33.Style.VerticalAlign = VerticalAlign.Middle;
            textBox33.Value = "=Fields.Organization";
            // 
            // textBox45
            // 
            textBox45.Location = new PointU(Unit.Cm(5.948D), Unit.Cm(4.978D));
            textBox45.Name = "textBox45";
            textBox45.Size = new SizeU(Unit.Cm(2.012D), Unit.Cm(0.441D));
            textBox45.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox45.Style.Font.Italic = true;
            textBox45.Style.Font.Size = Unit.Point(9D);
            textBox45.Style.VerticalAlign = VerticalAlign.Middle;
            textBox45.Value = "PID:";
            // 
            // textBox44
            // 
            textBox44.Location = new PointU(Unit.Cm(8.624D), Unit.Cm(4.978D));
            textBox44.Name = "textBox44";
            textBox44.Size = new SizeU(Unit.Cm(2.012D), Unit.Cm(0.441D));
            textBox44.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox44.Style.Font.Italic = true;
            textBox44.Style.Font.Size = Unit.Point(9D);
            textBox44.Style.VerticalAlign = VerticalAlign.Middle;
            textBox44.Value = "FID:";
            // 
            // textBox43
            // 
            textBox43.Location = new PointU(Unit.Cm(8.624D), Unit.Cm(5.419D));
            textBox43.Name = "textBox43";
            textBox43.Size = new SizeU(Unit.Cm(3.7D), Unit.Cm(0.441D));
            textBox43.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox43.Style.Font.Bold = true;
            textBox43.Value = "= Fields.PersonFid";
            // 
            // textBox42
            // 
            textBox42.Location = new PointU(Unit.Cm(5.948D), Unit.Cm(5.419D));
            textBox42.Name = "textBox42";
            textBox42.Size = new SizeU(Unit.Cm(2.3D), Unit.Cm(0.441D));
            textBox42.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox42.Style.Font.Bold = true;
            textBox42.Value = "= Fields.PersonPid";
            // 
            // detail
            // 
            detail.Height = Unit.Cm(16.76D);
            detail.Items.AddRange(new ReportItemBase[] {
                BothTable,
                LeftParameterPanel,
                RightParameterPanel,
                list4,
                BothHeaderTextBox,
                BothGraph,
                LeftRighHeaderTextBox,
                LeftRightGraph,
                table1});
            detail.Name = "detail";
            // 
            // BothTable
            // 
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.586D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(2.246D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(2.57D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.635D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.483D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.255D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(2.275D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.459D)));
            BothTable.Body.Columns.Add(new TableBodyColumn(Unit.Cm(2.048D)));
            BothTable.Body.Rows.Add(new TableBodyRow(Unit.Cm(0.5D)));
            BothTable.Body.SetCellContent(0, 0, textBox8);
            BothTable.Body.SetCellContent(0, 1, textBox9);
            BothTable.Body.SetCellContent(0, 3, textBox10);
            BothTable.Body.SetCellContent(0, 5, textBox11);
            BothTable.Body.SetCellContent(0, 7, textBox35);
            BothTable.Body.SetCellContent(0, 6, textBox13);
            BothTable.Body.SetCellContent(0, 2, textBox15);
            BothTable.Body.SetCellContent(0, 4, textBox17);
            BothTable.Body.SetCellContent(0, 8, textBox18);
            tableGroup1.ReportItem = textBox2;
            tableGroup2.ReportItem = textBox4;
            tableGroup3.Name = "group2";
            tableGroup3.ReportItem = textBox14;
            tableGroup4.ReportItem = textBox5;
            tableGroup5.Name = "group3";
            tableGroup5.ReportItem = textBox16;
            tableGroup6.ReportItem = textBox6;
            tableGroup7.Name = "group1";
            tableGroup7.ReportItem = textBox12;
            tableGroup8.Name = "group";
            tableGroup8.ReportItem = textBox34;
            tableGroup9.Name = "group4";
            tableGroup9.ReportItem = textBox1;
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
            BothTable.Items.AddRange(new ReportItemBase[] {
                textBox8,
                textBox9,
                textBox15,
                textBox10,
                textBox17,
                textBox11,
                textBox13,
                textBox35,
                textBox2,
                textBox4,
                textBox14,
                textBox5,
                textBox16,
                textBox6,
                textBox12,
                textBox34,
                textBox1,
                textBox18});
            BothTable.Location = new PointU(Unit.Cm(0.2D), Unit.Cm(7.771D));
            BothTable.Name = "BothTable";
            tableGroup10.Groupings.Add(new Grouping(null));
            tableGroup10.Name = "Detail";
            BothTable.RowGroups.Add(tableGroup10);
            BothTable.Size = new SizeU(Unit.Cm(16.557D), Unit.Cm(1.109D));
            BothTable.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            BothTable.Style.BorderStyle.Default = BorderType.Solid;
            BothTable.StyleName = "Normal.TableNormal";
            // 
            // textBox8
            // 
            textBox8.Name = "textBox8";
            textBox8.Size = new SizeU(Unit.Cm(1.586D), Unit.Cm(0.5D));
            textBox8.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox8.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox8.Style.BorderStyle.Left = BorderType.None;
            textBox8.Style.BorderStyle.Right = BorderType.Solid;
            textBox8.Style.BorderStyle.Top = BorderType.None;
            textBox8.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox8.Style.Font.Size = Unit.Point(8D);
            textBox8.Style.TextAlign = HorizontalAlign.Center;
            textBox8.Style.VerticalAlign = VerticalAlign.Middle;
            textBox8.StyleName = "Normal.TableBody";
            textBox8.Value = "=Fields.TimeReport";
            // 
            // textBox9
            // 
            textBox9.Name = "textBox9";
            textBox9.Size = new SizeU(Unit.Cm(2.246D), Unit.Cm(0.5D));
            textBox9.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox9.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox9.Style.BorderStyle.Left = BorderType.None;
            textBox9.Style.BorderStyle.Right = BorderType.Solid;
            textBox9.Style.BorderStyle.Top = BorderType.None;
            textBox9.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox9.Style.Font.Size = Unit.Point(8D);
            textBox9.Style.TextAlign = HorizontalAlign.Center;
            textBox9.Style.VerticalAlign = VerticalAlign.Middle;
            textBox9.StyleName = "Normal.TableBody";
            textBox9.Value = "=Fields.Side";
            // 
            // textBox10
            // 
            textBox10.Name = "textBox10";
            textBox10.Size = new SizeU(Unit.Cm(1.635D), Unit.Cm(0.5D));
            textBox10.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox10.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox10.Style.BorderStyle.Left = BorderType.None;
            textBox10.Style.BorderStyle.Right = BorderType.Solid;
            textBox10.Style.BorderStyle.Top = BorderType.None;
            textBox10.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox10.Style.Font.Size = Unit.Point(8D);
            textBox10.Style.TextAlign = HorizontalAlign.Center;
            textBox10.Style.VerticalAlign = VerticalAlign.Middle;
            textBox10.StyleName = "Normal.TableBody";
            textBox10.Value = "=Fields.Height";
            // 
            // textBox11
            // 
            textBox11.Name = "textBox11";
            textBox11.Size = new SizeU(Unit.Cm(1.255D), Unit.Cm(0.5D));
            textBox11.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox11.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox11.Style.BorderStyle.Left = BorderType.None;
            textBox11.Style.BorderStyle.Right = BorderType.Solid;
            textBox11.Style.BorderStyle.Top = BorderType.None;
            textBox11.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox11.Style.Font.Size = Unit.Point(8D);
            textBox11.Style.TextAlign = HorizontalAlign.Center;
            textBox11.Style.VerticalAlign = VerticalAlign.Middle;
            textBox11.StyleName = "Normal.TableBody";
            textBox11.Value = "=Fields.Tf";
            // 
            // textBox35
            // 
            textBox35.Name = "textBox35";
            textBox35.Size = new SizeU(Unit.Cm(1.459D), Unit.Cm(0.5D));
            textBox35.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox35.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox35.Style.BorderStyle.Right = BorderType.Solid;
            textBox35.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox35.Style.Font.Size = Unit.Point(8D);
            textBox35.Style.TextAlign = HorizontalAlign.Center;
            textBox35.Style.VerticalAlign = VerticalAlign.Middle;
            textBox35.StyleName = "Normal.TableBody";
            textBox35.Value = "=Fields.Rsi";
            // 
            // textBox13
            // 
            textBox13.Name = "textBox13";
            textBox13.Size = new SizeU(Unit.Cm(2.275D), Unit.Cm(0.5D));
            textBox13.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox13.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox13.Style.BorderStyle.Right = BorderType.Solid;
            textBox13.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox13.Style.Font.Size = Unit.Point(8D);
            textBox13.Style.TextAlign = HorizontalAlign.Center;
            textBox13.Style.VerticalAlign = VerticalAlign.Middle;
            textBox13.StyleName = "Normal.TableBody";
            textBox13.Value = "=Fields.PowerWkg";
            // 
            // textBox15
            // 
            textBox15.Name = "textBox15";
            textBox15.Size = new SizeU(Unit.Cm(2.57D), Unit.Cm(0.5D));
            textBox15.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox15.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox15.Style.BorderStyle.Right = BorderType.Solid;
            textBox15.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox15.Style.Font.Size = Unit.Point(8D);
            textBox15.Style.TextAlign = HorizontalAlign.Center;
            textBox15.Style.VerticalAlign = VerticalAlign.Middle;
            textBox15.StyleName = "Normal.TableBody";
            textBox15.Value = "=Fields.DropHeight";
            // 
            // textBox17
            // 
            textBox17.Name = "textBox17";
            textBox17.Size = new SizeU(Unit.Cm(1.483D), Unit.Cm(0.5D));
            textBox17.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox17.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox17.Style.BorderStyle.Right = BorderType.Solid;
            textBox17.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox17.Style.Font.Size = Unit.Point(8D);
            textBox17.Style.TextAlign = HorizontalAlign.Center;
            textBox17.Style.VerticalAlign = VerticalAlign.Middle;
            textBox17.StyleName = "Normal.TableBody";
            textBox17.Value = "=Fields.Tc";
            // 
            // BothTableDataSource
            // 
            BothTableDataSource.DataMember = "GetJumpTableData";
            BothTableDataSource.DataSource = typeof(ReportsData);
            BothTableDataSource.Name = "BothTableDataSource";
            // 
            // LeftParameterPanel
            // 
            LeftParameterPanel.Items.AddRange(new ReportItemBase[] {
                list1});
            LeftParameterPanel.Location = new PointU(Unit.Cm(0.2D), Unit.Cm(0.2D));
            LeftParameterPanel.Name = "LeftParameterPanel";
            LeftParameterPanel.Size = new SizeU(Unit.Cm(8.286D), Unit.Cm(0.741D));
            LeftParameterPanel.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            LeftParameterPanel.Style.BorderStyle.Default = BorderType.Solid;
            LeftParameterPanel.Style.BorderWidth.Right = Unit.Point(0D);
            // 
            // list1
            // 
            list1.Body.Columns.Add(new TableBodyColumn(Unit.Cm(7.9D)));
            list1.Body.Rows.Add(new TableBodyRow(Unit.Cm(0.553D)));
            list1.Body.SetCellContent(0, 0, panel6);
            tableGroup11.Name = "ColumnGroup";
            list1.ColumnGroups.Add(tableGroup11);
            list1.DataSource = LeftParametersDataSource;
            list1.Items.AddRange(new ReportItemBase[] {
                panel6});
            list1.Location = new PointU(Unit.Cm(0.1D), Unit.Cm(0.097D));
            list1.Name = "list1";
            tableGroup12.Groupings.Add(new Grouping(null));
            tableGroup12.Name = "DetailGroup";
            list1.RowGroups.Add(tableGroup12);
            list1.Size = new SizeU(Unit.Pixel(298.58D), Unit.Pixel(20.9D));
            // 
            // panel6
            // 
            panel6.Items.AddRange(new ReportItemBase[] {
                textBox130,
                textBox131});
            panel6.Name = "panel6";
            panel6.Size = new SizeU(Unit.Cm(7.9D), Unit.Cm(0.553D));
            // 
            // textBox130
            // 
            textBox130.Location = new PointU(Unit.Cm(0.047D), Unit.Cm(0.046D));
            textBox130.Name = "textBox130";
            textBox130.Size = new SizeU(Unit.Cm(3D), Unit.Cm(0.459D));
            textBox130.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox130.Style.Font.Italic = true;
            textBox130.Style.Font.Size = Unit.Point(9D);
            textBox130.Style.VerticalAlign = VerticalAlign.Middle;
            textBox130.Value = "= Format(\"{0:0}:\",Fields.Parameter)";
            // 
            // textBox131
            // 
            textBox131.Location = new PointU(Unit.Cm(3.047D), Unit.Cm(0.046D));
            textBox131.Name = "textBox131";
            textBox131.Size = new SizeU(Unit.Cm(4.795D), Unit.Cm(0.459D));
            textBox131.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox131.Style.Font.Bold = true;
            textBox131.Style.VerticalAlign = VerticalAlign.Middle;
            textBox131.Style.Visible = true;
            textBox131.Value = "= Fields.ParameterValue";
            // 
            // LeftParametersDataSource
            // 
            LeftParametersDataSource.DataMember = "GetTestParameters";
            LeftParametersDataSource.DataSource = typeof(ReportsData);
            LeftParametersDataSource.Name = "LeftParametersDataSource";
            // 
            // RightParameterPanel
            // 
            RightParameterPanel.Items.AddRange(new ReportItemBase[] {
                list2});
            RightParameterPanel.Location = new PointU(Unit.Cm(8.486D), Unit.Cm(0.2D));
            RightParameterPanel.Name = "RightParameterPanel";
            RightParameterPanel.Size = new SizeU(Unit.Cm(8.27D), Unit.Cm(0.741D));
            RightParameterPanel.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            RightParameterPanel.Style.BorderStyle.Default = BorderType.Solid;
            RightParameterPanel.Style.BorderWidth.Right = Unit.Point(1D);
            // 
            // list2
            // 
            list2.Body.Columns.Add(new TableBodyColumn(Unit.Cm(7.9D)));
            list2.Body.Rows.Add(new TableBodyRow(Unit.Cm(0.553D)));
            list2.Body.SetCellContent(0, 0, panel4);
            tableGroup13.Name = "ColumnGroup";
            list2.ColumnGroups.Add(tableGroup13);
            list2.DataSource = RightParametersDataSource;
            list2.Items.AddRange(new ReportItemBase[] {
                panel4});
            list2.Location = new PointU(Unit.Cm(0.269D), Unit.Cm(0.097D));
            list2.Name = "list2";
            tableGroup14.Groupings.Add(new Grouping(null));
            tableGroup14.Name = "DetailGroup";
            list2.RowGroups.Add(tableGroup14);
            list2.Size = new SizeU(Unit.Pixel(298.58D), Unit.Cm(0.553D));
            // 
            // panel4
            // 
            panel4.Items.AddRange(new ReportItemBase[] {
                textBox128,
                textBox129});
            panel4.Name = "panel4";
            panel4.Size = new SizeU(Unit.Cm(7.9D), Unit.Cm(0.553D));
            // 
            // textBox128
            // 
            textBox128.Location = new PointU(Unit.Cm(0.053D), Unit.Cm(0.048D));
            textBox128.Name = "textBox128";
            textBox128.Size = new SizeU(Unit.Cm(3D), Unit.Cm(0.459D));
            textBox128.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox128.Style.Font.Italic = true;
            textBox128.Style.Font.Size = Unit.Point(9D);
            textBox128.Style.VerticalAlign = VerticalAlign.Middle;
            textBox128.Value = "= IIf(StringCompare(Fields.Parameter,\"\") = 0, \"\", Format(\"{0:0}:\", Fields.Parameter))";
            // 
            // textBox129
            // 
            textBox129.Location = new PointU(Unit.Cm(3.054D), Unit.Cm(0.048D));
            textBox129.Name = "textBox129";
            textBox129.Size = new SizeU(Unit.Cm(4.795D), Unit.Cm(0.459D));
            textBox129.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox129.Style.Font.Bold = true;
            textBox129.Style.VerticalAlign = VerticalAlign.Middle;
            textBox129.Style.Visible = true;
            textBox129.Value = "= Fields.ParameterValue";
            // 
            // RightParametersDataSource
            // 
            RightParametersDataSource.DataMember = "GetTestParameters";
            RightParametersDataSource.DataSource = typeof(ReportsData);
            RightParametersDataSource.Name = "RightParametersDataSource";
            // 
            // list4
            // 
            list4.Bindings.Add(new Binding("Visible", "= IIf(Fields.NoComment = True, False, True)"));
            list4.Body.Columns.Add(new TableBodyColumn(Unit.Pixel(625.74D)));
            list4.Body.Rows.Add(new TableBodyRow(Unit.Cm(0.682D)));
            list4.Body.SetCellContent(0, 0, panel5);
            tableGroup15.Name = "ColumnGroup";
            list4.ColumnGroups.Add(tableGroup15);
            list4.DataSource = ParametersDataSource;
            list4.Items.AddRange(new ReportItemBase[] {
                panel5});
            list4.Location = new PointU(Unit.Cm(0.2D), Unit.Cm(0.941D));
            list4.Name = "list4";
            tableGroup16.Groupings.Add(new Grouping(null));
            tableGroup16.Name = "DetailGroup";
            list4.RowGroups.Add(tableGroup16);
            list4.Size = new SizeU(Unit.Cm(16.556D), Unit.Cm(0.682D));
            // 
            // panel5
            // 
            panel5.Items.AddRange(new ReportItemBase[] {
                textBox132,
                textBox133});
            panel5.Name = "panel5";
            panel5.Size = new SizeU(Unit.Pixel(625.75D), Unit.Cm(0.682D));
            panel5.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            panel5.Style.BorderStyle.Default = BorderType.Solid;
            // 
            // textBox132
            // 
            textBox132.Bindings.Add(new Binding("Visible", "= IIf(StringCompare(Fields.Parameter, \"NoComment\") = 0, false, true)"));
            textBox132.Location = new PointU(Unit.Cm(2.144D), Unit.Cm(0.115D));
            textBox132.Name = "textBox132";
            textBox132.Size = new SizeU(Unit.Cm(14.261D), Unit.Cm(0.459D));
            textBox132.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox132.Style.Font.Bold = true;
            textBox132.Style.VerticalAlign = VerticalAlign.Middle;
            textBox132.Style.Visible = true;
            textBox132.Value = "= Fields.ParameterValue";
            // 
            // textBox133
            // 
            textBox133.Bindings.Add(new Binding("Visible", "= IIf(StringCompare(Fields.Parameter, \"NoComment\") = 0, false, true)"));
            textBox133.Location = new PointU(Unit.Cm(0.147D), Unit.Cm(0.115D));
            textBox133.Name = "textBox133";
            textBox133.Size = new SizeU(Unit.Cm(1.996D), Unit.Cm(0.459D));
            textBox133.Style.Color = System.Drawing.Color.FromArgb(79, 79, 79);
            textBox133.Style.Font.Italic = true;
            textBox133.Style.Font.Size = Unit.Point(9D);
            textBox133.Style.VerticalAlign = VerticalAlign.Middle;
            textBox133.Value = "= Format(\"{0:0}:\",Fields.Parameter)";
            // 
            // ParametersDataSource
            // 
            ParametersDataSource.DataMember = "GetTestParameters";
            ParametersDataSource.DataSource = typeof(ReportsData);
            ParametersDataSource.Name = "ParametersDataSource";
            // 
            // BothHeaderTextBox
            // 
            BothHeaderTextBox.Location = new PointU(Unit.Cm(7.218D), Unit.Cm(1.918D));
            BothHeaderTextBox.Name = "BothHeaderTextBox";
            BothHeaderTextBox.Size = new SizeU(Unit.Cm(3D), Unit.Cm(0.6D));
            BothHeaderTextBox.Style.Font.Bold = true;
            BothHeaderTextBox.Style.Font.Name = "Arial";
            BothHeaderTextBox.Style.Font.Size = Unit.Point(16D);
            BothHeaderTextBox.Style.TextAlign = HorizontalAlign.Center;
            BothHeaderTextBox.Style.VerticalAlign = VerticalAlign.Middle;
            BothHeaderTextBox.Value = "Bilateral";
            // 
            // BothGraph
            // 
            graphGroup1.Groupings.Add(new Grouping("=Fields.Time"));
            graphGroup1.Name = "graphGroup";
            graphGroup1.Sortings.Add(new Sorting("=Fields.Time", SortDirection.Asc));
            BothGraph.CategoryGroups.Add(graphGroup1);
            BothGraph.CoordinateSystems.Add(cartesianCoordinateSystem1);
            BothGraph.DataSource = BothGraphDataSource;
            BothGraph.Legend.Style.LineColor = System.Drawing.Color.LightGray;
            BothGraph.Legend.Style.LineWidth = Unit.Cm(0D);
            BothGraph.Location = new PointU(Unit.Cm(0.2D), Unit.Cm(2.629D));
            BothGraph.Name = "BothGraph";
            BothGraph.PlotAreaStyle.LineColor = System.Drawing.Color.LightGray;
            BothGraph.PlotAreaStyle.LineWidth = Unit.Cm(0D);
            BothGraph.Series.Add(bothSeries);
            BothGraph.Series.Add(bLeftSeries);
            BothGraph.Series.Add(bRightSeries);
            BothGraph.SeriesGroups.Add(graphGroup2);
            BothGraph.Size = new SizeU(Unit.Cm(16.556D), Unit.Cm(5D));
            BothGraph.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            BothGraph.Style.BorderStyle.Default = BorderType.Solid;
            BothGraph.Style.Padding.Bottom = Unit.Pixel(3D);
            BothGraph.Style.Padding.Left = Unit.Pixel(3D);
            BothGraph.Style.Padding.Right = Unit.Pixel(3D);
            BothGraph.Style.Padding.Top = Unit.Pixel(3D);
            // 
            // cartesianCoordinateSystem1
            // 
            cartesianCoordinateSystem1.Name = "cartesianCoordinateSystem1";
            cartesianCoordinateSystem1.XAxis = graphAxis1;
            cartesianCoordinateSystem1.YAxis = graphAxis3;
            // 
            // graphAxis1
            // 
            graphAxis1.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis1.MajorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis1.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis1.MinorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis1.MinorGridLineStyle.Visible = false;
            graphAxis1.Name = "GraphAxis1";
            numericalScaleCrossAxisPosition1.Position = GraphScaleCrossAxisPosition.Specific;
            numericalScaleCrossAxisPosition1.Value = 0D;
            numericalScale1.CrossAxisPositions.Add(numericalScaleCrossAxisPosition1);
            graphAxis1.Scale = numericalScale1;
            graphAxis1.Style.Font.Size = Unit.Point(8D);
            graphAxis1.Title = "Time [sec]";
            graphAxis1.TitlePlacement = GraphAxisTitlePlacement.Centered;
            // 
            // graphAxis3
            // 
            graphAxis3.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis3.MajorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis3.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis3.MinorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis3.MinorGridLineStyle.Visible = false;
            graphAxis3.Name = "GraphAxis2";
            graphAxis3.Scale = numericalScale2;
            graphAxis3.Style.Font.Size = Unit.Point(8D);
            graphAxis3.Title = "Force [N]";
            graphAxis3.TitlePlacement = GraphAxisTitlePlacement.Centered;
            // 
            // BothGraphDataSource
            // 
            BothGraphDataSource.DataMember = "GetJumpTestGraphData";
            BothGraphDataSource.DataSource = typeof(ReportsData);
            BothGraphDataSource.Name = "BothGraphDataSource";
            // 
            // bothSeries
            // 
            bothSeries.CategoryGroup = graphGroup1;
            bothSeries.CoordinateSystem = cartesianCoordinateSystem1;
            bothSeries.DataPointStyle.Visible = false;
            bothSeries.LegendItem.Value = "Both";
            bothSeries.LineStyle.LineColor = System.Drawing.Color.LimeGreen;
            bothSeries.LineStyle.LineWidth = Unit.Pixel(1D);
            bothSeries.MarkerMaxSize = Unit.Pixel(50D);
            bothSeries.MarkerMinSize = Unit.Pixel(5D);
            bothSeries.MarkerSize = Unit.Pixel(5D);
            bothSeries.MissingValuesLineStyle.LineWidth = Unit.Pixel(1D);
            bothSeries.Name = "bothSeries";
            graphGroup2.Name = "graphGroup1";
            bothSeries.SeriesGroup = graphGroup2;
            bothSeries.Size = null;
            bothSeries.X = "=Fields.Time";
            bothSeries.Y = "=Fields.BothData";
            // 
            // bLeftSeries
            // 
            bLeftSeries.CategoryGroup = graphGroup1;
            bLeftSeries.CoordinateSystem = cartesianCoordinateSystem1;
            bLeftSeries.DataPointStyle.Visible = false;
            bLeftSeries.LegendItem.Value = "Left";
            bLeftSeries.LineStyle.LineColor = System.Drawing.Color.Red;
            bLeftSeries.LineStyle.LineWidth = Unit.Pixel(1D);
            bLeftSeries.MarkerMaxSize = Unit.Pixel(50D);
            bLeftSeries.MarkerMinSize = Unit.Pixel(5D);
            bLeftSeries.MarkerSize = Unit.Pixel(5D);
            bLeftSeries.MissingValuesLineStyle.LineWidth = Unit.Pixel(1D);
            bLeftSeries.Name = "bLeftSeries";
            bLeftSeries.SeriesGroup = graphGroup2;
            bLeftSeries.Size = null;
            bLeftSeries.X = "=Fields.Time";
            bLeftSeries.Y = "=Fields.LeftData";
            // 
            // bRightSeries
            // 
            bRightSeries.CategoryGroup = graphGroup1;
            bRightSeries.CoordinateSystem = cartesianCoordinateSystem1;
            bRightSeries.DataPointStyle.Visible = false;
            bRightSeries.LegendItem.Value = "Right";
            bRightSeries.LineStyle.LineColor = System.Drawing.Color.DeepSkyBlue;
            bRightSeries.LineStyle.LineWidth = Unit.Pixel(1D);
            bRightSeries.MarkerMaxSize = Unit.Pixel(50D);
            bRightSeries.MarkerMinSize = Unit.Pixel(5D);
            bRightSeries.MarkerSize = Unit.Pixel(5D);
            bRightSeries.MissingValuesLineStyle.LineWidth = Unit.Pixel(1D);
            bRightSeries.Name = "bRightSeries";
            bRightSeries.SeriesGroup = graphGroup2;
            bRightSeries.Size = null;
            bRightSeries.X = "=Fields.Time";
            bRightSeries.Y = "=Fields.RightData";
            // 
            // LeftRighHeaderTextBox
            // 
            LeftRighHeaderTextBox.Location = new PointU(Unit.Cm(7.218D), Unit.Cm(9.628D));
            LeftRighHeaderTextBox.Name = "LeftRighHeaderTextBox";
            LeftRighHeaderTextBox.Size = new SizeU(Unit.Cm(3D), Unit.Cm(0.6D));
            LeftRighHeaderTextBox.Style.Font.Bold = true;
            LeftRighHeaderTextBox.Style.Font.Name = "Arial";
            LeftRighHeaderTextBox.Style.Font.Size = Unit.Point(16D);
            LeftRighHeaderTextBox.Style.TextAlign = HorizontalAlign.Center;
            LeftRighHeaderTextBox.Style.VerticalAlign = VerticalAlign.Middle;
            LeftRighHeaderTextBox.Value = "Unilateral";
            // 
            // LeftRightGraph
            // 
            graphGroup3.Groupings.Add(new Grouping("=Fields.Time"));
            graphGroup3.Name = "graphGroup2";
            graphGroup3.Sortings.Add(new Sorting("=Fields.Time", SortDirection.Asc));
            LeftRightGraph.CategoryGroups.Add(graphGroup3);
            LeftRightGraph.CoordinateSystems.Add(cartesianCoordinateSystem2);
            LeftRightGraph.DataSource = LeftRightGraphDataSource;
            LeftRightGraph.Legend.Style.LineColor = System.Drawing.Color.LightGray;
            LeftRightGraph.Legend.Style.LineWidth = Unit.Cm(0D);
            LeftRightGraph.Location = new PointU(Unit.Cm(0.2D), Unit.Cm(10.365D));
            LeftRightGraph.Name = "LeftRightGraph";
            LeftRightGraph.PlotAreaStyle.LineColor = System.Drawing.Color.LightGray;
            LeftRightGraph.PlotAreaStyle.LineWidth = Unit.Cm(0D);
            LeftRightGraph.Series.Add(leftSeries);
            LeftRightGraph.Series.Add(rightSeries);
            LeftRightGraph.SeriesGroups.Add(graphGroup4);
            LeftRightGraph.Size = new SizeU(Unit.Cm(16.556D), Unit.Cm(5D));
            LeftRightGraph.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            LeftRightGraph.Style.BorderStyle.Default = BorderType.Solid;
            LeftRightGraph.Style.Padding.Bottom = Unit.Pixel(3D);
            LeftRightGraph.Style.Padding.Left = Unit.Pixel(3D);
            LeftRightGraph.Style.Padding.Right = Unit.Pixel(3D);
            LeftRightGraph.Style.Padding.Top = Unit.Pixel(3D);
            // 
            // cartesianCoordinateSystem2
            // 
            cartesianCoordinateSystem2.Name = "cartesianCoordinateSystem2";
            cartesianCoordinateSystem2.XAxis = graphAxis5;
            cartesianCoordinateSystem2.YAxis = graphAxis7;
            // 
            // graphAxis5
            // 
            graphAxis5.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis5.MajorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis5.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis5.MinorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis5.MinorGridLineStyle.Visible = false;
            graphAxis5.Name = "GraphAxis1";
            numericalScaleCrossAxisPosition2.Position = GraphScaleCrossAxisPosition.Specific;
            numericalScaleCrossAxisPosition2.Value = 0D;
            numericalScale3.CrossAxisPositions.Add(numericalScaleCrossAxisPosition2);
            graphAxis5.Scale = numericalScale3;
            graphAxis5.Style.Font.Size = Unit.Point(8D);
            graphAxis5.Title = "Time [sec]";
            // 
            // graphAxis7
            // 
            graphAxis7.MajorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis7.MajorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis7.MinorGridLineStyle.LineColor = System.Drawing.Color.LightGray;
            graphAxis7.MinorGridLineStyle.LineWidth = Unit.Pixel(1D);
            graphAxis7.MinorGridLineStyle.Visible = false;
            graphAxis7.Name = "GraphAxis2";
            graphAxis7.Scale = numericalScale4;
            graphAxis7.Style.Font.Size = Unit.Point(8D);
            graphAxis7.Title = "Force [N]";
            // 
            // LeftRightGraphDataSource
            // 
            LeftRightGraphDataSource.DataMember = "GetJumpTestGraphData";
            LeftRightGraphDataSource.DataSource = typeof(ReportsData);
            LeftRightGraphDataSource.Name = "LeftRightGraphDataSource";
            // 
            // leftSeries
            // 
            leftSeries.CategoryGroup = graphGroup3;
            leftSeries.CoordinateSystem = cartesianCoordinateSystem2;
            leftSeries.DataPointStyle.Visible = false;
            leftSeries.LegendItem.Value = "Left";
            leftSeries.LineStyle.LineColor = System.Drawing.Color.Red;
            leftSeries.LineStyle.LineWidth = Unit.Pixel(1D);
            leftSeries.MarkerMaxSize = Unit.Pixel(50D);
            leftSeries.MarkerMinSize = Unit.Pixel(5D);
            leftSeries.MarkerSize = Unit.Pixel(5D);
            leftSeries.MissingValuesLineStyle.LineWidth = Unit.Pixel(1D);
            leftSeries.Name = "leftSeries";
            graphGroup4.Name = "graphGroup3";
            leftSeries.SeriesGroup = graphGroup4;
            leftSeries.Size = null;
            leftSeries.X = "=Fields.Time";
            leftSeries.Y = "=Fields.LeftData";
            // 
            // rightSeries
            // 
            rightSeries.CategoryGroup = graphGroup3;
            rightSeries.CoordinateSystem = cartesianCoordinateSystem2;
            rightSeries.DataPointStyle.Visible = false;
            rightSeries.LegendItem.Value = "Right";
            rightSeries.LineStyle.LineColor = System.Drawing.Color.DeepSkyBlue;
            rightSeries.LineStyle.LineWidth = Unit.Pixel(1D);
            rightSeries.MarkerMaxSize = Unit.Pixel(50D);
            rightSeries.MarkerMinSize = Unit.Pixel(5D);
            rightSeries.MarkerSize = Unit.Pixel(5D);
            rightSeries.MissingValuesLineStyle.LineWidth = Unit.Pixel(1D);
            rightSeries.Name = "rightSeries";
            rightSeries.SeriesGroup = graphGroup4;
            rightSeries.Size = null;
            rightSeries.X = "=Fields.Time";
            rightSeries.Y = "=Fields.RightData";
            // 
            // table1
            // 
            table1.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.552D)));
            table1.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.955D)));
            table1.Body.Columns.Add(new TableBodyColumn(Unit.Cm(2.491D)));
            table1.Body.Columns.Add(new TableBodyColumn(Unit.Cm(2.106D)));
            table1.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.476D)));
            table1.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.39D)));
            table1.Body.Columns.Add(new TableBodyColumn(Unit.Cm(2.125D)));
            table1.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.699D)));
            table1.Body.Columns.Add(new TableBodyColumn(Unit.Cm(1.762D)));
            table1.Body.Rows.Add(new TableBodyRow(Unit.Cm(0.5D)));
            table1.Body.SetCellContent(0, 0, textBox20);
            table1.Body.SetCellContent(0, 1, textBox23);
            table1.Body.SetCellContent(0, 3, textBox24);
            table1.Body.SetCellContent(0, 5, textBox25);
            table1.Body.SetCellContent(0, 7, textBox26);
            table1.Body.SetCellContent(0, 6, textBox27);
            table1.Body.SetCellContent(0, 2, textBox28);
            table1.Body.SetCellContent(0, 4, textBox30);
            table1.Body.SetCellContent(0, 8, textBox7);
            tableGroup17.ReportItem = textBox38;
            tableGroup18.ReportItem = textBox39;
            tableGroup19.Name = "group2";
            tableGroup19.ReportItem = textBox40;
            tableGroup20.ReportItem = textBox41;
            tableGroup21.Name = "group3";
            tableGroup21.ReportItem = textBox46;
            tableGroup22.ReportItem = textBox47;
            tableGroup23.Name = "group1";
            tableGroup23.ReportItem = textBox48;
            tableGroup24.Name = "group";
            tableGroup24.ReportItem = textBox49;
            tableGroup25.Name = "group7";
            tableGroup25.ReportItem = textBox31;
            table1.ColumnGroups.Add(tableGroup17);
            table1.ColumnGroups.Add(tableGroup18);
            table1.ColumnGroups.Add(tableGroup19);
            table1.ColumnGroups.Add(tableGroup20);
            table1.ColumnGroups.Add(tableGroup21);
            table1.ColumnGroups.Add(tableGroup22);
            table1.ColumnGroups.Add(tableGroup23);
            table1.ColumnGroups.Add(tableGroup24);
            table1.ColumnGroups.Add(tableGroup25);
            table1.DataSource = LeftRightTableDataSource;
            table1.Items.AddRange(new ReportItemBase[] {
                textBox20,
                textBox23,
                textBox28,
                textBox24,
                textBox30,
                textBox25,
                textBox27,
                textBox26,
                textBox38,
                textBox39,
                textBox40,
                textBox41,
                textBox46,
                textBox47,
                textBox48,
                textBox49,
                textBox31,
                textBox7});
            table1.Location = new PointU(Unit.Cm(0.2D), Unit.Cm(15.524D));
            table1.Name = "table1";
            tableGroup26.Groupings.Add(new Grouping(null));
            tableGroup26.Name = "Detail";
            table1.RowGroups.Add(tableGroup26);
            table1.Size = new SizeU(Unit.Cm(16.556D), Unit.Cm(1.109D));
            table1.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            table1.Style.BorderStyle.Default = BorderType.Solid;
            table1.StyleName = "Normal.TableNormal";
            // 
            // textBox20
            // 
            textBox20.Name = "textBox20";
            textBox20.Size = new SizeU(Unit.Cm(1.552D), Unit.Cm(0.5D));
            textBox20.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox20.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox20.Style.BorderStyle.Left = BorderType.None;
            textBox20.Style.BorderStyle.Right = BorderType.Solid;
            textBox20.Style.BorderStyle.Top = BorderType.None;
            textBox20.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox20.Style.Font.Size = Unit.Point(8D);
            textBox20.Style.TextAlign = HorizontalAlign.Center;
            textBox20.Style.VerticalAlign = VerticalAlign.Middle;
            textBox20.StyleName = "Normal.TableBody";
            textBox20.Value = "=Fields.TimeReport";
            // 
            // textBox23
            // 
            textBox23.Name = "textBox23";
            textBox23.Size = new SizeU(Unit.Cm(1.955D), Unit.Cm(0.5D));
            textBox23.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox23.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox23.Style.BorderStyle.Left = BorderType.None;
            textBox23.Style.BorderStyle.Right = BorderType.Solid;
            textBox23.Style.BorderStyle.Top = BorderType.None;
            textBox23.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox23.Style.Font.Size = Unit.Point(8D);
            textBox23.Style.TextAlign = HorizontalAlign.Center;
            textBox23.Style.VerticalAlign = VerticalAlign.Middle;
            textBox23.StyleName = "Normal.TableBody";
            textBox23.Value = "=Fields.Side";
            // 
            // textBox24
            // 
            textBox24.Name = "textBox24";
            textBox24.Size = new SizeU(Unit.Cm(2.106D), Unit.Cm(0.5D));
            textBox24.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox24.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox24.Style.BorderStyle.Left = BorderType.None;
            textBox24.Style.BorderStyle.Right = BorderType.Solid;
            textBox24.Style.BorderStyle.Top = BorderType.None;
            textBox24.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox24.Style.Font.Size = Unit.Point(8D);
            textBox24.Style.TextAlign = HorizontalAlign.Center;
            textBox24.Style.VerticalAlign = VerticalAlign.Middle;
            textBox24.StyleName = "Normal.TableBody";
            textBox24.Value = "=Fields.Height";
            // 
            // textBox25
            // 
            textBox25.Name = "textBox25";
            textBox25.Size = new SizeU(Unit.Cm(1.39D), Unit.Cm(0.5D));
            textBox25.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox25.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox25.Style.BorderStyle.Left = BorderType.None;
            textBox25.Style.BorderStyle.Right = BorderType.Solid;
            textBox25.Style.BorderStyle.Top = BorderType.None;
            textBox25.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox25.Style.Font.Size = Unit.Point(8D);
            textBox25.Style.TextAlign = HorizontalAlign.Center;
            textBox25.Style.VerticalAlign = VerticalAlign.Middle;
            textBox25.StyleName = "Normal.TableBody";
            textBox25.Value = "=Fields.Tf";
            // 
            // textBox26
            // 
            textBox26.Name = "textBox26";
            textBox26.Size = new SizeU(Unit.Cm(1.699D), Unit.Cm(0.5D));
            textBox26.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox26.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox26.Style.BorderStyle.Right = BorderType.Solid;
            textBox26.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox26.Style.Font.Size = Unit.Point(8D);
            textBox26.Style.TextAlign = HorizontalAlign.Center;
            textBox26.Style.VerticalAlign = VerticalAlign.Middle;
            textBox26.StyleName = "Normal.TableBody";
            textBox26.Value = "=Fields.Rsi";
            // 
            // textBox27
            // 
            textBox27.Name = "textBox27";
            textBox27.Size = new SizeU(Unit.Cm(2.125D), Unit.Cm(0.5D));
            textBox27.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox27.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox27.Style.BorderStyle.Right = BorderType.Solid;
            textBox27.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox27.Style.Font.Size = Unit.Point(8D);
            textBox27.Style.TextAlign = HorizontalAlign.Center;
            textBox27.Style.VerticalAlign = VerticalAlign.Middle;
            textBox27.StyleName = "Normal.TableBody";
            textBox27.Value = "=Fields.PowerWkg";
            // 
            // textBox28
            // 
            textBox28.Name = "textBox28";
            textBox28.Size = new SizeU(Unit.Cm(2.491D), Unit.Cm(0.5D));
            textBox28.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox28.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox28.Style.BorderStyle.Right = BorderType.Solid;
            textBox28.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox28.Style.Font.Size = Unit.Point(8D);
            textBox28.Style.TextAlign = HorizontalAlign.Center;
            textBox28.Style.VerticalAlign = VerticalAlign.Middle;
            textBox28.StyleName = "Normal.TableBody";
            textBox28.Value = "=Fields.DropHeight";
            // 
            // textBox30
            // 
            textBox30.Name = "textBox30";
            textBox30.Size = new SizeU(Unit.Cm(1.476D), Unit.Cm(0.5D));
            textBox30.Style.BorderColor.Default = System.Drawing.Color.LightBlue;
            textBox30.Style.BorderStyle.Bottom = BorderType.Solid;
            textBox30.Style.BorderStyle.Right = BorderType.Solid;
            textBox30.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox30.Style.Font.Size = Unit.Point(8D);
            textBox30.Style.TextAlign = HorizontalAlign.Center;
            textBox30.Style.VerticalAlign = VerticalAlign.Middle;
            textBox30.StyleName = "Normal.TableBody";
            textBox30.Value = "=Fields.Tc";
            // 
            // LeftRightTableDataSource
            // 
            LeftRightTableDataSource.DataMember = "GetJumpTableData";
            LeftRightTableDataSource.DataSource = typeof(ReportsData);
            LeftRightTableDataSource.Name = "LeftRightTableDataSource";
            // 
            // pageFooterSection1
            // 
            pageFooterSection1.Height = Unit.Cm(0.701D);
            pageFooterSection1.Items.AddRange(new ReportItemBase[] {
                panel2});
            pageFooterSection1.Name = "pageFooterSection1";
            // 
            // panel2
            // 
            panel2.Items.AddRange(new ReportItemBase[] {
                PoweredByPictureBox,
                PoweredBytextBox,
                textBox37});
            panel2.Location = new PointU(Unit.Cm(6.856D), Unit.Cm(0D));
            panel2.Name = "panel2";
            panel2.Size = new SizeU(Unit.Cm(10.104D), Unit.Cm(0.701D));
            // 
            // PoweredByPictureBox
            // 
            PoweredByPictureBox.Docking = DockingStyle.Right;
            PoweredByPictureBox.Location = new PointU(Unit.Cm(6.604D), Unit.Cm(0D));
            PoweredByPictureBox.Name = "PoweredByPictureBox";
            PoweredByPictureBox.Size = new SizeU(Unit.Cm(3.5D), Unit.Cm(0.701D));
            PoweredByPictureBox.Sizing = ImageSizeMode.ScaleProportional;
            // 
            // PoweredBytextBox
            // 
            PoweredBytextBox.Docking = DockingStyle.Right;
            PoweredBytextBox.Location = new PointU(Unit.Cm(4.964D), Unit.Cm(0D));
            PoweredBytextBox.Name = "PoweredBytextBox";
            PoweredBytextBox.Size = new SizeU(Unit.Cm(1.64D), Unit.Cm(0.701D));
            PoweredBytextBox.Style.Color = System.Drawing.Color.LightGray;
            PoweredBytextBox.Style.Font.Size = Unit.Point(8D);
            PoweredBytextBox.Style.Padding.Bottom = Unit.Point(2D);
            PoweredBytextBox.Style.TextAlign = HorizontalAlign.Right;
            PoweredBytextBox.Style.VerticalAlign = VerticalAlign.Bottom;
            PoweredBytextBox.Value = "Powered by";
            // 
            // textBox37
            // 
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
            // 
            // CommonDataSource
            // 
            CommonDataSource.DataMember = "GetCommonData";
            CommonDataSource.DataSource = typeof(ReportsData);
            CommonDataSource.Name = "CommonDataSource";
            // 
            // textBox18
            // 
            textBox18.Name = "textBox18";
            textBox18.Size = new SizeU(Unit.Cm(2.048D), Unit.Cm(0.5D));
            textBox18.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox18.Style.BorderStyle.Default = BorderType.Solid;
            textBox18.Style.BorderStyle.Right = BorderType.None;
            textBox18.Style.BorderStyle.Top = BorderType.None;
            textBox18.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox18.Style.Font.Size = Unit.Point(8D);
            textBox18.Style.TextAlign = HorizontalAlign.Center;
            textBox18.Style.VerticalAlign = VerticalAlign.Middle;
            textBox18.StyleName = "";
            textBox18.Value = "=Fields.PeakForceWkg";
            // 
            // textBox7
            // 
            textBox7.Name = "textBox7";
            textBox7.Size = new SizeU(Unit.Cm(1.762D), Unit.Cm(0.5D));
            textBox7.Style.BorderColor.Default = System.Drawing.Color.LightGray;
            textBox7.Style.BorderStyle.Default = BorderType.Solid;
            textBox7.Style.BorderStyle.Right = BorderType.None;
            textBox7.Style.BorderStyle.Top = BorderType.None;
            textBox7.Style.Color = System.Drawing.Color.FromArgb(0, 169, 224);
            textBox7.Style.Font.Size = Unit.Point(8D);
            textBox7.Style.TextAlign = HorizontalAlign.Center;
            textBox7.Style.VerticalAlign = VerticalAlign.Middle;
            textBox7.StyleName = "";
            textBox7.Value = "=Fields.PeakForceWkg";
            // 
            // DropJumpReport
            // 
            DataSource = CommonDataSource;
            Items.AddRange(new ReportItemBase[] {
                pageHeaderSection1,
                detail,
                pageFooterSection1});
            Name = "DropJumpReport";
            PageNumberingStyle = PageNumberingStyle.ResetNumbering;
            PageSettings.ContinuousPaper = false;
            PageSettings.Landscape = false;
            PageSettings.Margins = new MarginsU(Unit.Mm(25.4D), Unit.Mm(15D), Unit.Mm(10D), Unit.Mm(21D));
            PageSettings.PaperKind = System.Drawing.Printing.PaperKind.A4;
            styleRule1.Selectors.AddRange(new ISelector[] {
                new TypeSelector(typeof(TextItemBase)),
                new TypeSelector(typeof(HtmlTextBox))});
            styleRule1.Style.Padding.Left = Unit.Point(2D);
            styleRule1.Style.Padding.Right = Unit.Point(2D);
            StyleSheet.AddRange(new StyleRule[] {
                styleRule1});
            Width = Unit.Cm(16.96D);
            ((ISupportInitialize)this).EndInit();
        }
    }
}
