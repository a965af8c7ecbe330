// Stand-in for QuestPDF: the layout elements behind the fluent calls; each measures itself for a
// width and draws into a rectangle on a PDFsharp page.
using PdfSharp.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Elements
{
    internal sealed class Ctx
    {
        public XGraphics Gfx = null!;
        public TextStyle Style = TextStyle.Default;
        public int Page = 1;
        public int Pages = 1;

        public Ctx With(TextStyle style) => new() { Gfx = Gfx, Style = style, Page = Page, Pages = Pages };
    }

    internal abstract class Element
    {
        /// <summary>The natural size within the given width and height.</summary>
        public abstract XSize Measure(Ctx ctx, double width, double height);
        public abstract void Draw(Ctx ctx, XRect rect);
        public virtual bool BreaksPage => false;
        public static XColor ToX(Color c) => XColor.FromArgb(c.Alpha, c.Red, c.Green, c.Blue);
    }

    /// <summary>A slot holding at most one child; wrappers decorate their child.</summary>
    internal class Container : Element, IContainer
    {
        public Element? Child;

        public T Set<T>(T child) where T : Element
        {
            // Here a second child replaces the first. QuestPDF throws when a single-child
            // container is given a second child.
            Child = child;
            return child;
        }

        public override XSize Measure(Ctx ctx, double width, double height) => Child?.Measure(ctx, width, height) ?? new XSize(0, 0);
        public override void Draw(Ctx ctx, XRect rect) => Child?.Draw(ctx, rect);
        public override bool BreaksPage => Child?.BreaksPage ?? false;
    }

    internal sealed class Padding : Container
    {
        public double Left, Top, Right, Bottom;

        public override XSize Measure(Ctx ctx, double width, double height)
        {
            var s = base.Measure(ctx, Math.Max(0, width - Left - Right), Math.Max(0, height - Top - Bottom));
            return new XSize(s.Width + Left + Right, s.Height + Top + Bottom);
        }

        public override void Draw(Ctx ctx, XRect rect) =>
            base.Draw(ctx, new XRect(rect.X + Left, rect.Y + Top, Math.Max(0, rect.Width - Left - Right), Math.Max(0, rect.Height - Top - Bottom)));
    }

    internal sealed class Border : Container
    {
        public double Thickness;
        public Color Color = "#000000";

        public override void Draw(Ctx ctx, XRect rect)
        {
            base.Draw(ctx, rect);
            if (Thickness > 0)
                ctx.Gfx.DrawRectangle(new XPen(ToX(Color), Thickness), rect);
        }
    }

    internal sealed class Background : Container
    {
        public Color Color;

        public override void Draw(Ctx ctx, XRect rect)
        {
            ctx.Gfx.DrawRectangle(new XSolidBrush(ToX(Color)), rect);
            base.Draw(ctx, rect);
        }
    }

    internal sealed class Align : Container
    {
        public HorizontalAlignment? Horizontal;
        public bool Middle;

        public override XSize Measure(Ctx ctx, double width, double height)
        {
            var s = base.Measure(ctx, width, height);
            return new XSize(Horizontal == null ? s.Width : width, s.Height);
        }

        public override void Draw(Ctx ctx, XRect rect)
        {
            var s = base.Measure(ctx, rect.Width, rect.Height);
            var x = Horizontal switch
            {
                HorizontalAlignment.Center => rect.X + (rect.Width - s.Width) / 2,
                HorizontalAlignment.Right => rect.Right - s.Width,
                HorizontalAlignment.Left => rect.X,
                _ => rect.X
            };
            var w = Horizontal == null ? rect.Width : s.Width;
            var y = Middle ? rect.Y + (rect.Height - s.Height) / 2 : rect.Y;
            var h = Middle ? s.Height : rect.Height;
            base.Draw(ctx, new XRect(x, y, w, h));
        }
    }

    internal sealed class DefaultStyle : Container
    {
        public Func<TextStyle, TextStyle> Change = s => s;

        private Ctx Inner(Ctx ctx) => ctx.With(Change(TextStyle.Default).Over(ctx.Style));
        public override XSize Measure(Ctx ctx, double width, double height) => base.Measure(Inner(ctx), width, height);
        public override void Draw(Ctx ctx, XRect rect) => base.Draw(Inner(ctx), rect);
    }

    internal sealed class Constraint : Container
    {
        public double? MaxWidth, MaxHeight, ExactWidth;

        public override XSize Measure(Ctx ctx, double width, double height)
        {
            var w = Math.Min(ExactWidth ?? width, MaxWidth ?? width);
            var h = Math.Min(height, MaxHeight ?? height);
            var s = base.Measure(ctx, w, h);
            return new XSize(ExactWidth ?? Math.Min(s.Width, w), Math.Min(s.Height, h));
        }

        public override void Draw(Ctx ctx, XRect rect) =>
            base.Draw(ctx, new XRect(rect.X, rect.Y, Math.Min(ExactWidth ?? rect.Width, MaxWidth ?? rect.Width), Math.Min(rect.Height, MaxHeight ?? rect.Height)));
    }

    internal sealed class AspectRatio : Container
    {
        public double Ratio = 1;

        public override XSize Measure(Ctx ctx, double width, double height)
        {
            var w = double.IsFinite(height) ? Math.Min(width, height * Ratio) : width;
            return new XSize(w, w / Ratio);
        }

        public override void Draw(Ctx ctx, XRect rect)
        {
            var w = Math.Min(rect.Width, rect.Height * Ratio);
            base.Draw(ctx, new XRect(rect.X, rect.Y, w, w / Ratio));
        }
    }

    internal sealed class ShowIf : Container
    {
        public bool Visible;
        public override XSize Measure(Ctx ctx, double width, double height) => Visible ? base.Measure(ctx, width, height) : new XSize(0, 0);
        public override void Draw(Ctx ctx, XRect rect) { if (Visible) base.Draw(ctx, rect); }
    }

    /// <summary>Shown on the first page only (the page header uses it).</summary>
    internal sealed class ShowOnce : Container
    {
        public override XSize Measure(Ctx ctx, double width, double height) => ctx.Page == 1 ? base.Measure(ctx, width, height) : new XSize(0, 0);
        public override void Draw(Ctx ctx, XRect rect) { if (ctx.Page == 1) base.Draw(ctx, rect); }
    }

    internal sealed class PageBreak : Element
    {
        public override XSize Measure(Ctx ctx, double width, double height) => new(0, 0);
        public override void Draw(Ctx ctx, XRect rect) { }
        public override bool BreaksPage => true;
    }

    internal sealed class Line : Element
    {
        public bool Vertical;
        public double Thickness;
        public Color Color = "#000000";

        public override XSize Measure(Ctx ctx, double width, double height) => Vertical ? new XSize(Thickness, 0) : new XSize(width, Thickness);

        public override void Draw(Ctx ctx, XRect rect)
        {
            var pen = new XPen(ToX(Color), Thickness);
            if (Vertical)
                ctx.Gfx.DrawLine(pen, rect.X + Thickness / 2, rect.Y, rect.X + Thickness / 2, rect.Bottom);
            else
                ctx.Gfx.DrawLine(pen, rect.X, rect.Y + Thickness / 2, rect.Right, rect.Y + Thickness / 2);
        }
    }

    internal sealed class Image : Element
    {
        public byte[] Data = Array.Empty<byte>();
        private XImage? _image;
        private bool _loaded;

        private XImage? Load()
        {
            if (!_loaded)
            {
                _loaded = true;
                // An image that cannot be decoded draws nothing in this stub, whereas QuestPDF
                // throws when given image data it cannot decode.
                try { _image = Data.Length == 0 ? null : XImage.FromStream(new MemoryStream(Data)); }
                catch (Exception) { _image = null; } // an unreadable picture leaves its place empty
            }
            return _image;
        }

        public override XSize Measure(Ctx ctx, double width, double height)
        {
            if (Load() is not { } img || img.PointWidth <= 0 || img.PointHeight <= 0)
                return new XSize(0, 0);
            var scale = width / img.PointWidth;
            if (double.IsFinite(height))
                scale = Math.Min(scale, height / img.PointHeight);
            return new XSize(img.PointWidth * scale, img.PointHeight * scale);
        }

        public override void Draw(Ctx ctx, XRect rect)
        {
            var s = Measure(ctx, rect.Width, rect.Height);
            if (_image != null && s.Width > 0)
                ctx.Gfx.DrawImage(_image, rect.X, rect.Y, s.Width, s.Height);
        }
    }

    /// <summary>An SVG drawn for the size it is given, rasterised through Svg.Skia.</summary>
    internal sealed class SvgImage : Element
    {
        public Func<Size, string> Source = _ => "";

        public override XSize Measure(Ctx ctx, double width, double height) => new(width, double.IsFinite(height) ? height : width / 2);

        public override void Draw(Ctx ctx, XRect rect)
        {
            var svgText = Source(new Size((float)rect.Width, (float)rect.Height));
            using var svg = new Svg.Skia.SKSvg();
            using var svgStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(svgText));
            if (svg.Load(svgStream) == null)
                return;
            using var png = new MemoryStream();
            // Three pixels per point keep lines and text sharp in print.
            svg.Save(png, SkiaSharp.SKColors.White, SkiaSharp.SKEncodedImageFormat.Png, 100, 3f, 3f);
            png.Position = 0;
            ctx.Gfx.DrawImage(XImage.FromStream(png), rect);
        }
    }

    internal sealed class Column : Element
    {
        public readonly List<Container> Items = new();

        public override XSize Measure(Ctx ctx, double width, double height)
        {
            double w = 0, h = 0;
            foreach (var s in Items.Select(i => i.Measure(ctx, width, double.PositiveInfinity)))
            {
                w = Math.Max(w, s.Width);
                h += s.Height;
            }
            return new XSize(w, h);
        }

        public override void Draw(Ctx ctx, XRect rect)
        {
            var y = rect.Y;
            foreach (var item in Items)
            {
                var h = item.Measure(ctx, rect.Width, double.PositiveInfinity).Height;
                item.Draw(ctx, new XRect(rect.X, y, rect.Width, h));
                y += h;
            }
        }

        public override bool BreaksPage => Items.Any(i => i.BreaksPage);
    }

    internal sealed class Row : Element
    {
        public readonly List<(Container Item, double? Constant, double Relative)> Items = new();

        private double[] Widths(double width)
        {
            var rest = Math.Max(0, width - Items.Sum(i => i.Constant ?? 0));
            var weights = Items.Sum(i => i.Constant == null ? i.Relative : 0);
            return Items.Select(i => i.Constant ?? (weights > 0 ? rest * i.Relative / weights : 0)).ToArray();
        }

        public override XSize Measure(Ctx ctx, double width, double height)
        {
            var widths = Widths(width);
            var h = Items.Select((i, n) => i.Item.Measure(ctx, widths[n], height).Height).DefaultIfEmpty(0).Max();
            return new XSize(width, h);
        }

        public override void Draw(Ctx ctx, XRect rect)
        {
            var widths = Widths(rect.Width);
            var x = rect.X;
            for (var n = 0; n < Items.Count; n++)
            {
                Items[n].Item.Draw(ctx, new XRect(x, rect.Y, widths[n], rect.Height));
                x += widths[n];
            }
        }

        public override bool BreaksPage => Items.Any(i => i.Item.BreaksPage);
    }

    internal sealed class Layers : Element
    {
        public readonly List<(Container Layer, bool Primary)> Items = new();

        /// <summary>
        /// With no primary layer this measures as zero size, and with several it uses the first.
        /// QuestPDF requires exactly one primary layer and throws otherwise.
        /// </summary>
        public override XSize Measure(Ctx ctx, double width, double height) =>
            Items.Where(l => l.Primary).Select(l => l.Layer.Measure(ctx, width, height)).FirstOrDefault();

        public override void Draw(Ctx ctx, XRect rect)
        {
            foreach (var layer in Items)
                layer.Layer.Draw(ctx, rect);
        }
    }

    internal class TableCell : Container
    {
        public uint? Row, Column;
        public uint RowSpan = 1, ColumnSpan = 1;
        internal int R, C; // placed position, 0-based
    }

    /// <summary>A grid: cells at given or next free positions, rows as tall as their highest cell.</summary>
    internal sealed class Table : Element
    {
        public readonly List<(double? Constant, double Relative)> Columns = new();
        public readonly List<TableCell> Cells = new();

        private int Place()
        {
            var taken = new HashSet<(int, int)>();
            int row = 0, col = 0, rows = 0, count = Math.Max(1, Columns.Count);
            foreach (var cell in Cells)
            {
                // Rows and columns count from 1; a 0 in either leaves the cell to be placed here.
                var given = (cell.Row != null || cell.Column != null) && cell.Row != 0 && cell.Column != 0;
                if (given)
                {
                    cell.R = (int)(cell.Row ?? 1) - 1;
                    cell.C = (int)(cell.Column ?? 1) - 1;
                }
                else
                {
                    while (taken.Contains((row, col)) || col + cell.ColumnSpan > count && col > 0)
                    {
                        if (++col >= count) { col = 0; row++; }
                    }
                    cell.R = row;
                    cell.C = col;
                }
                for (var r = 0; r < cell.RowSpan; r++)
                    for (var c = 0; c < cell.ColumnSpan; c++)
                        taken.Add((cell.R + r, cell.C + c));
                rows = Math.Max(rows, cell.R + (int)cell.RowSpan);
                if (!given)
                {
                    col = cell.C + (int)cell.ColumnSpan;
                    row = cell.R;
                    if (col >= count) { col = 0; row++; }
                }
            }
            return rows;
        }

        private (double[] X, double[] Y) Grid(Ctx ctx, double width)
        {
            var rows = Place();
            var rest = Math.Max(0, width - Columns.Sum(c => c.Constant ?? 0));
            var weights = Columns.Sum(c => c.Constant == null ? c.Relative : 0);
            var x = new double[Columns.Count + 1];
            for (var c = 0; c < Columns.Count; c++)
                x[c + 1] = x[c] + (Columns[c].Constant ?? (weights > 0 ? rest * Columns[c].Relative / weights : 0));
            double X(int c) => x[Math.Min(c, Columns.Count)];
            var heights = new double[rows];
            foreach (var cell in Cells.OrderBy(c => c.RowSpan))
            {
                var h = cell.Measure(ctx, X(cell.C + (int)cell.ColumnSpan) - X(cell.C), double.PositiveInfinity).Height;
                var last = cell.R + (int)cell.RowSpan - 1;
                var have = heights.Skip(cell.R).Take((int)cell.RowSpan).Sum();
                if (h > have) heights[last] += h - have;
            }
            var y = new double[rows + 1];
            for (var r = 0; r < rows; r++)
                y[r + 1] = y[r] + heights[r];
            return (x, y);
        }

        public override XSize Measure(Ctx ctx, double width, double height)
        {
            var (_, y) = Grid(ctx, width);
            return new XSize(width, y[^1]);
        }

        public override void Draw(Ctx ctx, XRect rect)
        {
            var (x, y) = Grid(ctx, rect.Width);
            double X(int c) => x[Math.Min(c, Columns.Count)];
            foreach (var cell in Cells)
            {
                var bottom = y[Math.Min(cell.R + (int)cell.RowSpan, y.Length - 1)];
                cell.Draw(ctx, new XRect(rect.X + X(cell.C), rect.Y + y[cell.R], X(cell.C + (int)cell.ColumnSpan) - X(cell.C), bottom - y[cell.R]));
            }
        }
    }

    internal sealed class TextSpan
    {
        public string Text = "";
        public Func<Ctx, string>? Dynamic;
        public TextStyle Style = TextStyle.Default;
    }

    /// <summary>A paragraph of styled spans, wrapped at word boundaries.</summary>
    internal sealed class TextBlock : Element
    {
        public readonly List<TextSpan> Spans = new();
        public HorizontalAlignment Alignment = HorizontalAlignment.Left;

        private List<(double Width, double Height, List<(string Text, XFont Font, XColor Color, double Width)> Parts)> Lines(Ctx ctx, double width)
        {
            var lines = new List<(double, double, List<(string, XFont, XColor, double)>)>();
            var parts = new List<(string, XFont, XColor, double)>();
            double lineW = 0, lineH = 0;
            foreach (var span in Spans)
            {
                var style = span.Style.Over(ctx.Style);
                var font = Fonts.Get(style);
                var color = Element.ToX(style.Color ?? "#000000");
                var text = span.Dynamic?.Invoke(ctx) ?? span.Text;
                lineH = Math.Max(lineH, font.GetHeight());
                foreach (var word in System.Text.RegularExpressions.Regex.Split(text, @"(?<=\s)"))
                {
                    if (word.Length == 0) continue;
                    var w = ctx.Gfx.MeasureString(word, font).Width;
                    if (lineW > 0 && lineW + ctx.Gfx.MeasureString(word.TrimEnd(), font).Width > width + 0.01)
                    {
                        lines.Add((lineW, lineH, parts));
                        parts = new List<(string, XFont, XColor, double)>();
                        lineW = 0;
                        lineH = font.GetHeight();
                    }
                    parts.Add((word, font, color, w));
                    lineW += w;
                }
            }
            if (parts.Count > 0 || lines.Count == 0)
                lines.Add((lineW, lineH, parts));
            return lines;
        }

        public override XSize Measure(Ctx ctx, double width, double height)
        {
            var lines = Lines(ctx, width);
            return new XSize(Math.Min(width, lines.Max(l => l.Width)), lines.Sum(l => l.Height));
        }

        public override void Draw(Ctx ctx, XRect rect)
        {
            var y = rect.Y;
            foreach (var (lineWidth, lineHeight, parts) in Lines(ctx, rect.Width))
            {
                var x = Alignment switch
                {
                    HorizontalAlignment.Center => rect.X + (rect.Width - lineWidth) / 2,
                    HorizontalAlignment.Right => rect.Right - lineWidth,
                    _ => rect.X
                };
                foreach (var (text, font, color, w) in parts)
                {
                    ctx.Gfx.DrawString(text, font, new XSolidBrush(color), x, y, XStringFormats.TopLeft);
                    x += w;
                }
                y += lineHeight;
            }
        }
    }
}
