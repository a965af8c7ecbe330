using Privivia.Services.Interfaces.Models.Worksheets;
using Privivia.Services.Interfaces.Paging;
using System;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Интерфейс работы с вопросом
    /// </summary>
    public interface IQuestionService
    {
        /// <summary>
        /// Получить список Question
        /// </summary>
        /// <param name="pagingParams">Параметры пэйджинга</param>
        /// <returns></returns>
        PageableList<Question> GetList(PagingParams pagingParams = null);

        /// <summary>
        /// Удалить Question
        /// </summary>
        /// <param name="id">Id Question</param>
        void Delete(Guid id);

        /// <summary>
        /// Получить Question
        /// </summary>
        /// <param name="id">Id Question</param>
        /// <returns></returns>
        Question GetItem(Guid id);

        /// <summary>
        /// Сохранить вопорс
        /// </summary>
        /// <param name="questionSerie">Вопрос</param>
        /// <returns></returns>
        Guid Save(Question questionSerie);

        /// <summary>
        /// Переупорядочить вопросы
        /// </summary>
        /// <param name="id">Id вопроса</param>
        /// <param name="offset">Величина сдвига</param>
        void ReOrder(Guid id, int offset);
    }
}
