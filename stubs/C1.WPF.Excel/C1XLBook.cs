// Stand-in for ComponentOne's C1XLBook (C1.WPF.Excel): a workbook holding its sheets; a new book has one empty sheet, "Sheet1".
namespace C1.WPF.Excel
{
    public class C1XLBook
    {
        public C1XLBook()
        {
            Sheets.Add("Sheet1");
        }

        public XLSheetCollection Sheets { get; } = new XLSheetCollection();
    }
}
