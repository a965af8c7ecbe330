/*
 * Bit flags for where a property is shown by default or by choice; members combine with bitwise
 * OR, e.g. KeyValue | Report is 8 + 16 = 24.
 */
using System;

namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    [Flags]
    public enum TypeOfPropertyOfInterest
    {
        None = 0,
        KeyValueDefault = 1 << 0,
        ReportDefault = 1 << 1,
        SpreadsheetDefault = 1 << 2,
        KeyValue = 1 << 3,
        Report = 1 << 4,
        Spreadsheet = 1 << 5
    }
}
