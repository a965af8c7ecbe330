/*
 * Navigation menu items for cloud transfer, import, export, CSV and the FV graph, numbered 0 to 7
 * in order.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum NavMenuControlItems
    {
        TestsCloudUpload,
        PeopleCloudDownload,
        ImportExportPeople,
        CsvExport,
        FvGraph,
        ImportTests,
        ExportTests,
        ExportTestDefinitions,
        PeopleCloudItem,
        CsvExportItem,
        FvItem,
        ExportTestsItem,
        CloudUploadItem,
        ImportTestsItem,
        ExportTestDefItem,
        ExportPeopleItem,
    }
}
