// Stand-in for QuestPDF: the fluent calls the reports make, building the layout elements of
// Elements.cs.
using QuestPDF.Elements;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent
{
    public sealed class PageDescriptor
    {
        internal PageSize PageSize = Helpers.PageSizes.A4;
        internal float Left, Right, Top, Bottom;
        internal TextStyle Style = TextStyle.Default;
        internal readonly Container HeaderSlot = new(), ContentSlot = new(), FooterSlot = new();

        public void Size(PageSize size) => PageSize = size;
        public void MarginLeft(float value, Unit unit = Unit.Point) => Left = value.ToPoints(unit);
        public void MarginRight(float value, Unit unit = Unit.Point) => Right = value.ToPoints(unit);
        public void MarginTop(float value, Unit unit = Unit.Point) => Top = value.ToPoints(unit);
        public void MarginBottom(float value, Unit unit = Unit.Point) => Bottom = value.ToPoints(unit);
        public void DefaultTextStyle(Func<TextStyle, TextStyle> change) => Style = change(Style);
        public IContainer Header() => HeaderSlot;
        public IContainer Content() => ContentSlot;
        public IContainer Footer() => FooterSlot;
    }

    internal sealed class DocumentContainer : IDocumentContainer
    {
        public readonly List<PageDescriptor> Pages = new();
    }

    public static class DocumentContainerExtensions
    {
        public static void Page(this IDocumentContainer document, Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            ((DocumentContainer)document).Pages.Add(page);
        }
    }

    public sealed class ColumnDescriptor
    {
        internal readonly Elements.Column Column = new();

        public IContainer Item()
        {
            var item = new Container();
            Column.Items.Add(item);
            return item;
        }
    }

    public sealed class RowDescriptor
    {
        internal readonly Elements.Row Row = new();

        public IContainer RelativeItem(float size = 1) => Add(null, size);
        public IContainer ConstantItem(float size, Unit unit = Unit.Point) => Add(size.ToPoints(unit), 0);

        private IContainer Add(double? constant, double relative)
        {
            var item = new Container();
            Row.Items.Add((item, constant, relative));
            return item;
        }
    }

    public sealed class LayersDescriptor
    {
        internal readonly Elements.Layers Layers = new();

        public IContainer Layer() => Add(false);
        public IContainer PrimaryLayer() => Add(true);

        private IContainer Add(bool primary)
        {
            var layer = new Container();
            Layers.Items.Add((layer, primary));
            return layer;
        }
    }

    public interface ITableCellContainer : IContainer { }

    internal sealed class CellContainer : TableCell, ITableCellContainer { }

    public sealed class TableColumnsDefinitionDescriptor
    {
        internal readonly Elements.Table Table;
        internal TableColumnsDefinitionDescriptor(Elements.Table table) => Table = table;

        public void ConstantColumn(float width, Unit unit = Unit.Point) => Table.Columns.Add((width.ToPoints(unit), 0));
        public void RelativeColumn(float width = 1) => Table.Columns.Add((null, width));
    }

    public class TableCellDescriptor
    {
        internal readonly Elements.Table Table;
        internal TableCellDescriptor(Elements.Table table) => Table = table;

        public ITableCellContainer Cell()
        {
            var cell = new CellContainer();
            Table.Cells.Add(cell);
            return cell;
        }
    }

    /// <summary>
    /// Header cells are drawn once, where the grid places them. QuestPDF repeats a table's header
    /// at the top of every page the table spans.
    /// </summary>
    public sealed class TableDescriptor : TableCellDescriptor
    {
        internal TableDescriptor(Elements.Table table) : base(table) { }

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(new TableColumnsDefinitionDescriptor(Table));

        /// <summary>Header cells take their places in the grid like the others.</summary>
        public void Header(Action<TableCellDescriptor> handler) => handler(this);
    }

    public static class TableCellExtensions
    {
        public static ITableCellContainer Row(this ITableCellContainer cell, uint value) { ((TableCell)cell).Row = value; return cell; }
        public static ITableCellContainer Column(this ITableCellContainer cell, uint value) { ((TableCell)cell).Column = value; return cell; }
        public static ITableCellContainer RowSpan(this ITableCellContainer cell, uint value) { ((TableCell)cell).RowSpan = value; return cell; }
        public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint value) { ((TableCell)cell).ColumnSpan = value; return cell; }
    }

    public class TextSpanDescriptor
    {
        internal readonly TextSpan Span;
        internal TextSpanDescriptor(TextSpan span) => Span = span;
        internal void Change(Func<TextStyle, TextStyle> change) => Span.Style = change(Span.Style);
    }

    public sealed class TextBlockDescriptor : TextSpanDescriptor
    {
        internal readonly TextBlock Block;
        internal TextBlockDescriptor(TextBlock block) : base(block.Spans[0]) => Block = block;

        public TextBlockDescriptor AlignLeft() { Block.Alignment = HorizontalAlignment.Left; return this; }
        public TextBlockDescriptor AlignCenter() { Block.Alignment = HorizontalAlignment.Center; return this; }
        public TextBlockDescriptor AlignRight() { Block.Alignment = HorizontalAlignment.Right; return this; }
    }

    public sealed class TextDescriptor
    {
        internal readonly TextBlock Block = new();

        public TextSpanDescriptor Span(string? text) => Add(new TextSpan { Text = text ?? "" });
        public TextSpanDescriptor CurrentPageNumber() => Add(new TextSpan { Dynamic = ctx => ctx.Page.ToString() });
        public TextSpanDescriptor TotalPages() => Add(new TextSpan { Dynamic = ctx => ctx.Pages.ToString() });

        private TextSpanDescriptor Add(TextSpan span)
        {
            Block.Spans.Add(span);
            return new TextSpanDescriptor(span);
        }
    }

    public static class TextSpanDescriptorExtensions
    {
        private static T Set<T>(this T d, Func<TextStyle, TextStyle> change) where T : TextSpanDescriptor { d.Change(change); return d; }
        public static T FontSize<T>(this T d, float size) where T : TextSpanDescriptor => d.Set(s => s.FontSize(size));
        public static T FontColor<T>(this T d, Color color) where T : TextSpanDescriptor => d.Set(s => s.FontColor(color));
        public static T Italic<T>(this T d, bool value = true) where T : TextSpanDescriptor => d.Set(s => s.Italic(value));
        public static T Weight<T>(this T d, FontWeight weight) where T : TextSpanDescriptor => d.Set(s => s with { Weight = weight });
        public static T Thin<T>(this T d) where T : TextSpanDescriptor => d.Weight(FontWeight.Thin);
        public static T ExtraLight<T>(this T d) where T : TextSpanDescriptor => d.Weight(FontWeight.ExtraLight);
        public static T Light<T>(this T d) where T : TextSpanDescriptor => d.Weight(FontWeight.Light);
        public static T NormalWeight<T>(this T d) where T : TextSpanDescriptor => d.Weight(FontWeight.Normal);
        public static T Medium<T>(this T d) where T : TextSpanDescriptor => d.Weight(FontWeight.Medium);
        public static T SemiBold<T>(this T d) where T : TextSpanDescriptor => d.Weight(FontWeight.SemiBold);
        public static T Bold<T>(this T d) where T : TextSpanDescriptor => d.Weight(FontWeight.Bold);
        public static T ExtraBold<T>(this T d) where T : TextSpanDescriptor => d.Weight(FontWeight.ExtraBold);
        public static T Black<T>(this T d) where T : TextSpanDescriptor => d.Weight(FontWeight.Black);
        public static T ExtraBlack<T>(this T d) where T : TextSpanDescriptor => d.Weight(FontWeight.ExtraBlack);
    }

    public static class TextStyleExtensions
    {
        public static TextStyle FontFamily(this TextStyle style, string family) => style with { Family = family };
        public static TextStyle FontSize(this TextStyle style, float size) => style with { Size = size };
        public static TextStyle FontColor(this TextStyle style, Color color) => style with { Color = color };
        public static TextStyle Italic(this TextStyle style, bool value = true) => style with { IsItalic = value };
        public static TextStyle Bold(this TextStyle style) => style with { Weight = FontWeight.Bold };
    }

    public sealed class ImageDescriptor
    {
        /// <summary>
        /// FitArea changes nothing here, because the image element already scales to the largest
        /// size that fits both the width and, when bounded, the height.
        /// </summary>
        public ImageDescriptor FitArea() => this;
    }

    public sealed class LineDescriptor
    {
        internal readonly Line Line;
        internal LineDescriptor(Line line) => Line = line;

        public LineDescriptor LineColor(Color color) { Line.Color = color; return this; }
    }

    public static class ContainerExtensions
    {
        private static T Wrap<T>(IContainer parent, T child) where T : Element => ((Container)parent).Set(child);

        public static IContainer Element(this IContainer parent, Func<IContainer, IContainer> handler) => handler(parent);
        public static void Element(this IContainer parent, Action<IContainer> handler) => handler(parent);

        public static IContainer Padding(this IContainer c, float value, Unit unit = Unit.Point) => Pad(c, value.ToPoints(unit), value.ToPoints(unit), value.ToPoints(unit), value.ToPoints(unit));
        public static IContainer PaddingVertical(this IContainer c, float value, Unit unit = Unit.Point) => Pad(c, 0, value.ToPoints(unit), 0, value.ToPoints(unit));
        public static IContainer PaddingHorizontal(this IContainer c, float value, Unit unit = Unit.Point) => Pad(c, value.ToPoints(unit), 0, value.ToPoints(unit), 0);
        public static IContainer PaddingTop(this IContainer c, float value, Unit unit = Unit.Point) => Pad(c, 0, value.ToPoints(unit), 0, 0);
        public static IContainer PaddingBottom(this IContainer c, float value, Unit unit = Unit.Point) => Pad(c, 0, 0, 0, value.ToPoints(unit));
        public static IContainer PaddingLeft(this IContainer c, float value, Unit unit = Unit.Point) => Pad(c, value.ToPoints(unit), 0, 0, 0);
        public static IContainer PaddingRight(this IContainer c, float value, Unit unit = Unit.Point) => Pad(c, 0, 0, value.ToPoints(unit), 0);
        private static IContainer Pad(IContainer c, double l, double t, double r, double b) => Wrap(c, new Elements.Padding { Left = l, Top = t, Right = r, Bottom = b });

        public static IContainer Border(this IContainer c, float value) => Wrap(c, new Border { Thickness = value });
        public static IContainer BorderColor(this IContainer c, Color color)
        {
            if (c is Border border) border.Color = color;
            return c;
        }

        public static IContainer Background(this IContainer c, Color color) => Wrap(c, new Background { Color = color });

        public static IContainer AlignLeft(this IContainer c) => Aligned(c, a => a.Horizontal = HorizontalAlignment.Left);
        public static IContainer AlignCenter(this IContainer c) => Aligned(c, a => a.Horizontal = HorizontalAlignment.Center);
        public static IContainer AlignRight(this IContainer c) => Aligned(c, a => a.Horizontal = HorizontalAlignment.Right);
        public static IContainer AlignMiddle(this IContainer c) => Aligned(c, a => a.Middle = true);
        private static IContainer Aligned(IContainer c, Action<Align> set)
        {
            var align = c as Align ?? Wrap(c, new Align());
            set(align);
            return align;
        }

        public static IContainer DefaultTextStyle(this IContainer c, Func<TextStyle, TextStyle> change) => Wrap(c, new DefaultStyle { Change = change });
        public static IContainer MaxWidth(this IContainer c, float value, Unit unit = Unit.Point) => Wrap(c, new Constraint { MaxWidth = value.ToPoints(unit) });
        public static IContainer MaxHeight(this IContainer c, float value, Unit unit = Unit.Point) => Wrap(c, new Constraint { MaxHeight = value.ToPoints(unit) });
        public static IContainer Width(this IContainer c, float value, Unit unit = Unit.Point) => Wrap(c, new Constraint { ExactWidth = value.ToPoints(unit) });
        /// <summary>
        /// ScaleToFit returns the container unchanged, so nothing is scaled. QuestPDF shrinks the
        /// content to fit the space available.
        /// </summary>
        public static IContainer ScaleToFit(this IContainer c) => c;
        /// <summary>
        /// The option argument is ignored: the element always takes the widest box of the given
        /// ratio that fits the width and, when bounded, the height. QuestPDF chooses between
        /// FitWidth, FitHeight and FitArea according to the option.
        /// </summary>
        public static IContainer AspectRatio(this IContainer c, float ratio, AspectRatioOption option = AspectRatioOption.FitWidth) => Wrap(c, new Elements.AspectRatio { Ratio = ratio > 0 ? ratio : 1 });
        public static IContainer ShowIf(this IContainer c, bool condition) => Wrap(c, new Elements.ShowIf { Visible = condition });
        public static IContainer ShowOnce(this IContainer c) => Wrap(c, new Elements.ShowOnce());
        public static void PageBreak(this IContainer c) => Wrap(c, new Elements.PageBreak());

        public static ImageDescriptor Image(this IContainer c, Stream? stream)
        {
            var data = new MemoryStream();
            stream?.CopyTo(data);
            return c.Image(data.ToArray());
        }

        public static ImageDescriptor Image(this IContainer c, byte[] data)
        {
            Wrap(c, new Elements.Image { Data = data ?? Array.Empty<byte>() });
            return new ImageDescriptor();
        }

        public static void Svg(this IContainer c, Func<Size, string> source) => Wrap(c, new SvgImage { Source = source });

        public static LineDescriptor LineHorizontal(this IContainer c, float thickness) => new(Wrap(c, new Line { Thickness = thickness }));
        public static LineDescriptor LineVertical(this IContainer c, float thickness) => new(Wrap(c, new Line { Thickness = thickness, Vertical = true }));

        public static TextBlockDescriptor Text(this IContainer c, string? text)
        {
            var block = Wrap(c, new TextBlock());
            block.Spans.Add(new TextSpan { Text = text ?? "" });
            return new TextBlockDescriptor(block);
        }

        public static void Text(this IContainer c, Action<TextDescriptor> content)
        {
            var descriptor = new TextDescriptor();
            content(descriptor);
            Wrap(c, descriptor.Block);
        }

        public static void Column(this IContainer c, Action<ColumnDescriptor> handler)
        {
            var descriptor = new ColumnDescriptor();
            handler(descriptor);
            Wrap(c, descriptor.Column);
        }

        public static void Row(this IContainer c, Action<RowDescriptor> handler)
        {
            var descriptor = new RowDescriptor();
            handler(descriptor);
            Wrap(c, descriptor.Row);
        }

        public static void Table(this IContainer c, Action<TableDescriptor> handler)
        {
            var table = new Elements.Table();
            handler(new TableDescriptor(table));
            Wrap(c, table);
        }

        public static void Layers(this IContainer c, Action<LayersDescriptor> handler)
        {
            var descriptor = new LayersDescriptor();
            handler(descriptor);
            Wrap(c, descriptor.Layers);
        }
    }
}
