using Privivia.Services.Interfaces.Models;
using Privivia.Services.Interfaces.Models.Worksheets;
using System;
using System.Collections.Generic;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Сервис работы с языками
    /// </summary>
    public interface ILanguageService
    {
        /// <summary>
        /// Получить доступные опросника языков анкеты
        /// </summary>
        /// <param name="questionnaireId">Id опросника</param>
        /// <returns></returns>
        IList<OptionModel> GetLanguages(Guid questionnaireId);

        /// <summary>
        /// Получить язык по умолчанию
        /// </summary>
        /// <param name="code">Код языка</param>
        /// <returns></returns>
        Language GetDefaultLanguageByCode(string code);
    }
}
