/*
 * Defines a table template, which bundles a name, a table type, column and row groups, header
 * settings and layout, and a catalogue of ready-made templates for the lab's report tables. Each
 * catalogue entry is an expression-bodied static property, so every read builds a fresh
 * TableTemplate, and a caller can add groups or change settings without affecting later reads.
 * Entries set only what differs from the defaults of TableHeaderConfiguration and
 * TableLayoutSettings. Those defaults fill in the rest: column headers on, one header row, no
 * header columns, borders shown and no alternating rows.
 */
using Privivia.ObdeRex.Reports.Model.MlTable.Enums;
using Privivia.ObdeRex.Reports.Model.MlTable.Styles;
using Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;

namespace Privivia.ObdeRex.Reports.Model.MlTable.TableTemplates;

/// <summary>
/// A Table refers to these settings through its Template property. The groups, header configuration
/// and layout start as empty or default instances, while Name stays null until it is set.
/// </summary>
public class TableTemplate
{
    /// <summary>
    /// Name is a free string and need not match the catalogue property name; for example,
    /// SprintIntervals is named IntervalsData.
    /// </summary>
    public string               Name          { get; set; }
    public TableType            Type          { get; set; }
    /// <summary>
    /// Column and row groups start empty, and no catalogue entry fills them, so every template from
    /// TableTemplates starts with none.
    /// </summary>
    public List<ColumnGroup>    ColumnGroups  { get; set; } = new List<ColumnGroup>();
    public List<RowGroup>       RowGroups     { get; set; } = new List<RowGroup>();
    public TableHeaderConfiguration HeaderConfig  { get; set; } = new TableHeaderConfiguration();
    public TableLayoutSettings      Layout        { get; set; } = new TableLayoutSettings();
}

/// <summary>
/// Each property uses =&gt; rather than an initialiser, so TableTemplates.Simple ==
/// TableTemplates.Simple compares two different instances. It is false because TableTemplate keeps
/// reference equality.
/// </summary>
public static class TableTemplates
{
    /// <summary>
    /// Sets HasColumnHeaders, which is already the default, and keeps the default layout: one
    /// column header row, no row headers and borders on.
    /// </summary>
    public static TableTemplate Simple => new TableTemplate
    {
        Name = "Simple",
        Type = TableType.Simple,
        HeaderConfig = new TableHeaderConfiguration
        {
            HasColumnHeaders = true,
        }
    };

    /// <summary>
    /// One leading header column labels each row while column headers stay on; the layout is the
    /// default.
    /// </summary>
    public static TableTemplate WithRowHeaders => new TableTemplate
    {
        Name = "WithRowHeaders",
        Type = TableType.WithRowHeaders,
        HeaderConfig = new TableHeaderConfiguration
        {
            HasColumnHeaders = true,
            HasRowHeaders = true,
            HeaderColumnCount = 1
        }
    };

    /// <summary>
    /// HasColumnHeaders has to be cleared here because TableHeaderConfiguration turns it on by
    /// default. HeaderRowCount still keeps its default of 1.
    /// </summary>
    public static TableTemplate WithOnlyRowHeaders => new TableTemplate
    {
        Name = "WithOnlyRowHeaders",
        Type = TableType.WithOnlyRowHeaders,
        HeaderConfig = new TableHeaderConfiguration
        {
            HasColumnHeaders = false,
            HasRowHeaders = true,
            HeaderColumnCount = 1
        }
    };

    /// <summary>
    /// Super headers plus column headers across two header rows, sized automatically with
    /// alternating row colours. Borders stay at their default of on.
    /// </summary>
    public static TableTemplate Grouped => new TableTemplate
    {
        Name = "Grouped",
        Type = TableType.Grouped,
        HeaderConfig = new TableHeaderConfiguration
        {
            HasColumnHeaders = true,
            HasSuperHeaders = true,
            HeaderRowCount = 2
        },
        Layout = new TableLayoutSettings
        {
            SizeMode = TableSizeMode.Auto,
            AlternateRowColors = true
        }
    };

    /// <summary>
    /// Headers on both axes, with two header rows and two header columns. This is the only
    /// catalogue entry that asks for Fixed sizing.
    /// </summary>
    public static TableTemplate Matrix => new TableTemplate
    {
        Name = "Matrix",
        Type = TableType.Matrix,
        HeaderConfig = new TableHeaderConfiguration
        {
            HasColumnHeaders = true,
            HasRowHeaders = true,
            HasSuperHeaders = true,
            HeaderRowCount = 2,
            HeaderColumnCount = 2
        },
        Layout = new TableLayoutSettings
        {
            SizeMode = TableSizeMode.Fixed
        }
    };

    /// <summary>
    /// ShowBorders and AlternateRowColors restate their default values, so only Auto sizing and the
    /// row headers differ from Simple.
    /// </summary>
    public static TableTemplate Financial => new TableTemplate
    {
        Name = "Financial",
        Type = TableType.Financial,
        HeaderConfig = new TableHeaderConfiguration
        {
            HasColumnHeaders = true,
            HasRowHeaders = true
        },
        Layout = new TableLayoutSettings
        {
            SizeMode = TableSizeMode.Auto,
            ShowBorders = true,
            AlternateRowColors = false,
        }
    };

