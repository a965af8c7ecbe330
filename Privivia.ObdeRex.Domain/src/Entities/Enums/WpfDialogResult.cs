/*
 * Dialog answers numbered in declared order, from Yes at 0 to Close at 4.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum WpfDialogResult
    {
        Yes,No,Ok,Cancel,Close
    }
}
