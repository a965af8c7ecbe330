using Privivia.Services.Interfaces.Models;
using Privivia.Services.Interfaces.Paging;
using System;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Интерфейс работы с квалификациями
    /// </summary>
    public interface IQualificationService
    {
        /// <summary>
        /// Получить список квалификаций
        /// </summary>
        /// <param name="pagingParams">Параметры пэйджинга</param>
        /// <returns></returns>
        PageableList<Qualification> GetList(PagingParams pagingParams = null);

        /// <summary>
        /// Удалить Qualification
        /// </summary>
        /// <param name="id">Id квалификации</param>
        void Delete(Guid id);

        /// <summary>
        /// Получить Qualification
        /// </summary>
        /// <param name="id">Id Qualification</param>
        /// <returns></returns>
        Qualification GetItem(Guid id);

        /// <summary>
        /// Сохранить Qualification 
        /// </summary>
        /// <param name="item">Qualification </param>
        Guid Save(Qualification item);
    }
}
