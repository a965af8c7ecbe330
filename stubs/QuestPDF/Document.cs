// Stand-in for QuestPDF: Document.Create and GeneratePdf, which lays the pages out and writes a
// real PDF through PDFsharp.
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace QuestPDF.Fluent
{
    public sealed class Document
    {
        private readonly DocumentContainer _container = new();

        public static Document Create(Action<IDocumentContainer> handler)
        {
            var document = new Document();
            handler(document._container);
            return document;
        }

        public byte[] GeneratePdf()
        {
            using var stream = new MemoryStream();
            GeneratePdf(stream);
            return stream.ToArray();
        }

        public void GeneratePdf(string filePath) => File.WriteAllBytes(filePath, GeneratePdf());

        /// <summary>
        /// Content items go onto a page in order while they fit; an item holding a page break
        /// ends its page; the header is measured for each page (ShowOnce drops it after the first).
        /// </summary>
        public void GeneratePdf(Stream stream)
        {
            Fonts.Register();
            using var pdf = new PdfDocument();
            foreach (var page in _container.Pages)
            {
                var width = page.PageSize.Width - page.Left - page.Right;
                using var measure = XGraphics.CreateMeasureContext(new XSize(page.PageSize.Width, page.PageSize.Height), XGraphicsUnit.Point, XPageDirection.Downwards);
                var ctx = new Ctx { Gfx = measure, Style = page.Style.Over(Fonts.Base) };
                var items = Unwrap(page.ContentSlot);

                // Lay out: which items go on which page.
                var pages = new List<List<(Container Item, double Height)>> { new() };
                double used = 0;
                foreach (var item in items)
                {
                    ctx.Page = pages.Count;
                    var room = page.PageSize.Height - page.Top - page.Bottom
                               - page.HeaderSlot.Measure(ctx, width, double.PositiveInfinity).Height
                               - page.FooterSlot.Measure(ctx, width, double.PositiveInfinity).Height;
                    // Each content item is placed whole on one page. Where QuestPDF splits content
                    // such as long text or a column across pages, this stub moves an item that
                    // does not fit onto a new page and scales an item taller than a page down to
                    // fit on it.
                    var height = item.Measure(ctx, width, double.PositiveInfinity).Height;
                    if (used > 0 && used + height > room)
                    {
                        pages.Add(new());
                        used = 0;
                    }
                    pages[^1].Add((item, height));
                    used += height;
                    // A page break anywhere inside a content item, for instance nested in an inner
                    // column, starts the next page only after that whole item. QuestPDF breaks at
                    // the page break itself.
                    if (item.BreaksPage)
                    {
                        pages.Add(new());
                        used = 0;
                    }
                }
                if (pages.Count > 1 && pages[^1].Count == 0)
                    pages.RemoveAt(pages.Count - 1);

                // Draw.
                for (var n = 0; n < pages.Count; n++)
                {
                    var pdfPage = pdf.AddPage();
                    pdfPage.Width = XUnit.FromPoint(page.PageSize.Width);
                    pdfPage.Height = XUnit.FromPoint(page.PageSize.Height);
                    using var gfx = XGraphics.FromPdfPage(pdfPage);
                    var draw = new Ctx { Gfx = gfx, Style = ctx.Style, Page = n + 1, Pages = pages.Count };
                    var header = page.HeaderSlot.Measure(draw, width, double.PositiveInfinity).Height;
                    page.HeaderSlot.Draw(draw, new XRect(page.Left, page.Top, width, header));
                    var footer = page.FooterSlot.Measure(draw, width, double.PositiveInfinity).Height;
                    page.FooterSlot.Draw(draw, new XRect(page.Left, page.PageSize.Height - page.Bottom - footer, width, footer));
                    var y = page.Top + header;
                    var room = page.PageSize.Height - page.Bottom - footer - y;
                    foreach (var (item, height) in pages[n])
                    {
                        // An item taller than a whole page is shrunk onto it.
                        var scale = height > room ? room / height : 1;
                        var state = gfx.Save();
                        gfx.TranslateTransform(page.Left, y);
                        gfx.ScaleTransform(scale);
                        item.Draw(draw, new XRect(0, 0, width / scale, height));
                        gfx.Restore(state);
                        y += height * scale;
                    }
                }
            }
            pdf.Save(stream, false);
        }

        /// <summary>The items of the content column, or the content as one item.</summary>
        private static List<Container> Unwrap(Container content) =>
            content.Child is Elements.Column column ? column.Items : new List<Container> { content };
    }
}

namespace QuestPDF.Elements
{
    /// <summary>Fonts from the system: Arial where Windows has it, else DejaVu Sans or Liberation Sans.</summary>
    internal sealed class Fonts : IFontResolver
    {
        public static readonly TextStyle Base = new() { Family = "Arial", Size = 12, Color = "#000000", Weight = FontWeight.Normal, IsItalic = false };

        private static readonly string[][] Faces =
        {
            // regular, bold, italic, bold italic
            new[] { @"C:\Windows\Fonts\arial.ttf", @"C:\Windows\Fonts\arialbd.ttf", @"C:\Windows\Fonts\ariali.ttf", @"C:\Windows\Fonts\arialbi.ttf" },
            new[] { "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf", "/usr/share/fonts/truetype/dejavu/DejaVuSans-Oblique.ttf", "/usr/share/fonts/truetype/dejavu/DejaVuSans-BoldOblique.ttf" },
            new[] { "/usr/share/fonts/truetype/liberation/LiberationSans-Regular.ttf", "/usr/share/fonts/truetype/liberation/LiberationSans-Bold.ttf", "/usr/share/fonts/truetype/liberation/LiberationSans-Italic.ttf", "/usr/share/fonts/truetype/liberation/LiberationSans-BoldItalic.ttf" }
        };

        private static readonly Dictionary<(float, bool, bool), XFont> Cache = new();
        private static readonly object Lock = new();

        public static void Register()
        {
            lock (Lock)
            {
                if (GlobalFontSettings.FontResolver == null)
                    GlobalFontSettings.FontResolver = new Fonts();
            }
        }

        public static XFont Get(TextStyle style)
        {
            // The style's font family is not used, and every weight becomes either regular or
            // bold, so all text comes out in one system sans face. QuestPDF applies the chosen
            // family and the finer weights the font provides.
            var key = (style.Size ?? 12, (style.Weight ?? FontWeight.Normal) >= FontWeight.SemiBold, style.IsItalic ?? false);
            lock (Lock)
            {
                if (!Cache.TryGetValue(key, out var font))
                    Cache[key] = font = new XFont("Report", key.Item1, (key.Item2 ? XFontStyleEx.Bold : 0) | (key.Item3 ? XFontStyleEx.Italic : 0));
                return font;
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) => new($"face{(bold ? 1 : 0) + (italic ? 2 : 0)}");

        public byte[] GetFont(string faceName)
        {
            var index = faceName[^1] - '0';
            var set = Faces.FirstOrDefault(f => File.Exists(f[0])) ?? throw new FileNotFoundException("No Arial, DejaVu Sans or Liberation Sans font on this system");
            return File.ReadAllBytes(File.Exists(set[index]) ? set[index] : set[0]);
        }
    }
}
