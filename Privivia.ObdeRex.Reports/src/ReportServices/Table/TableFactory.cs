/*
 * Builds complete tables for specific report sections from header groups, optional row header
 * texts and a two-dimensional grid of cell strings. Each public method picks a template and
 * registers the header groups through TableBuilder in their Order. It then fills cells either by
 * walking the grid against the flattened column list or by addressing fixed row_n and col_n keys.
 * Some variants first restyle the column objects passed in, which changes them for the caller too.
 * Every cell is set with the text type, so values reach the table unformatted.
 */
using System.Linq;
using Privivia.ObdeRex.Reports.Model.MlTable;
using Privivia.ObdeRex.Reports.Model.MlTable.Enums;
using Privivia.ObdeRex.Reports.Model.MlTable.Styles;
using Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;
using Privivia.ObdeRex.Reports.Model.MlTable.TableTemplates;
using MoreLinq;

namespace Privivia.ObdeRex.Reports.ReportServices.Table;

public static class TableFactory
{
    // Table avec colonnes multiples
    public static Model.MlTable.TableComponents.Table CreateTableWithColumnHeaders(string name,
        HeadersGroup[] headersGroup,
        string[,] data)
    {
        var builder = TableBuilder.Create(name, TableTemplates.Simple);
        AddColumnHeadersAndDataCells(headersGroup, data, builder);

        return builder.Build();
    }

    // Table avec row header et avec colonnes multiples
    public static Model.MlTable.TableComponents.Table CreateTableWithColumnAndRowHeaders(string name,
        HeadersGroup[] headersGroup,
        string[] rowHeaders, string[,] data)
    {
        // Row keys row_1 to row_n follow the order of rowHeaders, and grid row 0 fills row_1.
        var builder = TableBuilder.Create(name, TableTemplates.SprintAnalysisAvg);
        AddRowHeadersAndDataCells(headersGroup, rowHeaders, data, builder);

        return builder.Build();
    }

    // Table Force / Power (Jump F-P)
    public static Model.MlTable.TableComponents.Table CreateJumpFpTable(string name, HeadersGroup[] headersGroup,
        string[,] data)
    {
        var builder = TableBuilder.Create(name, TableTemplates.Simple);

        // Sets a 6-point font on every column of every group; this changes the HeadersGroup
        // objects passed in before AddColumnsGroups copies their columns into the table.
        foreach (var headerGroup in headersGroup)
        {
            headerGroup.Columns.ForEach(c =>
                c.TextStyle = new TextStyle
                {
                    FontSize = 6
                });
        }

        var columns = AddColumnsGroups(headersGroup, builder);

        // One style instance is shared by every data cell of this table.
        var style = new CellStyle()
        {
            FontSize = 6
        };

        AddDataRows(data, builder, columns, style);
        return builder.Build();
    }

    public static Model.MlTable.TableComponents.Table CreateDstEccTable(string name, HeadersGroup[] headersGroup,
        string[,] data)
    {
        var builder = TableBuilder.Create(name, TableTemplates.Grouped);
        foreach (var headerGroup in headersGroup)
        {
            headerGroup.Columns.ForEach(c =>
                c.TextStyle = new TextStyle
                {
                    FontSize = 6
                });
        }

        var columns = AddColumnsGroups(headersGroup, builder);

        var style = new CellStyle()
        {
            FontSize = 6
        };
        AddDataRows(data, builder, columns, style);
        return builder.Build();
    }

    // Table avec row groups (Running Economy)
    public static Model.MlTable.TableComponents.Table CreateRunEcoTable(string name, HeadersGroup[] headersGroup,
        string[] rowHeaders, string[,] data)
    {
        var builder = TableBuilder.Create(name, TableTemplates.RunningEconomyAnalysis);
        AddRowHeadersAndDataCells(headersGroup, rowHeaders, data, builder);

        return builder.Build();
    }

    // Table Temporal Gait avec speed et avg vel
    public static Model.MlTable.TableComponents.Table CreateTemporalGaitTable(string name, HeadersGroup[] headersGroup,
        string[] rowHeaders, string[,] data)
    {
        var builder = TableBuilder.Create(name, TableTemplates.TemporalGait);

        var columns = AddColumnsGroups(headersGroup, builder);

        AddRowHeadersCells(rowHeaders, builder);

        // Rows already exist from AddRowHeadersCells; the grid must have at least
        // rowHeaders.Length rows and columns.Length columns, or indexing throws.
        for (int rIndex = 1; rIndex <= rowHeaders.Length; rIndex++)
        {
            for (int colIndex = 1; colIndex <= columns.Length; colIndex++)
            {
                CellStyle? style = null;
                // Left-aligns only the second-to-last column: with 5 columns, colIndex 4 gets the
                // style and the others keep none.
                if (colIndex == columns.Length - 1)
                    style = new CellStyle()
                    {
                        Alignment = QuestPDF.Infrastructure.HorizontalAlignment.Left
                    };
                // Column keys are built as col_1, col_2 and so on rather than read from the
                // columns, so a header column's format is only found when its key follows this
                // pattern.
                builder.SetCell($"row_{rIndex}", $"col_{colIndex}", data[rIndex - 1, colIndex - 1],
                    ColumnType.Text,
                    style: style);
            }
        }

        return builder.Build();
    }

