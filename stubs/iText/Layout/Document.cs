// Stand-in for iText's iText.Layout.Document (iText is not served here): lays out paragraphs and tables
// top to bottom on A4 pages through PDFsharp, with the DejaVu fonts, breaking to a new page when a
// paragraph or a table row does not fit. Font size, boldness, colour and alignment pass from a cell to its paragraphs.
// As in iText, cells sit edge to edge: a cell's margin takes no room (its padding does).
using iText.Kernel.Colors;
using iText.Layout.Borders;
using iText.Layout.Element;
using iText.Layout.Properties;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace iText.Layout;

public class Document : IDisposable
{
    private const float PageWidth = 595f;
    private const float PageHeight = 842f;
    private const float DefaultFontSize = 12f;
    private const float Leading = 1.2f;

    private readonly iText.Kernel.Pdf.PdfDocument pdf;
    private readonly Dictionary<(float, bool), XFont> fonts = [];
    private float top = 36f, right = 36f, bottom = 36f, left = 36f;
    private XGraphics? page;
    private float y;

    /// <summary>
    /// Text is set in DejaVu Sans, read from a fixed system font folder, unlike iText, whose
    /// default font is Helvetica.
    /// </summary>
    static Document() => GlobalFontSettings.FontResolver = DejaVuFonts.Instance;

    public Document(iText.Kernel.Pdf.PdfDocument pdf) => this.pdf = pdf;

    public void SetMargins(float topMargin, float rightMargin, float bottomMargin, float leftMargin)
    {
        (top, right, bottom, left) = (topMargin, rightMargin, bottomMargin, leftMargin);
    }

    public Document Add(IBlockElement element)
    {
        if (page == null) NewPage();
        var width = PageWidth - left - right;
        switch (element)
        {
            case Paragraph paragraph:
                var style = Style.Of(paragraph, Style.Default);
                var height = ParagraphHeight(paragraph, style, width);
                // A paragraph taller than an empty page is drawn on past the bottom margin in this
                // stub, unlike iText, which splits a paragraph across pages.
                if (y + height > PageHeight - bottom && y > top) NewPage();
                DrawParagraph(paragraph, style, left, width);
                y += height;
                break;
            case Table table:
                AddTable(table, width);
                break;
            // Only paragraphs and tables can be added in this stub; iText also takes other block
            // elements such as images, lists and divs.
            default:
                throw new NotSupportedException($"{element.GetType().Name} can't be added to a document.");
        }
        return this;
    }

    public void Close()
    {
        page?.Dispose();
        page = null;
        pdf.Close();
    }

    public void Dispose() => Close();

    private void NewPage()
    {
        page?.Dispose();
        var pdfPage = pdf.Pages.AddPage();
        pdfPage.Width = XUnit.FromPoint(PageWidth);
        pdfPage.Height = XUnit.FromPoint(PageHeight);
        page = XGraphics.FromPdfPage(pdfPage);
        y = top;
    }

    private void AddTable(Table table, float room)
    {
        var x = left + table.Margin + table.Padding;
        var inner = (table.Width?.Of(room) ?? room) - 2 * table.Margin - 2 * table.Padding;
        var columns = table.ColumnWidths;
        var widths = columns.Select(c => inner * c / columns.Sum()).ToArray();
        y += table.Margin + table.Padding;
        foreach (var row in table.Cells.Chunk(columns.Length))
        {
            var heights = row.Select((cell, i) => CellContentHeight(cell, widths[i]) + 2 * cell.Padding).ToArray();
            var rowHeight = heights.Max();
            // A row moves whole to the next page and is never split here, unlike iText, which can
            // split a tall row across pages.
            if (y + rowHeight > PageHeight - bottom && y > top) NewPage();
            var cellX = x;
            for (var i = 0; i < row.Length; i++)
            {
                DrawCell(row[i], cellX, widths[i], rowHeight);
                cellX += widths[i];
            }
            y += rowHeight;
        }
        y += table.Padding + table.MarginBottom;
    }

    private float CellContentHeight(Cell cell, float columnWidth)
    {
        var style = Style.Of(cell, Style.Default);
        var width = columnWidth - 2 * cell.Padding;
        // Only paragraphs in a cell are measured and drawn in this stub, so a nested table is left
        // out, unlike iText, which lays it out.
        return cell.Content.OfType<Paragraph>().Sum(p => ParagraphHeight(p, Style.Of(p, style), width));
    }

