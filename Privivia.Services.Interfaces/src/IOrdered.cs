using System;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Сущность с порядком сортировки
    /// </summary>
    public interface IOrdered
    {
        /// <summary>
        /// Position used by ReOrder offsets; Id names the item to move.
        /// </summary>
        int SortOrder { get; set; }
        Guid Id { get; set; }
    }
}
