using Privivia.Services.Interfaces.Models;
using Privivia.Services.Interfaces.Paging;
using System;
using System.Collections.Generic;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Интерфейс работы с квалификацией пользователя
    /// </summary>
    public interface IPersonQualificationService
    {
        /// <summary>
        /// Получить список Person2Qualification
        /// </summary>
        /// <param name="pagingParams">Параметры пэйджинга</param>
        /// <returns></returns>
        PageableList<Person2Qualification> GetList(PagingParams pagingParams = null);

        /// <summary>
        /// Удалить Person2Qualification
        /// </summary>
        /// <param name="id">Id Person2Qualification</param>
        void Delete(Guid id);

        /// <summary>
        /// Получить Person2Qualification
        /// </summary>
        /// <param name="id">Id Person2Qualification</param>
        /// <returns></returns>
        Person2Qualification GetItem(Guid id);

        /// <summary>
        /// Сохранить Person2Qualification 
        /// </summary>
        /// <param name="item">Person2Qualification </param>
        Guid Save(Person2Qualification item);

        /// <summary>
        /// Получить список квалификаций персоны
        /// </summary>
        /// <param name="personId">Id персоны</param>
        /// <returns></returns>
        IList<Qualification> GetList(Guid personId);
    }
}
