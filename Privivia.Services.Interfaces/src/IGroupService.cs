/*
 * Declares the group contract: paged listing, lookup, saving and deletion of groups, plus person
 * and questionnaire membership, anonymous respondents, member tags, roles and yes/no permission
 * checks. List calls take PagingParams and return PageableList wrappers, while Save returns the
 * group's Guid.
 */
using Privivia.Services.Interfaces.Models;
using Privivia.Services.Interfaces.Paging;
using System;
using System.Collections.Generic;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Интерфейс работы с группами
    /// </summary>
    public interface IGroupService
    {
        /// <summary>
        /// Получить список Groups
        /// </summary>
        /// <param name="pagingParams">Параметры пэйджинга</param>
        /// <returns></returns>
        PageableList<Group> GetList(PagingParams pagingParams = null);

        /// <summary>
        /// Удалить Group
        /// </summary>
        /// <param name="id">Id Group</param>
        void Delete(Guid id);

        /// <summary>
        /// Получить Group
        /// </summary>
        /// <param name="id">Id Group</param>
        /// <returns></returns>
        Group GetItem(Guid id);

        /// <summary>
        /// Сохранить Group
        /// </summary>
        /// <param name="group"></param>
        Guid Save(Group group);
        /// <summary>
        /// Unlike GetList, pagingParams has no default here, so callers must always pass it.
        /// </summary>
        PageableList<PersonInGroupModel> GetPersonsList(PagingParams pagingParams);
        IList<Group> GetAdminGroups(Guid id);
        /// <summary>
        /// The role is passed as a plain int rather than the RoleType enum that IAuthService uses;
        /// the overload further down also takes the group id and person id.
        /// </summary>
        void ChangePersonRole(Guid id, int role);
        /// <summary>
        /// Takes a single Guid, while the overload further down takes a person id and a group id
        /// separately.
        /// </summary>
        void DeletePersonFromGroup(Guid id);
        void AddPersonToGroup(Person2Group model);
        void DeletePersonFromGroup(Guid personId, Guid groupId);
        void DeleteQuestionnaireFromGroup(Guid questionnaireId, Guid groupId);
        void AddQuestionnaireToGroup(Models.Worksheets.Questionnaire2Group model);
        bool IsPersonExistsInGroup(Guid personId, Guid groupId);
        PageableList<PersonGroupModel> GetPersonGroupList(Guid personId, PagingParams pagingParams = null);
        IList<string> GetAllGroupTags(Guid id);
        /// <summary>
        /// Tags are keyed by the person-to-group id, not by a person id or group id alone.
        /// </summary>
        void UpdateUserTags(Guid personToGroupId, IList<string> tags);
        bool IsHasAccessToManageGroup(Guid personId, Guid groupId);
        PageableList<AnonymousInGroupModel> GetAnonymousList(Guid groupId, PagingParams pagingParams = null);
        IList<OptionModel> GetGroupMembers(Guid groupId);
        void ReassignAnonymousToPerson(Guid anonymousId, Guid personId, Guid questionnaireId);
        bool CanCreateAdmin(Guid groupId);
        void ChangePersonRole(Guid groupId, Guid personId, int role);
        bool CanCreateGroup(Guid personId);
        bool CanAssignDeassignQuestionnarie(Guid groupId);
    }
}
