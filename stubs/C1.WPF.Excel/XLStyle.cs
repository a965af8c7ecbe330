// Stand-in for ComponentOne's XLStyle, XLFont and XLAlignHorzEnum (C1.WPF.Excel): a cell's font and horizontal alignment.
namespace C1.WPF.Excel
{
    public enum XLAlignHorzEnum
    {
        General,
        Center
    }

    public class XLFont
    {
        public XLFont(string fontName, float fontSize, bool bold, bool italic)
        {
            FontName = fontName;
            FontSize = fontSize;
            Bold = bold;
            Italic = italic;
        }

        public string FontName { get; }

        public float FontSize { get; }

        public bool Bold { get; }

        public bool Italic { get; }
    }

    public class XLStyle
    {
        /// <summary>
        /// The book is ignored; in ComponentOne's library the style belongs to it.
        /// </summary>
        public XLStyle(C1XLBook book)
        {
        }

        public XLFont Font { get; set; }

        public XLAlignHorzEnum AlignHorz { get; set; }
    }
}
