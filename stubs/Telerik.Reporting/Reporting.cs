// Stand-in for Telerik Reporting (Telerik.Reporting): report definitions (sections, text boxes, pictures, panels, tables, lists, graphs, object data sources) that keep what the designer code sets; no report is rendered, printed or exported.
using System;
using System.Collections.Generic;
using Telerik.Reporting.Drawing;
using Telerik.Reporting.Drawing.Shapes;

namespace Telerik.Reporting
{
    public enum DockingStyle { None, Top, Bottom, Left, Right, Fill }
    public enum SortDirection { Asc, Desc }
    /// <summary>
    /// Only Equal is defined in this stub, unlike Telerik's FilterOperator, which also has other
    /// comparisons such as NotEqual and Like.
    /// </summary>
    public enum FilterOperator { Equal }
    public enum GraphItemPosition { TopLeft, TopCenter, TopRight, MiddleLeft, MiddleRight, BottomLeft, BottomCenter, BottomRight }
    public enum GraphAxisTickMarkDisplayType { None, Inside, Outside, Cross }
    public enum GraphAxisTitlePlacement { Auto, Centered, Near, Far }
    public enum GraphScaleCrossAxisPosition { Auto, AtMinimum, AtMaximum, Specific }
    public enum PageNumberingStyle { Continue, ResetNumbering, ResetNumberingAndCount }

    public class ItemList<T> : List<T>
    {
        public new void AddRange(IEnumerable<T> items) => base.AddRange(items);
    }

    public class Binding
    {
        public Binding(string propertyPath, string expression)
        {
            PropertyPath = propertyPath;
            Expression = expression;
        }

        public string PropertyPath { get; }
        public string Expression { get; }
    }

    public class Filter
    {
        public Filter(string expression, FilterOperator @operator, string value)
        {
            Expression = expression;
            Operator = @operator;
            Value = value;
        }

        public string Expression { get; }
        public FilterOperator Operator { get; }
        public string Value { get; }
    }

    public class FormattingRule
    {
        public ItemList<Filter> Filters { get; } = new ItemList<Filter>();
        public Style Style { get; } = new Style();
    }

    public class Grouping
    {
        public Grouping(string expression) => Expression = expression;
        public string Expression { get; }
    }

    public class Sorting
    {
        public Sorting(string expression, SortDirection direction)
        {
            Expression = expression;
            Direction = direction;
        }

        public string Expression { get; }
        public SortDirection Direction { get; }
    }

    public abstract class ReportObject
    {
        public string Name { get; set; }
    }

    public abstract class ReportItemBase : ReportObject
    {
        public Style Style { get; } = new Style();
        public string StyleName { get; set; }
        public bool Visible { get; set; } = true;
        public ItemList<Binding> Bindings { get; } = new ItemList<Binding>();
        public ItemList<FormattingRule> ConditionalFormatting { get; } = new ItemList<FormattingRule>();
        public ItemList<ReportItemBase> Items { get; } = new ItemList<ReportItemBase>();
    }

    public abstract class ReportItem : ReportItemBase
    {
        public PointU Location { get; set; }
        public SizeU Size { get; set; }
        public DockingStyle Docking { get; set; }
        public Unit Width { get => Size.Width; set => Size = new SizeU(value, Size.Height); }
        public Unit Height { get => Size.Height; set => Size = new SizeU(Size.Width, value); }
    }

    public abstract class SectionBase : ReportItemBase
    {
        public Unit Height { get; set; }
        public bool CanShrink { get; set; }
    }

    public class PageHeaderSection : SectionBase
    {
        public bool PrintOnLastPage { get; set; } = true;
    }

    public class PageFooterSection : SectionBase
    {
    }

    public class DetailSection : SectionBase
    {
    }

    public abstract class TextItemBase : ReportItem
    {
        public string Value { get; set; }
        public bool CanGrow { get; set; }
        public bool CanShrink { get; set; }
        public bool TextWrap { get; set; } = true;
    }

    public class TextBox : TextItemBase
    {
    }

    public class HtmlTextBox : TextItemBase
    {
    }

    public class PictureBox : ReportItem
    {
        public object Value { get; set; }
        public string MimeType { get; set; }
        public ImageSizeMode Sizing { get; set; }
    }

    public class Shape : ReportItem
    {
        public ShapeBase ShapeType { get; set; }
    }

    public class Panel : ReportItem
    {
    }

    public class TableBodyColumn
    {
        public TableBodyColumn(Unit width) => Width = width;
        public Unit Width { get; set; }
    }

    public class TableBodyRow
    {
        public TableBodyRow(Unit height) => Height = height;
        public Unit Height { get; set; }
    }

    public class TableBody
    {
        public ItemList<TableBodyColumn> Columns { get; } = new ItemList<TableBodyColumn>();
        public ItemList<TableBodyRow> Rows { get; } = new ItemList<TableBodyRow>();

        /// <summary>Cell contents by (row, column).</summary>
        public Dictionary<(int Row, int Column), ReportItem> Cells { get; } = new Dictionary<(int, int), ReportItem>();

        /// <summary>
        /// rowSpan and columnSpan are ignored in this stub, and the item is stored only under its
        /// (row, column) key, whereas Telerik's table body makes the cell span that many rows and
        /// columns.
        /// </summary>
        public void SetCellContent(int rowIndex, int columnIndex, ReportItem item, int rowSpan = 1, int columnSpan = 1) =>
            Cells[(rowIndex, columnIndex)] = item;
    }

    public class TableGroup : ReportObject
    {
        public bool Visible { get; set; } = true;
        public ReportItem ReportItem { get; set; }
        public ItemList<Grouping> Groupings { get; } = new ItemList<Grouping>();
    }

    public class Table : ReportItem
    {
        public object DataSource { get; set; }
        public TableBody Body { get; } = new TableBody();
        public ItemList<TableGroup> ColumnGroups { get; } = new ItemList<TableGroup>();
        public ItemList<TableGroup> RowGroups { get; } = new ItemList<TableGroup>();
    }

    public class List : Table
    {
    }

    public class ObjectDataSourceParameter
    {
        public ObjectDataSourceParameter() { }
        public ObjectDataSourceParameter(string name, Type type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }

        public string Name { get; set; }
        public Type Type { get; set; }
        public object Value { get; set; }
    }

    public class ObjectDataSourceParameterCollection : ItemList<ObjectDataSourceParameter>
    {
        public void Add(string name, Type type, object value) => Add(new ObjectDataSourceParameter(name, type, value));
    }

    public abstract class DataSource : ReportObject
    {
    }

    public abstract class ObjectDataSourceBase : DataSource
    {
        public object DataSource { get; set; }
        public string DataMember { get; set; }
        public ObjectDataSourceParameterCollection Parameters { get; } = new ObjectDataSourceParameterCollection();
    }

    public class ObjectDataSource : ObjectDataSourceBase
    {
    }

    public class PageSettings
    {
        public MarginsU Margins { get; set; }
        public System.Drawing.Printing.PaperKind PaperKind { get; set; }
        public bool Landscape { get; set; }
        public bool ContinuousPaper { get; set; }
    }

    public class Group : ReportObject
    {
    }

    public class Report : ReportItemBase
    {
        public PageSettings PageSettings { get; } = new PageSettings();
        public ItemList<StyleRule> StyleSheet { get; } = new ItemList<StyleRule>();
        public ItemList<Group> Groups { get; } = new ItemList<Group>();
        public object DataSource { get; set; }
        public Unit Width { get; set; }
        public PageNumberingStyle PageNumberingStyle { get; set; }
    }
}
