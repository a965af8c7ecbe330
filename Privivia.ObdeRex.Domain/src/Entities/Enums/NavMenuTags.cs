/*
 * Menu tags grouped by value: database buttons start at 0, graphs at 20 and spreadsheet export at
 * 40.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum NavMenuTags
    {
        //databse buttons
        ExportButton,
        CloudUpload,
        CsvExport,
        PeopleCloudDownload,
        ImportTests,
        ExportTests,
        ImportExportPeople, //keep this here, so 6 is still active from ruby version and up
        /// <summary>
        /// ExportTestDefinitions is 7, following ImportExportPeople at 6.
        /// </summary>
        ExportTestDefinitions,

        GraphsButton = 20,
        FvGraph = 21,

        //spreadsheet export button
        SendToSpreadsheetButton = 40,
        MenuExport,
        Graphs,
        Spreadsheet,
        FrontalView,
        Export,
        FvCurve,
        DownloadPeopleForTest,
        ImportPreTestsCloud,
        ExportPreTestsCloud,
        ExportPeopleFromList,
        ExportTestDefCloud
    }
}
