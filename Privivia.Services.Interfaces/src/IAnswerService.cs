using Privivia.Services.Interfaces.Models.Worksheets;
using System;
using Privivia.Services.Interfaces.Paging;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Сервис работы с ответами
    /// </summary>
    public interface IAnswerService
    {
        /// <summary>
        /// Получить список ответов
        /// </summary>
        /// <param name="pagingParams">Параметры пэйджинга</param>
        /// <returns></returns>
        PageableList<Answer> GetList(PagingParams pagingParams = null);

        /// <summary>
        /// Удалить ответ
        /// </summary>
        /// <param name="id">Id ответа</param>
        void Delete(Guid id);

        /// <summary>
        /// Получить ответ
        /// </summary>
        /// <param name="id">Id ответа</param>
        /// <returns></returns>
        Answer GetItem(Guid id);

        /// <summary>
        /// Сохранить ответ
        /// </summary>
        /// <param name="questionSerie">Ответ</param>
        /// <returns></returns>
        Guid Save(Answer questionSerie);

        /// <summary>
        /// Переупорядочить ответы
        /// </summary>
        /// <param name="id">Id ответа</param>
        /// <param name="offset">Сдвиг</param>
        void ReOrder(Guid id, int offset);
    }
}
