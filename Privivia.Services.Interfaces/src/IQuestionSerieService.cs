using System;
using System.Collections.Generic;
using Privivia.Services.Interfaces.Models;
using Privivia.Services.Interfaces.Models.Worksheets;
using Privivia.Services.Interfaces.Paging;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Интерфейс работы с сериями вопросов
    /// </summary>
    public interface IQuestionSerieService
    {
        /// <summary>
        /// Получить список QuestionSeries
        /// </summary>
        /// <param name="pagingParams">Параметры пэйджинга</param>
        /// <returns></returns>
        PageableList<QuestionSerie> GetList(PagingParams pagingParams = null);

        /// <summary>
        /// Удалить QuestionSeries
        /// </summary>
        /// <param name="id">Id QuestionSeries</param>
        void Delete(Guid id);

        /// <summary>
        /// Получить QuestionSeries
        /// </summary>
        /// <param name="id">Id QuestionSeries</param>
        /// <returns></returns>
        QuestionSerie GetItem(Guid id);

        /// <summary>
        /// Сохранить  серию вопросов
        /// </summary>
        /// <param name="questionSerie">Серия вопросов</param>
        /// <returns></returns>
        Guid Save(QuestionSerie questionSerie);

        /// <summary>
        /// Переупорядочить серии вопроосв
        /// </summary>
        /// <param name="id">Id серии вопросов</param>
        /// <param name="offset">Сдвиг</param>
        void ReOrder(Guid id, int offset);

        /// <summary>
        /// Получить доступные типы для кнопок
        /// </summary>
        /// <returns>Типы кнопок</returns>
        IList<OptionModel> GetTypes();
    }
}