    /// <summary>
    /// Super headers over column headers with two header columns and the default single header row.
    /// It is sized automatically with borders and alternating row colours.
    /// </summary>
    public static TableTemplate SprintIntervals => new TableTemplate
    {
        Name = "IntervalsData",
        Type = TableType.Simple,
        HeaderConfig = new TableHeaderConfiguration
        {
            HasColumnHeaders = true,
            HasSuperHeaders  = true,
            HeaderColumnCount = 2
        },
        Layout = new TableLayoutSettings
        {
            SizeMode = TableSizeMode.Auto,
            ShowBorders = true,
            AlternateRowColors = true,
        }
    };
    
    /// <summary>
    /// Same header and layout settings as RunningEconomyAnalysis apart from column widths: one
    /// header column, two header rows and super headers.
    /// </summary>
    public static TableTemplate SprintAnalysisAvg => new TableTemplate
    {
        Name = "AnalysisAvgData",
        Type = TableType.WithRowHeaders,
        HeaderConfig = new TableHeaderConfiguration
        {
            HasColumnHeaders = true,
            HasSuperHeaders  = true,
            HasRowHeaders = true,
            HeaderColumnCount = 1,
            HeaderRowCount = 2,
        },
        Layout = new TableLayoutSettings
        {
            SizeMode = TableSizeMode.Auto,
            ShowBorders = true,
            AlternateRowColors = true,
        }
    };

    /// <summary>
    /// ColumnWidths holds one entry, a Constant width of 100. The 1 passed to the list constructor
    /// sets only its starting capacity, not a size limit.
    /// </summary>
    public static TableTemplate RunningEconomyAnalysis => new TableTemplate
    {
        Name = "RunningEconomyAnalysisData",
        Type = TableType.WithRowHeaders,
        HeaderConfig = new TableHeaderConfiguration
        {
            HasColumnHeaders = true,
            HasSuperHeaders  = true,
            HasRowHeaders = true,
            HeaderColumnCount = 1,
            HeaderRowCount = 2,
        },
        Layout = new TableLayoutSettings
        {
            SizeMode = TableSizeMode.Auto,
            ShowBorders = true,
            AlternateRowColors = true,
            ColumnWidths = new List<ColumnWidth>(1) {new ColumnWidth{ WidthType = ColumnWidthType.Constant, WidthValue = 100}}
        }
    };

    /// <summary>
    /// Four Constant widths (70, 50, 40 and 40) that add up to 200. SizeMode stays at its enum
    /// default.
    /// </summary>
    public static TableTemplate TemporalGait => new TableTemplate
    {
        Name = "WithRowHeaders",
        Type = TableType.WithRowHeaders,
        HeaderConfig = new TableHeaderConfiguration
        {
            HasColumnHeaders = true,
            HasRowHeaders = true,
            HeaderColumnCount = 1
        },
        Layout = new TableLayoutSettings
        {
            ColumnWidths = new List<ColumnWidth>
            {
                new ColumnWidth { WidthType = ColumnWidthType.Constant, WidthValue = 70 },
                new ColumnWidth { WidthType = ColumnWidthType.Constant, WidthValue = 50 },
                new ColumnWidth { WidthType = ColumnWidthType.Constant, WidthValue = 40 },
                new ColumnWidth { WidthType = ColumnWidthType.Constant, WidthValue = 40 },
            }
        }
    };

    /// <summary>
    /// Nine widths alternate between Constant and Relative. The Relative entries leave WidthValue
    /// null, and the Constant ones add up to 30 + 45 + 40 + 45 + 40 = 200.
    /// </summary>
    public static TableTemplate GaitPhasesList => new TableTemplate
    {
        Name = "GaitPhasesList",
        Type = TableType.WithRowHeaders,
        HeaderConfig = new TableHeaderConfiguration
        {
            HasColumnHeaders = true,
        },
        Layout = new TableLayoutSettings
        {
            ColumnWidths = new List<ColumnWidth>
            {
                new ColumnWidth { WidthType = ColumnWidthType.Constant, WidthValue = 30 },
                new ColumnWidth { WidthType = ColumnWidthType.Relative },
                new ColumnWidth { WidthType = ColumnWidthType.Constant, WidthValue = 45 },
                new ColumnWidth { WidthType = ColumnWidthType.Relative },
                new ColumnWidth { WidthType = ColumnWidthType.Constant, WidthValue = 40 },
                new ColumnWidth { WidthType = ColumnWidthType.Relative },
                new ColumnWidth { WidthType = ColumnWidthType.Constant, WidthValue = 45 },
                new ColumnWidth { WidthType = ColumnWidthType.Relative },
                new ColumnWidth { WidthType = ColumnWidthType.Constant, WidthValue = 40 }
            }
        }
    };

    /// <summary>
    /// Same header settings as WithRowHeaders, plus automatic sizing with borders and alternating
    /// row colours.
    /// </summary>
    public static TableTemplate ColRowHeadersNoSuperHeader => new TableTemplate
    {
        Name = "RowColHeaderTable",
        Type = TableType.WithRowHeaders,
        HeaderConfig = new TableHeaderConfiguration
        {
            HasColumnHeaders = true,
            HasRowHeaders = true,
            HeaderColumnCount = 1
        },
        Layout = new TableLayoutSettings
        {
            SizeMode = TableSizeMode.Auto,
            ShowBorders = true,
            AlternateRowColors = true,
        }
    };
}
