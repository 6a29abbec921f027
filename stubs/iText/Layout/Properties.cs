// Stand-in for iText's iText.Layout.Properties and iText.Layout.Borders (iText is not served here).
namespace iText.Layout.Properties
{
    public enum TextAlignment
    {
        LEFT,
        CENTER
    }

    public enum VerticalAlignment
    {
        MIDDLE
    }

    /// <summary>A length in points, or a percentage of the room the element is laid out in.</summary>
    public class UnitValue
    {
        internal float Value { get; }
        internal bool IsPercent { get; }

        private UnitValue(float value, bool isPercent)
        {
            Value = value;
            IsPercent = isPercent;
        }

        public static UnitValue CreatePercentValue(float percent) => new(percent, true);

        internal float Of(float room) => IsPercent ? room * Value / 100f : Value;
    }

    /// <summary>The radius of a box's rounded corners, in points.</summary>
    public class BorderRadius
    {
        internal float Radius { get; }

        public BorderRadius(float radius) => Radius = radius;
    }
}

namespace iText.Layout.Borders
{
    /// <summary>A solid border line of a width in points; NO_BORDER draws none.</summary>
    public class Border
    {
        public static readonly Border NO_BORDER = new(0f);

        internal static readonly Border Default = new(0.5f);

        internal float Width { get; }

        private Border(float width) => Width = width;
    }
}
