/*
 * CSV export of a report grid: the visible bound columns in on-screen order, a header row and one
 * row per item, written to a file the user picks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Win32;
using Telerik.Windows.Controls;

namespace Privivia.ObdeRex.Reports
{
    public static class RadGridViewExtensions
    {
        public static void ToCsv(this RadGridView grid)
        {
            var saveFileDialog = new SaveFileDialog { Filter = "CSV files|*.csv|All files (*.*)|*.*" };
            if (!saveFileDialog.ShowDialog().GetValueOrDefault())
                return;

            var columns = grid.Columns.OfType<GridViewBoundColumnBase>().Where(c => c.IsVisible).OrderBy(c => c.DisplayIndex).ToList();
            var lines = new List<string> { string.Join(",", columns.Select(c => Quote((c.Header as TextBlock)?.Text ?? c.Header?.ToString()))) };
            lines.AddRange(grid.Items.Cast<object>().Select(item => string.Join(",", columns.Select(c => Quote(c.GetValueForItem(item)?.ToString())))));
            File.WriteAllLines(saveFileDialog.FileName, lines);
        }

        private static string Quote(string value)
        {
            value ??= string.Empty;
            return value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
