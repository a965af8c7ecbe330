// Stand-in for Telerik Reporting: units, sizes and styles of report items (plain values, no rendering).
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Telerik.Reporting.Drawing
{
    public enum UnitType { Pixel, Point, Pica, Inch, Mm, Cm }

    public readonly struct Unit
    {
        public Unit(double value, UnitType type) { Value = value; Type = type; }
        public double Value { get; }
        public UnitType Type { get; }
        public static Unit Empty => default;
        public static Unit Pixel(double value) => new(value, UnitType.Pixel);
        public static Unit Point(double value) => new(value, UnitType.Point);
        public static Unit Inch(double value) => new(value, UnitType.Inch);
        public static Unit Mm(double value) => new(value, UnitType.Mm);
        public static Unit Cm(double value) => new(value, UnitType.Cm);

        /// <summary>The value in points.</summary>
        private double Points => Type switch
        {
            UnitType.Pixel => Value * 0.75, UnitType.Point => Value, UnitType.Pica => Value * 12,
            UnitType.Inch => Value * 72, UnitType.Mm => Value * 72 / 25.4, _ => Value * 72 / 2.54
        };

        public Unit To(UnitType type) => new(Points / new Unit(1, type).Points, type);
        public static Unit operator +(Unit a, Unit b) => new(a.Value + b.To(a.Type).Value, a.Type);
        public static Unit operator -(Unit a, Unit b) => new(a.Value - b.To(a.Type).Value, a.Type);
        public static Unit operator *(Unit a, double b) => new(a.Value * b, a.Type);
        public static Unit operator /(Unit a, double b) => new(a.Value / b, a.Type);
    }

    public readonly struct SizeU
    {
        public SizeU(Unit width, Unit height) { Width = width; Height = height; }
        public Unit Width { get; }
        public Unit Height { get; }
    }

    public readonly struct PointU
    {
        public PointU(Unit x, Unit y) { X = x; Y = y; }
        public Unit X { get; }
        public Unit Y { get; }
    }

    public class MarginsU
    {
        public MarginsU(Unit left, Unit right, Unit top, Unit bottom) { Left = left; Right = right; Top = top; Bottom = bottom; }
        public Unit Left { get; set; }
        public Unit Right { get; set; }
        public Unit Top { get; set; }
        public Unit Bottom { get; set; }
    }

    public enum BorderType { None, Solid, Dashed, Dotted, Double }
    public enum HorizontalAlign { Left, Center, Right, Justify }
    public enum VerticalAlign { Top, Middle, Bottom }
    public enum ImageSizeMode { AutoSize, Center, Normal, ScaleProportional, Stretch }

    public class Font
    {
        public string Name { get; set; } = "Arial";
        public Unit Size { get; set; } = Unit.Point(10);
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
    }

    /// <summary>One value for each side and a default for the sides not set.</summary>
    public class Sides<T>
    {
        /// <summary>
        /// Reading a side here gives only that side's own value, even when just Default was set.
        /// Telerik's side getters fall back to Default for sides that were not set.
        /// </summary>
        public T Default { get; set; }
        public T Top { get; set; }
        public T Bottom { get; set; }
        public T Left { get; set; }
        public T Right { get; set; }
    }

    public class BorderColor : Sides<Color> { }
    public class BorderStyle : Sides<BorderType> { }
    public class BorderWidth : Sides<Unit> { }

    public class Padding
    {
        public Unit Left { get; set; }
        public Unit Top { get; set; }
        public Unit Right { get; set; }
        public Unit Bottom { get; set; }
    }

    public class Style
    {
        public Font Font { get; } = new();
        public Color Color { get; set; }
        public Color BackgroundColor { get; set; }
        public BorderColor BorderColor { get; } = new();
        public BorderStyle BorderStyle { get; } = new();
        public BorderWidth BorderWidth { get; } = new();
        public Padding Padding { get; } = new();
        public HorizontalAlign? TextAlign { get; set; }
        public VerticalAlign? VerticalAlign { get; set; }
        public bool Visible { get; set; } = true;
        public Color LineColor { get; set; }
        public Unit LineWidth { get; set; }
    }

    public interface ISelector { }

    public class TypeSelector : ISelector
    {
        public TypeSelector(Type type) => Type = type;
        public Type Type { get; }
    }

    public class StyleSelector : ISelector
    {
        public StyleSelector(string styleName) => StyleName = styleName;
        public StyleSelector(Type type, string styleName) { Type = type; StyleName = styleName; }
        public Type Type { get; }
        public string StyleName { get; }
    }

    public class DescendantSelector : ISelector
    {
        public DescendantSelector(params ISelector[] selectors) => Selectors.AddRange(selectors);
        public List<ISelector> Selectors { get; } = new();
    }

    /// <summary>
    /// Kept only as data here: nothing matches the selectors to report items. Telerik applies the
    /// rule's style to the items its selectors pick.
    /// </summary>
    public class StyleRule
    {
        public Style Style { get; } = new();
        public List<ISelector> Selectors { get; } = new();
    }
}

namespace Telerik.Reporting.Drawing.Shapes
{
    public enum LineDirection { NS, EW, NW, NE }

    public abstract class ShapeBase { }

    public class LineShape : ShapeBase
    {
        public LineShape(LineDirection direction) => Direction = direction;
        public LineDirection Direction { get; }
    }
}
