using System;
using System.Collections.Generic;
using Privivia.Services.Interfaces.Models.Worksheets;
using Privivia.Services.Interfaces.Paging;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Сервис работы с переводами ответов
    /// </summary>
    public interface IAnswerLanguageService
    {
        /// <summary>
        /// Получить один перевод для ответа по фильтрам
        /// </summary>
        /// <param name="filters">Фильтры</param>
        /// <returns></returns>
        EntityTranslationModel GetItem(IList<FilterParam> filters);

        /// <summary>
        /// Получить список переводов для ответа по фильтрам
        /// </summary>
        /// <param name="filters">Фильтры</param>
        /// <returns></returns>
        IList<EntityTranslationModel> GetList(IList<FilterParam> filters);

        /// <summary>
        /// Удалить перевод ответа   
        /// </summary>
        /// <param name="id">Id перевода</param>
        void Delete(Guid id);

        /// <summary>
        /// Сохранить перевод
        /// </summary>
        /// <param name="item">Перевод</param>
        void Save(EntityTranslationModel item);
    }
}
