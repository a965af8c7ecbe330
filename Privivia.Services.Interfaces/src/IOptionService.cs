using Privivia.Services.Interfaces.Models;
using System;
using System.Collections.Generic;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Сервис получения выпадающих списков
    /// </summary>
    public interface IOptionService
    {
        /// <summary>
        /// Получить пол
        /// </summary>
        /// <returns></returns>
        IList<OptionModel> GetGenderOptions();

        /// <summary>
        /// Получить список единиц
        /// </summary>
        /// <returns></returns>
        IList<OptionModel> GetUnitOptions();

        /// <summary>
        /// Получить список групп
        /// </summary>
        /// <returns></returns>
        IList<OptionModel> GetGroupOptions();

        /// <summary>
        /// Получить типы видов спорта
        /// </summary>
        /// <returns></returns>
        IList<OptionModel> GetSportTypeOptions();

        /// <summary>
        /// Получить список видов спорта
        /// </summary>
        /// <returns></returns>
        IList<OptionModel> GetSportOptions();

        /// <summary>
        /// Получить список персон
        /// </summary>
        /// <returns></returns>
        IList<OptionModel> GetPersonOptions();

        /// <summary>
        /// Получить список языков
        /// </summary>
        /// <returns></returns>
        IList<OptionModel> GetLanguageOptions();

        /// <summary>
        /// Получить список квалификаций
        /// </summary>
        /// <returns></returns>
        IList<OptionModel> GetQualificationOptions();

        /// <summary>
        /// Получить субспорты по спорту
        /// </summary>
        /// <param name="sportId">Id спорта</param>
        /// <returns></returns>
        IList<OptionModel> GetSubSportOptions(Guid sportId);
    }
}
