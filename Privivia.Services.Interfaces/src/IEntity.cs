using System;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Сущность Id
    /// </summary>
    public interface IEntity
    {
        /// <summary>
        /// Key that GetItem, Delete and ReOrder take in the generic services.
        /// </summary>
        Guid Id { get; set; }
    }
}
