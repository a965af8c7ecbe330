/*
 * Carries export settings; its only setting is the FlatterStepsResults flag.
 */
using Privivia.ObdeRex.Domain.Interfaces.TestResults;

namespace Privivia.ObdeRex.Domain.Entities.TestExport
{
    public class ExportOptions : IExportOptions
    {
        public bool FlatterStepsResults { get; set; }
    }
}
