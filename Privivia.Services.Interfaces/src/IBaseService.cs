using Privivia.Services.Interfaces.Paging;
using System;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Универсальный интерфейс
    /// </summary>
    /// <typeparam name="TBuisness">Бизнес-класс</typeparam>
    public interface IBaseService<TBuisness> where TBuisness : class, IEntity, new()
    {
        /// <summary>
        /// Получить список
        /// </summary>
        /// <param name="pagingParams">Параметры пэйджинга</param>
        /// <returns></returns>
        PageableList<TBuisness> GetList(PagingParams pagingParams = null);

        /// <summary>
        /// Удалить
        /// </summary>
        /// <param name="id">Id</param>
        void Delete(Guid id);

        /// <summary>
        /// Получить
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns></returns>
        TBuisness GetItem(Guid id);

        /// <summary>
        /// Изменить порядок сортировки
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="offset">Сдвиг</param>
        void ReOrder(Guid id, int offset);
    }
}
