using System;
using System.Collections.Generic;
using Privivia.Services.Interfaces.Models;
using Privivia.Services.Interfaces.Models.Worksheets;
using Privivia.Services.Interfaces.Paging;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Сервис работы с результатами заполнения анкет
    /// </summary>
    public interface IQuestionnaireResultService
    {
        /// <summary>
        /// Получить результат заполнения анкеты
        /// </summary>
        /// <param name="person2QuestionnaireId">Id заполнения</param>
        /// <param name="languageId">Id языка</param>
        /// <returns></returns>
        QuestionnairePersonResult GetPersonResult(Guid person2QuestionnaireId, Guid languageId);

        /// <summary>
        /// Получить список результатов заполнения анкет
        /// </summary>
        /// <param name="pagingParams">Параметры пэйджинга</param>
        /// <returns></returns>
        PageableList<QuestionnairePersonListResult> GetList(PagingParams pagingParams);

        /// <summary>
        /// Получить список доступных для заполнения анкет
        /// </summary>
        /// <param name="personId">Id пользователя</param>
        /// <returns></returns>
        IList<OptionModel> GetAvailableQuestionnaires(Guid? personId = null);

        /// <summary>
        /// Получить список доступных для заполнения анкет
        /// </summary>
        /// <param name="code">Код переспонента</param>
        /// <returns></returns>
        IList<OptionModel> GetAvailableQuestionnaires(string code);

        /// <summary>
        /// Получить анкету для заполнения
        /// </summary>
        /// <param name="questionareId">Id анкеты</param>
        /// <param name="languageId">Id языка</param>
        /// <returns></returns>
        QuestionnaireFill GetQuestionnaireForFill(Guid questionareId, Guid languageId);

        /// <summary>
        /// Получить анкету для заполнения
        /// </summary>
        /// <param name="code">Код переспондента</param>
        /// <param name="languageId">Id языка</param>
        /// <returns></returns>
        QuestionnaireFill GetQuestionnaireForFill(string code, Guid languageId);

        /// <summary>
        /// Сохранить результаты заполнения анкеты
        /// </summary>
        /// <param name="answerIds">Список Id выбранных ответов</param>
        /// <param name="personId">Id пользователя</param>
        /// <param name="questionnaireId">Id анкеты</param>
        void SavePersonResult(IList<Guid> answerIds, Guid personId, Guid questionnaireId);

        /// <summary>
        /// Сохранить результаты заполнения анкеты
        /// </summary>
        /// <param name="answerIds">Список Id выбранных ответов</param>
        /// <param name="code">Код пользователя</param>
        void SavePersonResult(IList<Guid> answerIds, string code);

        /// <summary>
        /// Удалить результаты заполнения анкеты
        /// </summary>
        /// <param name="person2QuestionnaireId">Заполнение анкеты</param>
        void DeletePersonResult(Guid person2QuestionnaireId);

        /// <summary>
        /// Получить результаты рассчетных серий и сохранить в таблицу рассчетов
        /// </summary>
        /// <param name="person2QuestionnaireId">Id результата</param>
        /// <param name="languageId">Id языка</param>
        /// <returns></returns>
        IList<QuestionnaireCalculatedSerie> GetCalculateSeries(Guid person2QuestionnaireId, Guid languageId);
    }
}
