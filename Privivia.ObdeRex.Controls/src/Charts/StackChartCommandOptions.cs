/*
 * Carries the parameters of one chart command: which command to run, the target series by name or
 * id, and an optional X with a Y value.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;

namespace Privivia.ObdeRex.Controls.Charts
{
    public class StackChartCommandOptions
    {
        public SciChartCommands Command { get; set; }
        public string SeriesName { get; set; }
        public int SeriesId { get; set; }
        public double? X { get; set; }
        public double Y { get; set; }
        public bool OperateByIndex { get; set; }
    }
}
