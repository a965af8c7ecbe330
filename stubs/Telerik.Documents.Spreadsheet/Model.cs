// Stand-in for Telerik Documents.Spreadsheet (model): a workbook of worksheets whose cells keep the values set on them; borders, fills, alignment and column widths are taken and not kept.
using System.Collections.Generic;
using System.Windows.Media;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class Workbook
    {
        public WorkbookHistory History { get; } = new WorkbookHistory();
        public WorksheetCollection Worksheets { get; } = new WorksheetCollection();
    }

    public class WorkbookHistory
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class WorksheetCollection : List<Worksheet>
    {
        public Worksheet Add()
        {
            var worksheet = new Worksheet { Name = "Sheet" + (Count + 1) };
            base.Add(worksheet);
            return worksheet;
        }
    }

    public class Worksheet
    {
        /// <summary>Cell values by (row, column).</summary>
        public SortedDictionary<(int Row, int Column), object> Values { get; } = new SortedDictionary<(int, int), object>();
        public string Name { get; set; }
        public Cells Cells => new Cells(this);
        public Columns Columns => new Columns();
    }

    public class Cells
    {
        private readonly Worksheet _worksheet;
        internal Cells(Worksheet worksheet) => _worksheet = worksheet;
        public CellSelection this[int rowIndex, int columnIndex] => new CellSelection(_worksheet, rowIndex, columnIndex, rowIndex, columnIndex);
        public CellSelection this[int fromRowIndex, int fromColumnIndex, int toRowIndex, int toColumnIndex] =>
            new CellSelection(_worksheet, fromRowIndex, fromColumnIndex, toRowIndex, toColumnIndex);
    }

    public class CellSelection
    {
        private readonly Worksheet _worksheet;
        private readonly int _row, _column, _toRow, _toColumn;

        internal CellSelection(Worksheet worksheet, int row, int column, int toRow, int toColumn)
        {
            _worksheet = worksheet;
            _row = row;
            _column = column;
            _toRow = toRow;
            _toColumn = toColumn;
        }

        private void Set(object value)
        {
            for (var r = _row; r <= _toRow; r++)
                for (var c = _column; c <= _toColumn; c++)
                    _worksheet.Values[(r, c)] = value;
        }

        public void SetValue(string value) => Set(value);
        public void SetValue(double value) => Set(value);
        /// <summary>
        /// Borders, fill, alignment and merging are dropped in this stub, while Telerik's
        /// CellSelection applies them to every cell of the range; only SetValue changes the
        /// worksheet here.
        /// </summary>
        public void SetBorders(CellBorders value) { }
        public void SetFill(IFill value) { }
        public void SetHorizontalAlignment(RadHorizontalAlignment value) { }
        public void Merge() { }
    }

    public class Columns
    {
        public ColumnSelection this[int fromIndex, int toIndex] => new ColumnSelection();
    }

    public class ColumnSelection
    {
        /// <summary>
        /// Does nothing in this stub, unlike Telerik's ColumnSelection, which resizes the columns
        /// to fit their content.
        /// </summary>
        public void AutoFitWidth() { }
    }

    public enum RadHorizontalAlignment { Left }

    public enum CellBorderStyle { Thin }

    public enum PatternType { Solid }

    public class ThemableColor
    {
        public ThemableColor(Color color) => LocalValue = color;
        public Color LocalValue { get; }
    }

    public class CellBorder
    {
        public CellBorder(CellBorderStyle style, ThemableColor color)
        {
            Style = style;
            Color = color;
        }

        public CellBorderStyle Style { get; }
        public ThemableColor Color { get; }
    }

    public class CellBorders
    {
        public CellBorders(CellBorder left, CellBorder top, CellBorder right, CellBorder bottom, CellBorder insideHorizontal,
            CellBorder insideVertical, CellBorder diagonalUp, CellBorder diagonalDown)
        {
        }
    }

    public interface IFill
    {
    }

    public class PatternFill : IFill
    {
        public PatternFill(PatternType patternType, Color patternColor, Color backgroundColor)
        {
        }
    }
}
