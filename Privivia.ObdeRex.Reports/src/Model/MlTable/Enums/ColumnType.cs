/*
 * Kinds of value that a report table column can hold.
 */
namespace Privivia.ObdeRex.Reports.Model.MlTable.Enums;

public enum ColumnType
{
    Text,
    Number,
    Currency,
    Percentage,
    Date,
    Boolean
}
