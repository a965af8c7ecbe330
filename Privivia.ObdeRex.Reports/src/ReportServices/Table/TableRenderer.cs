/*
 * Draws a report table into a QuestPDF container: it declares the columns, then emits the optional
 * super-header and column-header rows, then the data rows grouped by row group. QuestPDF places
 * cells left to right and starts a new row once the declared column count is used up. Every row
 * method must therefore emit one cell per row-header slot plus one per visible column, in the same
 * group-and-column order DefineColumns used, with spans counting toward that total. All methods
 * read the same template: header config, layout widths, column groups and row groups. They filter
 * IsVisible again each time rather than sharing a list. Static style functions are composed
 * through Element, and per-cell and per-column overrides are layered on top of the base data-cell
 * look.
 */
using Privivia.ObdeRex.Reports.Model.MlTable.Enums;
using Privivia.ObdeRex.Reports.Model.MlTable.Styles;
using Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using FontWeight = QuestPDF.Infrastructure.FontWeight;
using HorizontalAlignment = Privivia.ObdeRex.Reports.Model.MlTable.Enums.HorizontalAlignment;

namespace Privivia.ObdeRex.Reports.ReportServices.Table;

public class TableRenderer
{
    /// <summary>
    /// Columns are declared before any cell is added because every later cell position is counted
    /// against that column list; header rows are skipped entirely when HasColumnHeaders is false.
    /// </summary>
    public void RenderTable(IContainer container, Model.MlTable.TableComponents.Table table)
    {
        container.Table(questTable =>
        {
            DefineColumns(questTable, table);

            if (table.Template.HeaderConfig.HasColumnHeaders)
            {
                RenderHeaders(questTable, table);
            }

            RenderDataRows(questTable, table);
        });
    }

    /// <summary>
    /// Declares one QuestPDF column per row-header slot and per visible data column, sizing each
    /// from Layout.ColumnWidths by position. A Constant entry with no value becomes a zero-width
    /// constant column, and a relative entry with no value weighs 1.
    /// </summary>
    private void DefineColumns(TableDescriptor table, Model.MlTable.TableComponents.Table tableData)
    {
        table.ColumnsDefinition(columns =>
        {
            // Row headers column
            if (tableData.Template.HeaderConfig.HasRowHeaders)
            {
                for (int i = 0; i < tableData.Template.HeaderConfig.HeaderColumnCount; i++)
                {
                    if (tableData.Template.Layout.ColumnWidths.Count > i)
                    {
                        var width = tableData.Template.Layout.ColumnWidths[i];
                        if (width.WidthType == ColumnWidthType.Constant)
                        {
                            columns.ConstantColumn(width.WidthValue ?? 0);
                        }
                        else
                        {
                            columns.RelativeColumn(width.WidthValue ?? 1);
                        }
                    }
                    else
                    {
                        columns.RelativeColumn(1);
                    }
                }
            }

            // Data columns
            int colIndex = tableData.Template.HeaderConfig.HeaderColumnCount;

            // The width index starts at HeaderColumnCount even when HasRowHeaders is false, so the
            // first HeaderColumnCount width entries are always reserved for header slots; e.g.
            // with HeaderColumnCount 1 and three width entries, two visible data columns use
            // entries 1 and 2 and a third falls back.
            foreach (var group in tableData.Template.ColumnGroups)
            {
                // Hidden columns get no grid column and colIndex only advances for visible ones,
                // so width entries line up with visible columns rather than all declared columns.
                var visibleColumns = group.Columns.Where(c => c.IsVisible).ToList();
                foreach (var column in visibleColumns)
                {
                    if (tableData.Template.Layout.ColumnWidths.Count > colIndex)
                    {
                        var width = tableData.Template.Layout.ColumnWidths[colIndex];
                        if (width.WidthType == ColumnWidthType.Constant)
                        {
                            columns.ConstantColumn(width.WidthValue ?? 0);
                        }
                        else
                        {
                            columns.RelativeColumn(width.WidthValue ?? 1);
                        }
                    }
                    else if (tableData.Template.Layout.SizeMode == TableSizeMode.Fixed)
                    {
                        columns.RelativeColumn(1);
                    }
                    else
                    {
                        columns.RelativeColumn(column.Span);
                    }

                    colIndex++;
                }
            }
        });
    }

