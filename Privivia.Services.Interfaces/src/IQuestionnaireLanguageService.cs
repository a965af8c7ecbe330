using System;
using System.Collections.Generic;
using Privivia.Services.Interfaces.Models.Worksheets;
using Privivia.Services.Interfaces.Paging;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    ///  Сервис работы с переводами для анкет 
    /// </summary>
    public interface IQuestionnaireLanguageService
    {
        /// <summary>
        /// Получить один перевод для анкеты по фильтрам
        /// </summary>
        /// <param name="filters">Фильтры</param>
        /// <returns></returns>
        EntityTranslationModel GetItem(IList<FilterParam> filters);

        /// <summary>
        /// Получить список переводов для анкеты по фильтрам
        /// </summary>
        /// <param name="filters">Фильтры</param>
        /// <returns></returns>
        IList<EntityTranslationModel> GetList(IList<FilterParam> filters);

        /// <summary>
        /// Удалить перевод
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
