// Stand-in for QuestPDF built on PdfSharpCore: lays the element tree out on pages and writes them with PdfSharpCore.
using PdfSharpCore.Drawing;
using PdfSharpCore.Fonts;
using PdfSharpCore.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace QuestPDF.Elements
{
    internal record struct R(double X, double Y, double W, double H);

    internal record struct Fit(double H, bool Done);

    internal record Ctx(XGraphics G, int Page, int Total, TextStyle Style, int Align);

    internal interface IElement
    {
        // Lays out the element's next part in r and returns its height, or null when nothing fits. With draw
        // set it paints that part and moves past it; an element that is done starts over (headers repeat).
        Fit? Do(Ctx c, R r, bool draw);
    }

    internal class DocumentContainer : IDocumentContainer
    {
        public readonly List<PageDescriptor> Pages = new();
    }

    /// <summary>One container slot: its padding, background, bottom border, alignment and text style around a child.</summary>
    internal class Box : IContainer, IElement
    {
        public IElement? Child;
        public float L, T, Rt, B, Border;
        public string? Bg, BorderColor;
        public int? Align;
        public Func<TextStyle, TextStyle>? Style;

        public Fit? Do(Ctx c, R r, bool draw)
        {
            if (Style != null) c = c with { Style = Style(c.Style) };
            if (Align != null) c = c with { Align = Align.Value };
            if (r.H - T - B < -0.01) return null;
            if (draw && Bg != null) c.G.DrawRectangle(Layout.Brush(Bg), r.X, r.Y, r.W, r.H);
            var f = Child == null ? new Fit(0, true) : Child.Do(c, new R(r.X + L, r.Y + T, r.W - L - Rt, Math.Max(0, r.H - T - B)), draw);
            if (f == null) return null;
            if (draw && Border > 0)
                c.G.DrawLine(new XPen(Layout.Color(BorderColor ?? "#000000"), Border), r.X, r.Y + r.H - Border / 2, r.X + r.W, r.Y + r.H - Border / 2);
            return new Fit(f.Value.H + T + B, f.Value.Done);
        }
    }

    /// <summary>The paths of an SVG (M, L, C, Z in absolute coordinates), scaled from its viewBox to the width.</summary>
    internal class SvgImage : IElement
    {
        private readonly double _width, _height;
        private readonly List<(string Fill, string D)> _paths;

        public SvgImage(string svg)
        {
            var root = XElement.Parse(svg.Trim());
            var box = ((string)root.Attribute("viewBox")!).Split(' ', ',', StringSplitOptions.RemoveEmptyEntries);
            _width = double.Parse(box[2], CultureInfo.InvariantCulture);
            _height = double.Parse(box[3], CultureInfo.InvariantCulture);
            _paths = root.Descendants().Where(e => e.Name.LocalName == "path")
                .Select(e => ((string?)e.Attribute("fill") ?? "#000000", (string)e.Attribute("d")!)).ToList();
        }

        public Fit? Do(Ctx c, R r, bool draw)
        {
            double scale = r.W / _width;
            if (_height * scale > r.H + 0.01) return null;
            if (draw)
                foreach (var (fill, d) in _paths)
                {
                    var path = new XGraphicsPath { FillMode = XFillMode.Alternate };
                    var tokens = Regex.Matches(d, @"[A-Za-z]|-?[\d.]+").Select(m => m.Value).ToList();
                    int i = 0;
                    char command = 'M';
                    XPoint current = default, start = default;
                    XPoint Point() => new(r.X + double.Parse(tokens[i++], CultureInfo.InvariantCulture) * scale,
                        r.Y + double.Parse(tokens[i++], CultureInfo.InvariantCulture) * scale);
                    while (i < tokens.Count)
                    {
                        if (char.IsLetter(tokens[i][0])) command = char.ToUpperInvariant(tokens[i++][0]);
                        switch (command)
                        {
                            case 'M':
                                path.StartFigure();
                                start = current = Point();
                                command = 'L';
                                break;
                            case 'L':
                                var to = Point();
                                path.AddLine(current, to);
                                current = to;
                                break;
                            case 'C':
                                var (c1, c2, end) = (Point(), Point(), Point());
                                path.AddBezier(current, c1, c2, end);
                                current = end;
                                break;
                            case 'Z':
                                path.CloseFigure();
                                current = start;
                                break;
                        }
                    }
                    c.G.DrawPath(Layout.Brush(fill), path);
                }
            return new Fit(_height * scale, true);
        }
    }

    /// <summary>Every font family maps to DejaVu Sans (Debian's fonts-dejavu-core), which has the Turkish letters.</summary>
    internal class DejaVuFonts : IFontResolver
    {
        public string DefaultFontName => Layout.Family;

        // Italics are slanted by PdfSharpCore, as fonts-dejavu-core has no oblique face.
        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
            new(isBold ? "DejaVuSans-Bold" : "DejaVuSans", false, isItalic);

        public byte[] GetFont(string faceName) => File.ReadAllBytes($"/usr/share/fonts/truetype/dejavu/{faceName}.ttf");
    }

    internal static class Layout
    {
        internal const string Family = "DejaVu Sans";

        static Layout() => GlobalFontSettings.FontResolver = new DejaVuFonts();

        internal static XColor Color(string hex)
        {
            // This stub keeps only the low 24 bits, so an eight-digit #AARRGGBB colour loses its
            // alpha, which QuestPDF honours.
            int v = Convert.ToInt32(hex.TrimStart('#'), 16);
            return XColor.FromArgb((v >> 16) & 255, (v >> 8) & 255, v & 255);
        }

        internal static XBrush Brush(string hex) => new XSolidBrush(Color(hex));

        /// <summary>Places cells side by side; all must fit whole. Each is drawn at the height of the tallest.</summary>
        internal static double? Cells(Ctx c, R r, List<(IElement Cell, double Width)> cells, bool draw)
        {
            double h = 0, x = r.X;
            foreach (var (cell, width) in cells)
            {
                var f = cell.Do(c, r with { W = width }, false);
                if (f is not { Done: true }) return null;
                h = Math.Max(h, f.Value.H);
            }
            if (draw)
                foreach (var (cell, width) in cells)
                {
                    cell.Do(c, new R(x, r.Y, width, h), true);
                    x += width;
                }
            return h;
        }

        internal static byte[] Generate(IDocument document)
        {
            // The first pass only counts the pages, so that the second one can print the total on each.
            int total = Render(document, 0, out _);
            Render(document, total, out var pdf);
            using var stream = new MemoryStream();
            pdf.Save(stream);
            return stream.ToArray();
        }

        private static int Render(IDocument document, int total, out PdfDocument pdf)
        {
            var container = new DocumentContainer();
            // This stub never calls GetMetadata, so no title, author or other metadata reaches the
            // PDF, unlike QuestPDF, which writes it.
            document.Compose(container);
            pdf = new PdfDocument();
            int number = 0;
            foreach (var p in container.Pages)
            {
                double m = p.MarginValue, width = p.Dim.Width - 2 * m, height = p.Dim.Height;
                for (bool done = false; !done;)
                {
                    var page = pdf.AddPage();
                    page.Width = p.Dim.Width;
                    page.Height = height;
                    using var g = XGraphics.FromPdfPage(page);
                    var c = new Ctx(g, ++number, total, p.Style(new TextStyle()), 0);
                    double header = p.HeaderBox.Do(c, new R(m, m, width, height), false)!.Value.H;
                    double footer = p.FooterBox.Do(c, new R(m, m, width, height), false)!.Value.H;
                    var body = new R(m, m + header, width, height - 2 * m - header - footer);
                    // Here, content that cannot fit even on an empty page throws
                    // InvalidOperationException, where QuestPDF throws its own
                    // DocumentLayoutException.
                    var f = p.ContentBox.Do(c, body, false) ?? throw new InvalidOperationException($"Page {number}: the content does not fit on the page.");
                    p.HeaderBox.Do(c, new R(m, m, width, header), true);
                    p.ContentBox.Do(c, body with { H = f.H }, true);
                    p.FooterBox.Do(c, new R(m, height - m - footer, width, footer), true);
                    done = f.Done;
                }
            }
            return number;
        }
    }
}