    private void RenderHeaders(TableDescriptor table, Model.MlTable.TableComponents.Table tableData)
    {
        // Render super headers if they exist
        if (tableData.Template.HeaderConfig.HasSuperHeaders)
        {
            table.Header(header => { RenderSuperHeaderRow(header, tableData); });
        }

        // Render column headers
        table.Header(header => { RenderColumnHeaderRow(header, tableData); });
    }

    /// <summary>
    /// One blank cell per row-header slot keeps group titles above the data columns. Each group
    /// with at least one visible column then gets a single cell spanning them, e.g. 3 visible
    /// columns give a span of 3. Groups whose columns are all hidden emit nothing and take no
    /// space.
    /// </summary>
    private void RenderSuperHeaderRow(TableCellDescriptor table, Model.MlTable.TableComponents.Table tableData)
    {
        // Row headers area
        if (tableData.Template.HeaderConfig.HasRowHeaders)
        {
            for (int i = 0; i < tableData.Template.HeaderConfig.HeaderColumnCount; i++)
            {
                table.Cell().Element(SuperHeaderCellStyle).Text("");
            }
        }

        // Super headers for column groups
        foreach (var group in tableData.Template.ColumnGroups)
        {
            var visibleColumns = group.Columns.Where(c => c.IsVisible).ToList();
            if (visibleColumns.Count > 0)
            {
                var cell = table.Cell();
                // A span is only set above 1, since a single column needs none.
                if (visibleColumns.Count > 1)
                {
                    cell.ColumnSpan((uint)visibleColumns.Count);
                }

                cell.Element(SuperHeaderCellStyle).Text(group.DisplayName).Bold();
            }
        }
    }

    /// <summary>
    /// Row-header slot i is labelled with the display name of the i-th row group, or left blank
    /// when there are fewer row groups than slots. Every visible column then gets its display name
    /// in the same order as the data cells.
    /// </summary>
    private void RenderColumnHeaderRow(TableCellDescriptor table, Model.MlTable.TableComponents.Table tableData)
    {
        // Row header cells
        if (tableData.Template.HeaderConfig.HasRowHeaders)
        {
            var rowGroups = tableData.Template.RowGroups;
            for (int i = 0; i < tableData.Template.HeaderConfig.HeaderColumnCount; i++)
            {
                string headerText = i < rowGroups.Count ? rowGroups[i].DisplayName : "";
                table.Cell().Element(HeaderCellStyle).Text(headerText).Bold().FontSize(11);
            }
        }

        // Column headers
        foreach (var group in tableData.Template.ColumnGroups)
        {
            var visibleColumns = group.Columns.Where(c => c.IsVisible).ToList();
            foreach (var column in visibleColumns)
            {
                table.Cell().Element(HeaderCellStyle)
                    .Text(column.DisplayName);
            }
        }
    }

    /// <summary>
    /// Header-flagged rows are dropped and rows without a GroupKey are pooled under "default".
    /// GroupBy keeps first-appearance order and OrderBy is stable, so groups follow their position
    /// in RowGroups and unknown keys come last in the order they first appear; e.g. RowGroups [A,
    /// B] with row keys B, X, A, B give groups A, B, X.
    /// </summary>
    private void RenderDataRows(TableDescriptor table, Model.MlTable.TableComponents.Table tableData)
    {
        var dataRows = tableData.Rows.Where(r => !r.IsHeader);
        var rowGroups = dataRows.GroupBy(r => r.GroupKey ?? "default")
            .OrderBy(g => GetGroupOrder(tableData, g.Key));

        foreach (var rowGroup in rowGroups)
        {
            // A key with no matching RowGroup, including "default" unless a group has that name,
            // gets no title row and its rows render directly.
            var groupDef = tableData.Template.RowGroups.FirstOrDefault(g => g.Name == rowGroup.Key);

            // group title
            if (groupDef?.HasGroupHeader == true)
            {
                RenderGroupHeaderRow(table, tableData, groupDef);
            }

            // rows in group
            foreach (var row in rowGroup.OrderBy(r => GetRowOrder(tableData, r.Key)))
            {
                RenderDataRow(table, tableData, row);
            }
        }
    }

