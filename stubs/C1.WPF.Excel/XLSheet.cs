// Stand-in for ComponentOne's XLSheetCollection, XLSheet, XLCell and XLCellRange (C1.WPF.Excel): sheets by name, cells by zero-based row and column.
using System.Collections.Generic;
using System.Linq;

namespace C1.WPF.Excel
{
    public class XLSheetCollection
    {
        private readonly List<XLSheet> _sheets = new List<XLSheet>();

        public int Count => _sheets.Count;

        public XLSheet this[int index] => _sheets[index];

        public XLSheet Add(string name)
        {
            var sheet = new XLSheet(name);
            _sheets.Add(sheet);
            return sheet;
        }

        public bool Contains(string name) => _sheets.Any(s => s.Name == name);
    }

    public class XLSheet
    {
        private readonly Dictionary<(int, int), XLCell> _cells = new Dictionary<(int, int), XLCell>();

        public XLSheet(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public List<XLCellRange> MergedCells { get; } = new List<XLCellRange>();

        /// <summary>The cell at row and col (from 0), created empty on first use.</summary>
        public XLCell this[int row, int col]
        {
            get
            {
                if (!_cells.TryGetValue((row, col), out var cell))
                    _cells[(row, col)] = cell = new XLCell();
                return cell;
            }
        }
    }

    public class XLCell
    {
        public object Value { get; set; }

        public XLStyle Style { get; set; }
    }

    public class XLCellRange
    {
        public XLCellRange(int rowFrom, int rowTo, int colFrom, int colTo)
        {
            RowFrom = rowFrom;
            RowTo = rowTo;
            ColumnFrom = colFrom;
            ColumnTo = colTo;
        }

        public int RowFrom { get; }

        public int RowTo { get; }

        public int ColumnFrom { get; }

        public int ColumnTo { get; }
    }
}
