/*
 * Tags for two context-menu entries on test data: load raw data or edit the test.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum TestDataContextMenuTags
    {
        LoadRawData,
        EditTest,
        RawData
    }
}