    /// <summary>
    /// The title cell spans the row-header slots (HeaderColumnCount, only with HasRowHeaders) plus
    /// all visible columns, so it fills a whole grid row by itself; e.g. 1 header slot and groups
    /// with 3 and 2 visible columns give a span of 6.
    /// </summary>
    private void RenderGroupHeaderRow(TableDescriptor table, Model.MlTable.TableComponents.Table tableData,
        RowGroup group)
    {
        var totalColumns = GetTotalVisibleColumns(tableData);

        table.Cell().ColumnSpan((uint)totalColumns)
            .Element(GroupHeaderCellStyle)
            .Background(Colors.Grey.Lighten3)
            .Text(group.DisplayName)
            .SemiBold()
            .FontSize(11);
    }

    /// <summary>
    /// Only the first row-header slot gets text; the other slots still emit a blank cell so the
    /// grid count stays correct.
    /// </summary>
    private void RenderDataRow(TableDescriptor table, Model.MlTable.TableComponents.Table tableData, TableRow row)
    {
        // Row header area
        if (tableData.Template.HeaderConfig.HasRowHeaders)
        {
            for (int i = 0; i < tableData.Template.HeaderConfig.HeaderColumnCount; i++)
            {
                string headerText = i == 0 ? GetRowHeaderText(tableData, row) : "";
                table.Cell().Element(RowHeaderCellStyle).Text(headerText);
            }
        }

        // data cells
        int skipColumns = 0;
        foreach (var group in tableData.Template.ColumnGroups)
        {
            var visibleColumns = group.Columns.Where(c => c.IsVisible).ToList();
            foreach (var column in visibleColumns)
            {
                // Columns covered by an earlier cell's column span emit no cell of their own.
                if (skipColumns > 0)
                {
                    skipColumns--;
                    continue;
                }

                // A column with no entry in row.Cells leaves cell null, which renders an empty
                // cell with the plain data style and no spans.
                row.Cells.TryGetValue(column.Key, out var cell);
                string cellValue = "";
                Func<IContainer, IContainer> cellStyle = DataCellStyle;

                if (cell != null)
                {
                    // FormattedValue wins over Value, and a cell with neither prints empty.
                    cellValue = cell.FormattedValue ?? cell.Value ?? "";

                    // data cell style
                    if (cell.Style != null)
                    {
                        // The custom style is nested inside DataCellStyle, so border and padding
                        // always remain and only the properties the style sets change the look.
                        cellStyle = container => ApplyCustomCellStyle(DataCellStyle(container), cell.Style);
                    }
                }

                // col/row spans
                var tableCell = table.Cell();
                // With a null cell the lifted comparison yields false, so only a real cell with a
                // span above 1 is spanned.
                if (cell?.ColSpan > 1)
                {
                    tableCell.ColumnSpan((uint)cell.ColSpan);
                    skipColumns = cell.ColSpan - 1;
                }

                if (cell?.RowSpan > 1)
                {
                    tableCell.RowSpan((uint)cell.RowSpan);
                }

                // The column background is applied innermost, after the cell's base style and any
                // custom style.
                ApplyColumnFormatting(tableCell.Element(cellStyle), column).Text(cellValue);
            }
        }
    }

    /// <summary>
    /// All blue-bordered styles share Tahoma 8 as their default text, so text size stays uniform
    /// across cell kinds; super headers use the Lighten4 fill, column and row headers Lighten5.
    /// </summary>
    private static IContainer SuperHeaderCellStyle(IContainer container)
    {
        return container
            .Border(1)
            .BorderColor(Colors.Blue.Lighten2)
            .Background(Colors.Blue.Lighten4)
            .PaddingVertical(3)
            .PaddingHorizontal(2)
            .AlignCenter()
            .AlignMiddle()
            .DefaultTextStyle(style => style
                .FontFamily("Tahoma")
                .FontSize(8)
                .FontColor(Colors.Black));
    }

    private static IContainer HeaderCellStyle(IContainer container)
    {
        return container
            .Border(1)
            .BorderColor(Colors.Blue.Lighten2)
            .Background(Colors.Blue.Lighten5)
            .PaddingVertical(3)
            .PaddingHorizontal(2)
            .AlignCenter()
            .AlignMiddle()
            .DefaultTextStyle(style => style
                .FontFamily("Tahoma")
                .FontSize(8)
                .FontColor(Colors.Black));
    }

    /// <summary>
    /// Sets no default text style, so group titles rely on the SemiBold and 11-point settings
    /// applied where they are rendered.
    /// </summary>
    private static IContainer GroupHeaderCellStyle(IContainer container)
    {
        return container
            .Border(1)
            .BorderColor(Colors.Grey.Medium)
            .Background(Colors.Grey.Lighten4)
            .PaddingVertical(5)
            .PaddingHorizontal(10)
            .AlignLeft()
            .AlignMiddle();
    }

