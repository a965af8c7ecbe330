/*
 * Holds one export switch: the settable FlatterStepsResults flag.
 */
namespace Privivia.ObdeRex.Domain.Interfaces.TestResults
{
    public interface IExportOptions
    {
        bool FlatterStepsResults { get; set; }
    }
}
