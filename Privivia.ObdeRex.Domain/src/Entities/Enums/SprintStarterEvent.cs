/*
 * Events of a sprint start signal, numbered from None (0) through FalseStart (5).
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum SprintStarterEvent
{
    None, TestStartedOnMark, Set, Go, Leave, FalseStart
}