    /// <summary>
    /// Same border, fill and font as column headers, but with no vertical centering.
    /// </summary>
    private static IContainer RowHeaderCellStyle(IContainer container)
    {
        return container
            .Border(1)
            .BorderColor(Colors.Blue.Lighten2)
            .Background(Colors.Blue.Lighten5)
            .PaddingVertical(3)
            .PaddingHorizontal(2)
            .AlignCenter()
            .AlignLeft()
            .DefaultTextStyle(style => style
                .FontFamily("Tahoma")
                .FontSize(8)
                .FontColor(Colors.Black));
    }

    /// <summary>
    /// Data text is blue by default; ApplyCustomCellStyle can replace its colour and size per cell.
    /// </summary>
    private static IContainer DataCellStyle(IContainer container)
    {
        return container
            .Border(1)
            .BorderColor(Colors.Blue.Lighten2)
            .PaddingVertical(3)
            .PaddingHorizontal(2)
            .AlignCenter()
            .AlignMiddle()
            .DefaultTextStyle(style => style
                .FontFamily("Tahoma")
                .FontSize(8)
                .FontColor(Colors.Blue.Lighten1));
    }

    /// <summary>
    /// Each property is applied only when it has a value, so a CellStyle with every value null
    /// leaves the container as DataCellStyle made it. Font colour and size are added as separate
    /// default text styles nested inside the base one.
    /// </summary>
    private static IContainer ApplyCustomCellStyle(IContainer container, CellStyle style)
    {
        if (style.BackgroundColor.HasValue)
        {
            container = container.Background(style.BackgroundColor.Value);
        }

        if (style.FontColor.HasValue)
        {
            container = container.DefaultTextStyle(x => x.FontColor(style.FontColor.Value));
        }

        if (style.FontSize.HasValue)
        {
            container = container.DefaultTextStyle(x => x.FontSize(style.FontSize.Value));
        }

        return container;
    }

    /// <summary>
    /// Center and Right map directly; Left and any other value fall through to left alignment.
    /// </summary>
    private static void ApplyAlignment(IContainer container, HorizontalAlignment alignment)
    {
        switch (alignment)
        {
            case HorizontalAlignment.Center:
                container.AlignCenter();
                break;
            case HorizontalAlignment.Right:
                container.AlignRight();
                break;
            default:
                container.AlignLeft();
                break;
        }
    }

    /// <summary>
    /// Only the column background is honoured, converted from a System.Drawing colour; a column
    /// with no style or no background returns the container unchanged.
    /// </summary>
    private static IContainer ApplyColumnFormatting(IContainer container, TableColumn column)
    {
        if (column.Style?.BackgroundColor != null)
        {
            container = container.Background(ToQuestPdfColor(column.Style.BackgroundColor.Value));
        }

        return container;
    }

    /// <summary>
    /// The rank is the position of the first RowGroup whose Name equals the key, e.g. B in [A, B]
    /// ranks 1. An unknown key gets int.MaxValue so it sorts after every defined group.
    /// </summary>
    private int GetGroupOrder(Model.MlTable.TableComponents.Table tableData, string? groupKey)
    {
        var group = tableData.Template.RowGroups.FirstOrDefault(g => g.Name == groupKey);
        return group != null ? tableData.Template.RowGroups.IndexOf(group) : int.MaxValue;
    }

    /// <summary>
    /// Every row ranks equal, so sorting by this keeps source order.
    /// </summary>
    private int GetRowOrder(Model.MlTable.TableComponents.Table tableData, string rowKey)
    {
        return 0;
    }

    /// <summary>
    /// Uses the raw Value of the cell keyed "rowheader", not its FormattedValue. Otherwise the
    /// label numbers the row by its 1-based position in the full Rows list, header rows included,
    /// so after one leading header row the first data row reads "Row Header 2".
    /// </summary>
    private string GetRowHeaderText(Model.MlTable.TableComponents.Table tableData, TableRow row)
    {
        if (row.Cells.TryGetValue("rowheader", out var cell))
        {
            return cell.Value ?? "";
        }

        int rowIndex = tableData.Rows.IndexOf(row) + 1;
        return $"Row Header {rowIndex}";
    }