    private void DrawCell(Cell cell, float x, float columnWidth, float rowHeight)
    {
        var box = new XRect(x, y, columnWidth, rowHeight);
        var corner = new XSize(2 * cell.Radius, 2 * cell.Radius);
        if (cell.Background != null) page!.DrawRoundedRectangle(new XSolidBrush(ToXColor(cell.Background)), box, corner);
        var border = cell.Border ?? Border.Default;
        if (border.Width > 0) page!.DrawRoundedRectangle(new XPen(XColors.Black, border.Width), box, corner);

        var style = Style.Of(cell, Style.Default);
        var width = (float)box.Width - 2 * cell.Padding;
        var saved = y;
        y = (float)box.Y + cell.Padding;
        if (cell.VerticalAlignment == VerticalAlignment.MIDDLE)
        {
            y += ((float)box.Height - 2 * cell.Padding - CellContentHeight(cell, columnWidth)) / 2;
        }
        foreach (var paragraph in cell.Content.OfType<Paragraph>())
        {
            var paragraphStyle = Style.Of(paragraph, style);
            DrawParagraph(paragraph, paragraphStyle, (float)box.X + cell.Padding, width);
            y += ParagraphHeight(paragraph, paragraphStyle, width);
        }
        y = saved;
    }

    private float ParagraphHeight(Paragraph paragraph, Style style, float width)
        => paragraph.Margin + Wrap(paragraph.Text, Font(style), width).Count * style.FontSize * Leading + paragraph.MarginBottom;

    /// <summary>Draws the paragraph's lines from the current height down, without moving it.</summary>
    private void DrawParagraph(Paragraph paragraph, Style style, float x, float width)
    {
        var font = Font(style);
        var brush = new XSolidBrush(ToXColor(style.Color));
        var lineY = y + paragraph.Margin;
        foreach (var line in Wrap(paragraph.Text, font, width))
        {
            var lineX = style.Alignment == TextAlignment.CENTER ? x + (width - (float)page!.MeasureString(line, font).Width) / 2 : x;
            page!.DrawString(line, font, brush, lineX, lineY, XStringFormats.TopLeft);
            lineY += style.FontSize * Leading;
        }
    }

    /// <summary>Breaks the text into lines that fit the width, at spaces (a longer word is cut).</summary>
    private List<string> Wrap(string text, XFont font, float width)
    {
        var lines = new List<string>();
        foreach (var textLine in text.Split('\n'))
        {
            var line = "";
            foreach (var word in textLine.Split(' ', StringSplitOptions.RemoveEmptyEntries).SelectMany(w => Pieces(w, font, width)))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && page!.MeasureString(candidate, font).Width > width)
                {
                    lines.Add(line);
                    line = word;
                }
                else
                {
                    line = candidate;
                }
            }
            lines.Add(line);
        }
        return lines;
    }

    /// <summary>A word wider than the line, cut into pieces that fit (at least one character each).</summary>
    private IEnumerable<string> Pieces(string word, XFont font, float width)
    {
        while (word.Length > 1 && page!.MeasureString(word, font).Width > width)
        {
            var length = word.Length - 1;
            while (length > 1 && page.MeasureString(word[..length], font).Width > width) length--;
            yield return word[..length];
            word = word[length..];
        }
        yield return word;
    }

    private XFont Font(Style style)
    {
        if (!fonts.TryGetValue((style.FontSize, style.Bold), out var font))
        {
            font = new XFont(DejaVuFonts.Family, style.FontSize, style.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular,
                new XPdfFontOptions(PdfFontEncoding.Unicode));
            fonts[(style.FontSize, style.Bold)] = font;
        }
        return font;
    }

    private static XColor ToXColor(Color color)
        => XColor.FromArgb((int)Math.Round(color.Red * 255), (int)Math.Round(color.Green * 255), (int)Math.Round(color.Blue * 255));

    /// <summary>The text style an element gets: its own settings, else its container's.</summary>
    private sealed record Style(float FontSize, bool Bold, Color Color, TextAlignment Alignment)
    {
        public static readonly Style Default = new(DefaultFontSize, false, new Color(0f, 0f, 0f), TextAlignment.LEFT);

        public static Style Of<T>(BlockElement<T> element, Style parent) where T : BlockElement<T>
            => new(element.FontSize ?? parent.FontSize, element.Bold || parent.Bold, element.FontColor ?? parent.Color, element.Alignment ?? parent.Alignment);
    }
}

/// <summary>Gives PDFsharp the DejaVu Sans faces installed on this machine.</summary>
internal sealed class DejaVuFonts : IFontResolver
{
    public const string Family = "DejaVu Sans";
    private const string Folder = "/usr/share/fonts/truetype/dejavu";

    public static readonly DejaVuFonts Instance = new();

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic)
        => new(bold ? "DejaVuSans-Bold" : "DejaVuSans");

    public byte[]? GetFont(string faceName) => File.ReadAllBytes(Path.Combine(Folder, faceName + ".ttf"));
}