    // Table Gait Symmetry
    public static Model.MlTable.TableComponents.Table CreateGaitSymmetryTable(string name,
        HeadersGroup[] headersGroup,
        string[] rowHeaders, string[,] data)
    {
        var builder = TableBuilder.Create(name, TableTemplates.WithRowHeaders);
        AddRowHeadersAndDataCells(headersGroup, rowHeaders, data, builder);
        return builder.Build();
    }

    public static Model.MlTable.TableComponents.Table CreateGaitPhasesTable(string name,
        HeadersGroup[] headersGroup,
        string[,] data)
    {
        var builder = TableBuilder.Create(name, TableTemplates.GaitPhasesList);
        AddColumnHeadersAndDataCells(headersGroup, data, builder);
        return builder.Build();
    }

    public static Model.MlTable.TableComponents.Table CreateTableWithOnlyRowHeaders(string name,
        HeadersGroup[] headersGroup,
        string[] rowHeaders, string[,] data)
    {
        var builder = TableBuilder.Create(name, TableTemplates.WithOnlyRowHeaders);
        AddRowHeadersAndDataCells(headersGroup, rowHeaders, data, builder);

        return builder.Build();
    }

    public static Model.MlTable.TableComponents.Table CreateFvSummaryTable(string name,
        HeadersGroup[] headersGroup,
        string[] rowHeaders, string[,] data)
    {
        // ToList copies only the array; the column objects are the same, so the left alignment
        // carries into the groups handed on below.
        var headers = headersGroup.ToList();

        foreach (var header in headers)
        {
            header.Columns.ForEach(c => c.Style = new ColumnStyle { Alignment = HorizontalAlignment.Left });
        }

        return CreateTableWithOnlyRowHeaders(name, headersGroup, rowHeaders, data);
    }

    #region Helpers

    private static TableColumn[] AddColumnsGroups(HeadersGroup[] headersGroup, TableBuilder builder)
    {
        // OrderBy is stable, so groups with equal Order keep their input order; the returned
        // columns follow this order, which decides which grid column goes under which header.
        var headers = headersGroup.OrderBy(h => h.Order).ToArray();

        foreach (var groupData in headers)
        {
            builder.AddColumnGroup(groupData);
        }

        return headers
            .SelectMany(g => g.Columns)
            .ToArray();
    }

    /// <summary>
    /// Creates row_1 to row_n from the grid's first dimension and pairs grid column c with
    /// columns[c]; a grid wider than the column list throws IndexOutOfRangeException, while a
    /// narrower one leaves the trailing columns without cells.
    /// </summary>
    private static void AddDataRows(string[,] data, TableBuilder builder, TableColumn[] columns,
        CellStyle? style = null)
    {
        var rows = data.GetLength(0);
        var cols = data.GetLength(1);

        for (int rIndex = 1; rIndex <= rows; rIndex++)
        {
            string key = $"row_{rIndex}";
            builder.AddRow(key);

            for (int colIndex = 1; colIndex <= cols; colIndex++)
            {
                var r = rIndex - 1;
                var c = colIndex - 1;
                var value = data[r, c];

                builder.SetCell(key, columns[c].Key, value, style: style);
            }
        }
    }

    /// <summary>
    /// Expects the rows to exist already and the column keys to be col_1 to col_n; the loop bounds
    /// come from rowHeaders and columns, not from the grid size.
    /// </summary>
    private static void AddDataCells(string[] rowHeaders, string[,] data, TableColumn[] columns, TableBuilder builder)
    {
        // Ajout des valeurs
        for (int rIndex = 1; rIndex <= rowHeaders.Length; rIndex++)
        {
            for (int colIndex = 1; colIndex <= columns.Length; colIndex++)
            {
                builder.SetCell($"row_{rIndex}", $"col_{colIndex}", data[rIndex - 1, colIndex - 1]);
            }
        }
    }

    /// <summary>
    /// Row i, counted from 1, gets key row_i and header text rowHeaders[i-1]; an empty text falls
    /// back to the key, and no group key is set.
    /// </summary>
    private static void AddRowHeadersCells(string[] rowHeaders, TableBuilder builder)
    {
        for (int rIndex = 1; rIndex <= rowHeaders.Length; rIndex++)
        {
            builder.AddRowWithHeader($"row_{rIndex}", headerText: rowHeaders[rIndex - 1]);
        }
    }

    /// <summary>
    /// Groups are registered first so the column list exists, and rows before AddDataCells, because
    /// SetCell ignores unknown row keys.
    /// </summary>
    private static void AddRowHeadersAndDataCells(HeadersGroup[] headersGroup,
        string[] rowHeaders,
        string[,] data,
        TableBuilder builder)
    {
        var columns = AddColumnsGroups(headersGroup, builder);
        AddRowHeadersCells(rowHeaders, builder);
        AddDataCells(rowHeaders, data, columns, builder);
    }

    /// <summary>
    /// Without row headers, rows are created while walking the grid.
    /// </summary>
    private static void AddColumnHeadersAndDataCells(HeadersGroup[] headersGroup,
        string[,] data, TableBuilder builder)
    {
        var columns = AddColumnsGroups(headersGroup, builder);
        AddDataRows(data, builder, columns);
    }

    #endregion
}
