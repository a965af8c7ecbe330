// Stand-in for QuestPDF: settings, units, colours, sizes and text styles the reports name.
namespace QuestPDF
{
    public static class Settings
    {
        public static Infrastructure.LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community, Professional, Enterprise }

    public enum Unit { Point, Millimetre, Centimetre, Inch }

    public enum AspectRatioOption { FitWidth, FitHeight, FitArea }

    public enum HorizontalAlignment { Left, Center, Right }

    public enum FontWeight
    {
        Thin = 100, ExtraLight = 200, Light = 300, Normal = 400, Medium = 500,
        SemiBold = 600, Bold = 700, ExtraBold = 800, Black = 900, ExtraBlack = 1000
    }

    public interface IContainer { }

    public interface IDocumentContainer { }

    public readonly record struct Size(float Width, float Height);

    public readonly record struct PageSize(float Width, float Height);

    /// <summary>An ARGB colour; written as "#RRGGBB" or "#AARRGGBB".</summary>
    public readonly record struct Color(uint Hex)
    {
        public byte Alpha => (byte)(Hex >> 24);
        public byte Red => (byte)(Hex >> 16);
        public byte Green => (byte)(Hex >> 8);
        public byte Blue => (byte)Hex;

        public static Color FromARGB(byte a, byte r, byte g, byte b) => new((uint)(a << 24 | r << 16 | g << 8 | b));

        public static implicit operator Color(string hex)
        {
            var s = hex.TrimStart('#');
            var value = Convert.ToUInt32(s, 16);
            return new Color(s.Length <= 6 ? 0xFF000000 | value : value);
        }
    }

    internal static class Units
    {
        public static float ToPoints(this float value, Unit unit) => unit switch
        {
            Unit.Millimetre => value * 72f / 25.4f,
            Unit.Centimetre => value * 720f / 25.4f,
            Unit.Inch => value * 72f,
            _ => value
        };
    }
}

namespace QuestPDF.Fluent
{
    using QuestPDF.Infrastructure;

    // QuestPDF keeps TextStyle beside the infrastructure types; here it stands in Fluent, where
    // no caller's own TextStyle meets it.
    /// <summary>Text settings; a null member is inherited from the enclosing style.</summary>
    public record TextStyle
    {
        public static TextStyle Default { get; } = new();
        internal string? Family { get; init; }
        internal float? Size { get; init; }
        internal Color? Color { get; init; }
        internal FontWeight? Weight { get; init; }
        internal bool? IsItalic { get; init; }

        internal TextStyle Over(TextStyle parent) => new()
        {
            Family = Family ?? parent.Family,
            Size = Size ?? parent.Size,
            Color = Color ?? parent.Color,
            Weight = Weight ?? parent.Weight,
            IsItalic = IsItalic ?? parent.IsItalic
        };
    }
}

namespace QuestPDF.Helpers
{
    using QuestPDF.Infrastructure;

    public static class PageSizes
    {
        public static PageSize A4 => new(595.4f, 842f);
        public static PageSize Portrait(this PageSize size) => new(Math.Min(size.Width, size.Height), Math.Max(size.Width, size.Height));
    }

    /// <summary>The Material palette entries the reports use.</summary>
    public static class Colors
    {
        public static readonly Color Black = "#000000";
        public static readonly Color White = "#FFFFFF";
        public static readonly Color Transparent = "#00000000";

        public static class Blue
        {
            public static readonly Color Lighten5 = "#E3F2FD";
            public static readonly Color Lighten4 = "#BBDEFB";
            public static readonly Color Lighten2 = "#64B5F6";
            public static readonly Color Lighten1 = "#42A5F5";
            public static readonly Color Medium = "#2196F3";
        }

        public static class Grey
        {
            public static readonly Color Lighten4 = "#F5F5F5";
            public static readonly Color Lighten3 = "#EEEEEE";
            public static readonly Color Lighten2 = "#E0E0E0";
            public static readonly Color Lighten1 = "#BDBDBD";
            public static readonly Color Medium = "#9E9E9E";
        }
    }
}
