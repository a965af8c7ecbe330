using Privivia.Services.Interfaces.Models;
using Privivia.Services.Interfaces.Models.Worksheets;
using Privivia.Services.Interfaces.Paging;
using System;
using System.Collections.Generic;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Интерфейс работы с опросниками
    /// </summary>
    public interface IQuestionnaireService
    {
        /// <summary>
        /// Получить список
        /// </summary>
        /// <param name="pagingParams">Параметры пэйджинга</param>
        /// <returns></returns>
        PageableList<Questionnaire> GetList(PagingParams pagingParams = null);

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
        Questionnaire GetItem(Guid id);

        /// <summary>
        /// Сохранить
        /// </summary>
        /// <param name="questionnaire">Опросник</param>
        Guid Save(Questionnaire questionnaire);

        /// <summary>
        /// Получить список Id групп у которых есть доступ к опроснику
        /// </summary>
        /// <param name="id">Id опросника</param>
        /// <returns></returns>
        IList<Guid> GetQuestionnaireGroupIds(Guid id);

        /// <summary>
        /// Получить Id языка по умолчанию для опросника
        /// </summary>
        /// <param name="id">Id опросника</param>
        /// <returns></returns>
        Guid? GetDefaultLanguage(Guid id);

        /// <summary>
        /// Получить список опросников для групп
        /// </summary>
        /// <param name="groupId">Id группы</param>
        /// <param name="personId">Id пользователя</param>
        /// <param name="pagingParams">Параметры пэйджинга</param>
        /// <returns></returns>
        PageableList<QuestionnaireGroupModel> GetListForGroup(Guid groupId, Guid personId, PagingParams pagingParams = null);

        /// <summary>
        /// Получить маршрут для навигации по серии вопроса
        /// </summary>
        /// <param name="questionnaireId">Id опросника</param>
        /// <param name="languageId">Id языка</param>
        /// <param name="questionSerieId">Id серии вопроса</param>
        /// <param name="questionId">Id вопроса</param>
        BreadcrumbModel GetBreadcrumbModel(Guid questionnaireId, Guid languageId, Guid questionSerieId, Guid questionId);
    }
}
