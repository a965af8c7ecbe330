/*
 * Result codes a device command can return, each commented with the command that produces it. They
 * run from plain success through specific faults to general failure and delayed-answer statuses.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    /// <summary>
    /// Values count up from 0 in declaration order. GeneralFail is pinned at 16, so it and the
    /// three codes after it take 16 to 19, and no code is named for 12 to 15.
    /// </summary>
    public enum Acknowledge
    {
        // Response from Valid command execution and execution finished
        Ok,

        // Response from Write, attempt to write to an incorrect address
        PageFault_DataBlockFault,

        // Response from TestStrainThreshold
        CompareFault,

        // Response from WriteBlockContinue, Timeout has occurred for WriteBlockContinue
        Timeout,

        // Response from Write or Read
        ValueOutOfRange,

        // Response from Write
        ValueNotAvailable,

        // Response from ReadOscilloscopePage, there is no data to collect
        FunctionNotAvailable,

        // Response from ReadDataTablePage, index is out of range
        IndexOutOfRange,

        // Response from TestStrainThreshold, Mse range is out of range
        MseOutOfRange,

        // Response from ReadDataFile, the file is not open
        FileNotOpen,

        // Response from ReadDataTablePage, default configuration is used
        DataTableDefault,

        // Response from ReadDataTablePage, internal implementation test
        DataTableImplement,

        // Response from Any command, the command could not execute
        GeneralFail = 16,

        // Response from First packet Any command, command that is unknown to MCU
        UnknownCommand,

        // Response from First packet any command, command is executed later when MCU has time
        DelayedStatus,

        // Response from Second packet any command, in case the command answer takes longer time
        DelayedAnswerInSeparatePackage
    }
}