    /// <summary>
    /// Row-header slots (only with HasRowHeaders, as DefineColumns declares them) plus visible
    /// columns across all groups, e.g. 1 + 3 + 2 = 6.
    /// </summary>
    private int GetTotalVisibleColumns(Model.MlTable.TableComponents.Table tableData)
    {
        return (tableData.Template.HeaderConfig.HasRowHeaders ? tableData.Template.HeaderConfig.HeaderColumnCount : 0) +
               tableData.Template.ColumnGroups.Sum(g => g.Columns.Count(c => c.IsVisible));
    }

    /// <summary>
    /// The returned style runs baseStyle first, then adds the column's width, background and
    /// alignment. An alignment outside the three named values keeps whatever baseStyle set.
    /// </summary>
    private static Func<IContainer, IContainer> CombineStyles(ColumnStyle columnStyle,
        Func<IContainer, IContainer> baseStyle)
    {
        return container =>
        {
            var result = baseStyle(container);

            if (columnStyle.Width.HasValue)
            {
                result = result.Width(columnStyle.Width.Value);
            }

            if (columnStyle.BackgroundColor.HasValue)
            {
                result = result.Background(ToQuestPdfColor(columnStyle.BackgroundColor.Value));
            }

            result = columnStyle.Alignment switch
            {
                HorizontalAlignment.Center => result.AlignCenter(),
                HorizontalAlignment.Right => result.AlignRight(),
                HorizontalAlignment.Left => result.AlignLeft(),
                _ => result
            };

            return result;
        };
    }

    private static Func<IContainer, IContainer> CreateCombinedHeaderStyle(ColumnStyle columnStyle)
    {
        // Gives a fixed bordered and padded look with vertical centering.
        return container => CombinedHeaderStyle(container);

        IContainer CombinedHeaderStyle(IContainer container)
        {
            return container
                .Border(1)
                .BorderColor(Colors.Blue.Lighten2)
                .PaddingVertical(3)
                .PaddingHorizontal(2)
                .AlignMiddle();
        }
    }

    /// <summary>
    /// Each descriptor method is called for its effect on the span, and only when that style
    /// property is set.
    /// </summary>
    private void ApplyTextStyle(TextSpanDescriptor text, Model.MlTable.Styles.TextStyle style)
    {
        if (style.FontColor.HasValue)
        {
            text.FontColor(ToQuestPdfColor(style.FontColor.Value));
        }

        if (style.FontWeight.HasValue)
        {
            // The weight is matched by name and then dispatched to its descriptor method. A model
            // value with no named member turns into a numeric string, which Enum.TryParse accepts
            // as an undefined QuestPDF value. That value then reaches the default branch and
            // throws.
            var fontWeight = ToQuestPdfFontWeight(style.FontWeight.Value);
            switch (fontWeight)
            {
                case FontWeight.Thin:
                    text.Thin();
                    break;
                case FontWeight.ExtraLight:
                    text.ExtraLight();
                    break;
                case FontWeight.Light:
                    text.Light();
                    break;
                case FontWeight.Normal:
                    text.NormalWeight();
                    break;
                case FontWeight.Medium:
                    text.Medium();
                    break;
                case FontWeight.SemiBold:
                    text.SemiBold();
                    break;
                case FontWeight.Bold:
                    text.Bold();
                    break;
                case FontWeight.ExtraBold:
                    text.ExtraBold();
                    break;
                case FontWeight.Black:
                    text.Black();
                    break;
                case FontWeight.ExtraBlack:
                    text.ExtraBlack();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        if (style.FontSize.HasValue)
        {
            text.FontSize(style.FontSize.Value);
        }
    }

    /// <summary>
    /// Matches members by name, so model SemiBold becomes QuestPDF SemiBold; a name QuestPDF lacks
    /// falls back to Normal.
    /// </summary>
    private static FontWeight ToQuestPdfFontWeight(Model.MlTable.Enums.FontWeight fontWeight)
    {
        // Enums map directly
        return Enum.TryParse<FontWeight>(fontWeight.ToString(), out var result) ? result : FontWeight.Normal;
    }

    // Удобный метод для цвета
    private static QuestPDF.Infrastructure.Color ToQuestPdfColor(System.Drawing.Color color)
    {
        // Copies all four channels, alpha included, so transparency carries over.
        return QuestPDF.Infrastructure.Color.FromARGB(color.A, color.R, color.G, color.B);
    }
}
