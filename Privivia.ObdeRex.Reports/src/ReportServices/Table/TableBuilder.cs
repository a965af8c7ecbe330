/*
 * Accumulates a table model through chained calls: column groups go into the template's group
 * list, rows are added by key, and cells are stored on a row under a column key with a display
 * string built from the raw value. A cell's format is looked up across the groups added so far, so
 * groups should come before cells. Build checks that at least one column group exists and returns
 * the instance the builder has been filling.
 */
using System;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Reports.Model.MlTable;
using Privivia.ObdeRex.Reports.Model.MlTable.Enums;
using Privivia.ObdeRex.Reports.Model.MlTable.Styles;
using Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;
using Privivia.ObdeRex.Reports.Model.MlTable.TableTemplates;

namespace Privivia.ObdeRex.Reports.ReportServices.Table;

public class TableBuilder
{
    /// <summary>
    /// Its Template is the same object as _template, so the column and row groups added here are
    /// stored on the template passed to the constructor.
    /// </summary>
    private readonly Model.MlTable.TableComponents.Table _table;
    private readonly TableTemplate _template;

    public TableBuilder(string tableName, TableTemplate template)
    {
        _template = template;
        _table = new Model.MlTable.TableComponents.Table
        {
            Name = tableName,
            Template = template
        };
    }

    public static TableBuilder Create(string tableName, TableTemplate template)
    {
        return new TableBuilder(tableName, template);
    }

    /// <summary>
    /// The super-header flag of each new group is copied from the template's header config at the
    /// time of the call.
    /// </summary>
    public TableBuilder AddColumnGroup(string name, string displayName, params TableColumn[] columns)
    {
        _table.Template.ColumnGroups.Add(new ColumnGroup
        {
            Name = name,
            DisplayName = displayName,
            Columns = columns.ToList(),
            HasSuperHeader = _template.HeaderConfig.HasSuperHeaders
        });
        return this;
    }

    public TableBuilder AddColumnGroup(HeadersGroup headersGroup)
    {
        _table.Template.ColumnGroups.Add(new ColumnGroup
        {
            Name = headersGroup.Name,
            DisplayName = headersGroup.DisplayName,
            Columns = headersGroup.Columns.ToList(),
            HasSuperHeader = _template.HeaderConfig.HasSuperHeaders
        });
        return this;
    }

    /// <summary>
    /// Row groups are always marked as having a group header, and the keys are stored as given,
    /// with no check that matching rows exist.
    /// </summary>
    public TableBuilder AddRowGroup(string name, string displayName, params string[] rowKeys)
    {
        _table.Template.RowGroups.Add(new RowGroup
        {
            Name = name,
            DisplayName = displayName,
            RowKeys = rowKeys.ToList(),
            HasGroupHeader = true
        });
        return this;
    }

    public TableBuilder AddRow(string key, string groupKey = null)
    {
        _table.Rows.Add(new TableRow
        {
            Key = key,
            GroupKey = groupKey
        });
        return this;
    }

    /// <summary>
    /// Adds the row, then a text cell under the fixed column key "rowheader"; a null or empty
    /// header text falls back to the row key, so AddRowWithHeader("row_2") shows "row_2".
    /// </summary>
    public TableBuilder AddRowWithHeader(string rowKey, string groupKey = null, string headerText = "")
    {
        AddRow(rowKey, groupKey);

        if (headerText.IsNullOrEmpty())
        {
            headerText = rowKey;
        }

        SetCell(rowKey, "rowheader", headerText, ColumnType.Text);
        return this;
    }

    /// <summary>
    /// Uses the first row with this key; if no row has it, the call does nothing, so AddRow must
    /// come first.
    /// </summary>
    public TableBuilder SetCell(string rowKey, string columnKey, string value,
        ColumnType type = ColumnType.Text, CellStyle? style = null)
    {
        var row = _table.Rows.FirstOrDefault(r => r.Key == rowKey);
        if (row != null)
        {
            // Utilisation du type passé en paramètre au lieu de celui de la colonne
            var columnType = type;

            row.Cells[columnKey] = new TableCell
            {
                Value = value,
                Type = columnType,
                FormattedValue = FormatValue(value, columnType,
                    GetColumnFormat(columnKey)),
                Style = style
            };
        }

        return this;
    }

    public TableBuilder SetColumnWidths(params float[] widths)
    {
        return this;
    }

    /// <summary>
    /// Returns the same instance, so later builder calls still change the returned table.
    /// </summary>
    public Model.MlTable.TableComponents.Table Build()
    {
        ValidateTable();
        return _table;
    }

    private void ValidateTable()
    {
        if (!_table.Template.ColumnGroups.Any())
        {
            throw new InvalidOperationException("Table must have at least one column group");
        }
    }

    /// <summary>
    /// Takes the first column with a matching key across all groups in order, and returns null when
    /// none matches, which lets FormatValue use its default pattern.
    /// </summary>
    private string GetColumnFormat(string columnKey)
    {
        var column = _table.Template.ColumnGroups
            .SelectMany(g => g.Columns)
            .FirstOrDefault(c => c.Key == columnKey);
        return column?.Format;
    }

    /// <summary>
    /// Each typed case applies only when parsing with the current culture succeeds; otherwise, and
    /// for text, the raw string is kept. Percentages are read as whole numbers: "12.5" becomes
    /// 0.125, which "P" shows as 12.50 %. Without a column format, "3.14159" as a number shows
    /// 3.14.
    /// </summary>
    private string FormatValue(string value, ColumnType type, string format)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        return type switch
        {
            ColumnType.Number when decimal.TryParse(value, out var num) =>
                num.ToString(format ?? "N2"),
            ColumnType.Currency when decimal.TryParse(value, out var cur) =>
                cur.ToString(format ?? "C"),
            ColumnType.Percentage when decimal.TryParse(value, out var pct) =>
                (pct / 100).ToString(format ?? "P"),
            ColumnType.Date when DateTime.TryParse(value, out var date) =>
                date.ToString(format ?? "dd.MM.yyyy"),
            _ => value
        };
    }
}
