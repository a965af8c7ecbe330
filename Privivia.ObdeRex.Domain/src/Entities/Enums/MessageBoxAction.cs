/*
 * Message box actions: none, set the maximum progress, update progress, or close.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum MessageBoxAction
    {
        None,
        MaxProgress,
        UpdateProgress,
        Close
    }
}
