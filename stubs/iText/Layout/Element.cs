// Stand-in for iText's iText.Layout.Element (iText is not served here): paragraphs, tables and cells
// with the style setters the report uses; Document lays them out.
using iText.Kernel.Colors;
using iText.Layout.Borders;
using iText.Layout.Properties;

namespace iText.Layout.Element;

/// <summary>An element that takes the full width of its container and stacks below the one before.</summary>
public interface IBlockElement
{
}

/// <summary>The style every block carries; each setter returns the element itself for chaining.</summary>
public abstract class BlockElement<T> : IBlockElement where T : BlockElement<T>
{
    internal float? FontSize { get; private set; }
    internal bool Bold { get; private set; }
    internal Color? FontColor { get; private set; }
    internal Color? Background { get; private set; }
    internal TextAlignment? Alignment { get; private set; }
    /// <summary>The margin above, left and right; SetMargin sets the one below too.</summary>
    internal float Margin { get; private set; }
    internal float MarginBottom { get; private set; }
    internal float Padding { get; private set; }
    internal Border? Border { get; private set; }
    internal float Radius { get; private set; }

    public T SetFontSize(float fontSize) { FontSize = fontSize; return (T)this; }

    public T SimulateBold() { Bold = true; return (T)this; }

    public T SetFontColor(Color color) { FontColor = color; return (T)this; }

    public T SetBackgroundColor(Color color) { Background = color; return (T)this; }

    public T SetTextAlignment(TextAlignment alignment) { Alignment = alignment; return (T)this; }

    public T SetMargin(float margin) { Margin = margin; MarginBottom = margin; return (T)this; }

    public T SetMarginBottom(float margin) { MarginBottom = margin; return (T)this; }

    public T SetPadding(float padding) { Padding = padding; return (T)this; }

    public T SetBorder(Border border) { Border = border; return (T)this; }

    public T SetBorderRadius(BorderRadius radius) { Radius = radius.Radius; return (T)this; }
}

public class Paragraph : BlockElement<Paragraph>
{
    internal string Text { get; }

    public Paragraph(string text) => Text = text ?? "";
}

/// <summary>A table of as many columns as relative widths; cells fill it row by row.</summary>
public class Table : BlockElement<Table>
{
    internal float[] ColumnWidths { get; }
    internal UnitValue? Width { get; private set; }
    internal List<Cell> Cells { get; } = [];

    public Table(float[] pointColumnWidths) => ColumnWidths = pointColumnWidths;

    public Table SetWidth(UnitValue width) { Width = width; return this; }

    public Table AddCell(Cell cell) { Cells.Add(cell); return this; }
}

public class Cell : BlockElement<Cell>
{
    internal VerticalAlignment? VerticalAlignment { get; private set; }
    internal List<IBlockElement> Content { get; } = [];

    public Cell SetVerticalAlignment(VerticalAlignment alignment) { VerticalAlignment = alignment; return this; }

    public Cell Add(IBlockElement element) { Content.Add(element); return this; }
}
