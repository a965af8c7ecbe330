/*
 * Ways to clear data: remove all, keep the best, selected items or last item.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum ClearDataType
    {
        RemoveAll,
        KeepTheBest,
        SelectedItems,
        LastItem
    }
}
