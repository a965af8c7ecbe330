using Privivia.Services.Interfaces.Models;
using Privivia.Services.Interfaces.Paging;
using System.Collections.Generic;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Интерфейс работы с активностями
    /// </summary>
    public interface IActivityService
    {
        /// <summary>
        /// Получить список активностей
        /// </summary>
        /// <param name="pagingParams">Параметры пэйджинга</param>
        /// <returns></returns>
        PageableList<ActivityProjection> GetList(PagingParams pagingParams);

        /// <summary>
        /// Получить список ключей для поиска
        /// </summary>
        /// <returns></returns>
        IList<string> GetEntityNames();

        /// <summary>
        /// Получить список свойств
        /// </summary>
        /// <param name="typeName">Тип</param>
        /// <returns></returns>
        IList<OptionModel> GetActivityProperties(string typeName);

        /// <summary>
        /// Валидация фильтров
        /// </summary>
        /// <param name="filters"></param>
        /// <returns></returns>
        IList<string> ValidateActivityFilters(string filters);
    }
}
