/*
 * Categories a report property can belong to, from test setup to summary.
 */
namespace Privivia.ObdeRex.Reports.Enums;

public enum PropertyType
{
    Test,
    General,
    RawData,
    Analysis,
    Summary
}
