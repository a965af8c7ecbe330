/*
 * Chooses between stacked rows and columns and a table layout; RowColumnStack is the default
 * value.
 */
namespace Privivia.ObdeRex.Reports.Enums;

public enum ContentLayoutType
{
    RowColumnStack,
    Table,
    Container
}
