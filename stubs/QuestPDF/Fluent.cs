// Stand-in for QuestPDF built on PdfSharpCore: the fluent calls of the reports, each building a layout element.
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System.Text.RegularExpressions;

namespace QuestPDF.Fluent
{
    public class PageDescriptor
    {
        internal float MarginValue;
        internal PageSize Dim = PageSizes.A4;
        internal Func<TextStyle, TextStyle> Style = s => s;
        internal readonly Box HeaderBox = new(), ContentBox = new(), FooterBox = new();

        public void Margin(float value) => MarginValue = value;
        public void Size(PageSize value) => Dim = value;
        public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Style = style;
        public IContainer Header() => HeaderBox;
        public IContainer Content() => ContentBox;
        public IContainer Footer() => FooterBox;
    }

    /// <summary>A row of items side by side; constant items take their points, relative ones share the rest.</summary>
    public class RowDescriptor : IElement
    {
        private readonly List<(bool Relative, float Size, Box Box)> _items = new();

        public IContainer ConstantItem(float size) => Add(false, size);
        public IContainer RelativeItem(float size = 1) => Add(true, size);

        private Box Add(bool relative, float size)
        {
            var box = new Box();
            _items.Add((relative, size, box));
            return box;
        }

        Fit? IElement.Do(Ctx c, R r, bool draw)
        {
            float fixedWidth = _items.Where(i => !i.Relative).Sum(i => i.Size), relative = _items.Where(i => i.Relative).Sum(i => i.Size);
            var h = Layout.Cells(c, r, _items.Select(i => ((IElement)i.Box, i.Relative ? i.Size * (r.W - fixedWidth) / relative : i.Size)).ToList(), draw);
            return h == null ? null : new Fit(h.Value, true);
        }
    }

    /// <summary>Items one under another; continues on the next page where an item no longer fits.</summary>
    public class ColumnDescriptor : IElement
    {
        private readonly List<Box> _items = new();
        private int _next;

        public IContainer Item()
        {
            var box = new Box();
            _items.Add(box);
            return box;
        }

        Fit? IElement.Do(Ctx c, R r, bool draw)
        {
            double used = 0;
            int i = _next;
            for (; i < _items.Count; i++)
            {
                var f = ((IElement)_items[i]).Do(c, new R(r.X, r.Y + used, r.W, Math.Max(0, r.H - used)), false);
                if (f == null) break;
                if (draw) ((IElement)_items[i]).Do(c, new R(r.X, r.Y + used, r.W, f.Value.H), true);
                used += f.Value.H;
                if (!f.Value.Done) break;
            }
            if (i == _next && used == 0 && i < _items.Count) return null;
            bool done = i == _items.Count;
            if (draw) _next = done ? 0 : i;
            return new Fit(used, done);
        }
    }

    public class TableColumnsDefinitionDescriptor
    {
        internal readonly List<float> Sizes = new();

        public void RelativeColumn(float size = 1) => Sizes.Add(size);
    }

    public class TableCellDescriptor
    {
        internal readonly List<Box> Cells = new();

        public IContainer Cell()
        {
            var box = new Box();
            Cells.Add(box);
            return box;
        }
    }

    /// <summary>Cells fill the columns row by row; rows flow onto the next page, which repeats the header.</summary>
    public class TableDescriptor : TableCellDescriptor, IElement
    {
        private readonly TableColumnsDefinitionDescriptor _columns = new();
        private readonly TableCellDescriptor _header = new();
        private int _next;

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> define) => define(_columns);
        public void Header(Action<TableCellDescriptor> header) => header(_header);

