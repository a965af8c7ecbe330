using Privivia.Services.Interfaces.Models;
using Privivia.Services.Interfaces.Models.Worksheets;
using Privivia.Services.Interfaces.Paging;
using System;
using System.Collections.Generic;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Сервис персон
    /// </summary>
    public interface IPersonService
    {
        /// <summary>
        /// Получить список Persons
        /// </summary>
        /// <param name="pagingParams">Параметры пэйджинга</param>
        /// <returns></returns>
        PageableList<Person> GetList(PagingParams pagingParams = null);

        /// <summary>
        /// Получить список Persons по строке
        /// </summary>
        /// <param name="searchValue">Значение для поиска</param>
        /// <param name="pagingParams">Параметры пэйджинга</param>
        /// <returns></returns>
        PageableList<Person> GetList(string searchValue, PagingParams pagingParams = null);

        /// <summary>
        /// Удалить Person
        /// </summary>
        /// <param name="id">Id Person</param>
        void Delete(Guid id);

        /// <summary>
        /// Получить Person
        /// </summary>
        /// <param name="id">Id Person</param>
        /// <returns></returns>
        Person GetItem(Guid id);

        /// <summary>
        /// Сохранить Person
        /// </summary>
        /// <param name="person"></param>
        Guid Save(Person person);

        /// <summary>
        /// Получить список Id групп персоны 
        /// </summary>
        /// <param name="id">Id персоны</param>
        /// <returns></returns>
        IList<Guid> GetPersonGroupIds(Guid id);

        /// <summary>
        /// Получить список групп персоны
        /// </summary>
        /// <param name="id">Id персоны</param>
        /// <returns></returns>
        IList<OptionModel> GetPersonGroups(Guid id);

        /// <summary>
        /// Получить персону по email
        /// </summary>
        /// <param name="email">Email</param>
        /// <returns></returns>
        Person GetPersonByEmail(string email);

        /// <summary>
        /// Links a questionnaire to a person through a Questionnaire2Person record.
        /// </summary>
        void AddQuestionnaireToPerson(Questionnaire2Person model);
        /// <summary>
        /// Returns the person's subscription plans as a pageable list, with no paging parameters
        /// taken.
        /// </summary>
        PageableList<PersonSubscriptionPlanModel> GetPersonSubscriptionPlans(Guid personId);
        /// <summary>
        /// Returns the subscription plan currently attached to the person.
        /// </summary>
        SubscriptionPlan GetCurrentPersonSubscription(Guid personId);
        /// <summary>
        /// Attaches a plan to a person through a Person2SubscriptionPlan record.
        /// </summary>
        void AddSubscriptionToPerson(Person2SubscriptionPlan model);
        /// <summary>
        /// The id parameter lets a save check a person's own email without counting that person as
        /// a duplicate.
        /// </summary>
        bool IsEmailExists(string email, Guid id);
    }
}
