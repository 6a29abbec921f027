// Stand-in for iText's iText.Kernel.Colors (iText is not served here): RGB colours, 0 to 1 a channel.
namespace iText.Kernel.Colors;

public class Color
{
    internal float Red { get; }
    internal float Green { get; }
    internal float Blue { get; }

    internal Color(float red, float green, float blue)
    {
        Red = red;
        Green = green;
        Blue = blue;
    }
}

public static class ColorConstants
{
    public static readonly Color WHITE = new(1f, 1f, 1f);
    public static readonly Color GRAY = new(0.5f, 0.5f, 0.5f);
}