        Fit? IElement.Do(Ctx c, R r, bool draw)
        {
            int n = _columns.Sizes.Count;
            float total = _columns.Sizes.Sum();
            List<(IElement, double)> Row(List<Box> cells, int at) =>
                cells.Skip(at).Take(n).Select((b, k) => ((IElement)b, (double)_columns.Sizes[k] * r.W / total)).ToList();

            var used = Layout.Cells(c, r, Row(_header.Cells, 0), draw);
            if (used == null) return null;
            int row = _next;
            for (; row * n < Cells.Count; row++)
            {
                var at = new R(r.X, r.Y + used.Value, r.W, Math.Max(0, r.H - used.Value));
                var h = Layout.Cells(c, at, Row(Cells, row * n), false);
                if (h == null) break;
                if (draw) Layout.Cells(c, at with { H = h.Value }, Row(Cells, row * n), true);
                used += h;
            }
            bool done = row * n >= Cells.Count;
            if (!done && row == _next) return null;
            if (draw) _next = done ? 0 : row;
            return new Fit(used.Value, done);
        }
    }

    public class TextSpanDescriptor
    {
        internal readonly TextStyle Style = new();
        internal string Value = "";
        internal int Kind; // 0 text, 1 current page number, 2 total pages

        public TextSpanDescriptor FontSize(float value) { Style.Size = value; return this; }
        /// <summary>
        /// In this stub SemiBold and ExtraBold both pick the one bold face, while QuestPDF asks for
        /// two different weights, 600 and 800.
        /// </summary>
        public TextSpanDescriptor SemiBold() { Style.Bold = true; return this; }
        public TextSpanDescriptor ExtraBold() => SemiBold();
        public TextSpanDescriptor Italic() { Style.Italic = true; return this; }
        public TextSpanDescriptor FontColor(string color) { Style.Color = color; return this; }
    }

    /// <summary>Spans wrapped word by word to the width; a word wider than a line is cut.</summary>
    public class TextDescriptor : IElement
    {
        private readonly List<TextSpanDescriptor> _spans = new();

        public TextSpanDescriptor Span(string text) => Add(new() { Value = text });
        public TextSpanDescriptor CurrentPageNumber() => Add(new() { Kind = 1 });
        public TextSpanDescriptor TotalPages() => Add(new() { Kind = 2 });

        private TextSpanDescriptor Add(TextSpanDescriptor span)
        {
            _spans.Add(span);
            return span;
        }

        Fit? IElement.Do(Ctx c, R r, bool draw)
        {
            var lines = new List<List<(string S, XFont F, XBrush B, double W)>> { new() };
            double x = 0;
            foreach (var span in _spans)
            {
                var s = c.Style.Over(span.Style);
                var font = new XFont(s.Family ?? Layout.Family, s.Size ?? 12,
                    (s.Bold == true ? XFontStyle.Bold : XFontStyle.Regular) | (s.Italic == true ? XFontStyle.Italic : XFontStyle.Regular),
                    new XPdfFontOptions(PdfFontEncoding.Unicode));
                var brush = Layout.Brush(s.Color ?? "#000000");
                double Width(string t) => c.G.MeasureString(t, font).Width;
                var text = span.Kind switch { 1 => c.Page.ToString(), 2 => c.Total.ToString(), _ => span.Value };
                foreach (Match m in Regex.Matches(text, @"\S*\s*"))
                {
                    var word = m.Value;
                    while (word.Length > 0)
                    {
                        if (x > 0 && x + Width(word.TrimEnd()) > r.W) { lines.Add(new()); x = 0; }
                        int k = word.Length;
                        while (k > 1 && x == 0 && Width(word[..k].TrimEnd()) > r.W) k--;
                        var w = Width(word[..k]);
                        lines[^1].Add((word[..k], font, brush, w));
                        x += w;
                        word = word[k..];
                    }
                }
            }
            double Height(List<(string S, XFont F, XBrush B, double W)> line) => line.Count == 0 ? 0 : line.Max(t => t.F.GetHeight());
            // In this stub, text that does not fit whole gives null, so a paragraph is never split
            // and goes whole to the next page; QuestPDF breaks a text block between pages at its
            // lines.
            if (lines.Sum(Height) > r.H + 0.01) return null;
            if (draw)
            {
                double y = r.Y;
                foreach (var line in lines)
                {
                    x = r.X + c.Align * (r.W - line.Sum(t => t.W)) / 2;
                    foreach (var t in line)
                    {
                        c.G.DrawString(t.S, t.F, t.B, new XPoint(x, y), XStringFormats.TopLeft);
                        x += t.W;
                    }
                    y += Height(line);
                }
            }
            return new Fit(lines.Sum(Height), true);
        }
    }

    public class LineDescriptor : IElement
    {
        internal float Thickness;
        internal string Color = "#000000";

        public LineDescriptor LineColor(string color)
        {
            Color = color;
            return this;
        }

        Fit? IElement.Do(Ctx c, R r, bool draw)
        {
            if (Thickness > r.H + 0.01) return null;
            if (draw) c.G.DrawLine(new XPen(Layout.Color(Color), Thickness), r.X, r.Y + Thickness / 2, r.X + r.W, r.Y + Thickness / 2);
            return new Fit(Thickness, true);
        }
    }

    public static class ContainerExtensions
    {
        // Each decoration nests a new box in the container and hands it on, so later calls sit inside earlier ones.
        private static IContainer Wrap(IContainer container, Action<Box> set)
        {
            var box = new Box();
            set(box);
            ((Box)container).Child = box;
            return box;
        }

        private static T Put<T>(IContainer container, T element) where T : IElement
        {
            ((Box)container).Child = element;
            return element;
        }

        public static IContainer Padding(this IContainer container, float value) => Wrap(container, b => b.L = b.T = b.Rt = b.B = value);
        public static IContainer PaddingVertical(this IContainer container, float value) => Wrap(container, b => b.T = b.B = value);
        public static IContainer PaddingTop(this IContainer container, float value) => Wrap(container, b => b.T = value);
        public static IContainer PaddingBottom(this IContainer container, float value) => Wrap(container, b => b.B = value);
        public static IContainer PaddingLeft(this IContainer container, float value) => Wrap(container, b => b.L = value);
        public static IContainer Background(this IContainer container, string color) => Wrap(container, b => b.Bg = color);
        public static IContainer BorderBottom(this IContainer container, float value) => Wrap(container, b => b.Border = value);

        public static IContainer BorderColor(this IContainer container, string color)
        {
            ((Box)container).BorderColor = color;
            return container;
        }

        // Content is placed at the top already.
        public static IContainer AlignTop(this IContainer container) => container;
        /// <summary>
        /// In this stub only text reads this alignment, centring or right-aligning each of its
        /// lines; QuestPDF's AlignCenter and AlignRight place the whole child, of whatever kind,
        /// within the width.
        /// </summary>
        public static IContainer AlignCenter(this IContainer container) => Wrap(container, b => b.Align = 1);
        public static IContainer AlignRight(this IContainer container) => Wrap(container, b => b.Align = 2);
        public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> style) => Wrap(container, b => b.Style = style);
        public static IContainer Element(this IContainer container, Func<IContainer, IContainer> style) => style(container);

        public static void Row(this IContainer container, Action<RowDescriptor> row) => row(Put(container, new RowDescriptor()));
        public static void Column(this IContainer container, Action<ColumnDescriptor> column) => column(Put(container, new ColumnDescriptor()));
        public static void Table(this IContainer container, Action<TableDescriptor> table) => table(Put(container, new TableDescriptor()));
        public static TextSpanDescriptor Text(this IContainer container, string text) => Put(container, new TextDescriptor()).Span(text);
        public static void Text(this IContainer container, Action<TextDescriptor> text) => text(Put(container, new TextDescriptor()));
        public static LineDescriptor LineHorizontal(this IContainer container, float thickness) => Put(container, new LineDescriptor { Thickness = thickness });
        /// <summary>
        /// In this stub only path elements with M, L, C and Z commands and a fill attribute are
        /// drawn, while QuestPDF renders the SVG in full, including strokes, shapes and text.
        /// </summary>
        public static void Svg(this IContainer container, string svg) => Put(container, new SvgImage(svg));

        public static void Page(this IDocumentContainer container, Action<PageDescriptor> page)
        {
            var descriptor = new PageDescriptor();
            page(descriptor);
            ((DocumentContainer)container).Pages.Add(descriptor);
        }

        public static byte[] GeneratePdf(this IDocument document) => Layout.Generate(document);
    }
}
