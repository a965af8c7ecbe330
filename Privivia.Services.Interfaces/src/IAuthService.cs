using Privivia.Services.Interfaces.Enums;
using Privivia.Services.Interfaces.Models;
using System;

namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Сервис аутентификации
    /// </summary>
    public interface IAuthService
    {
        /// <summary>
        /// Вход пользователя
        /// </summary>
        /// <param name="login">Логин/email</param>
        /// <param name="password">Пароль</param>
        /// <returns></returns>
        LoginResult Login(string login, string password);

        /// <summary>
        /// Регистрация пользователя
        /// </summary>
        /// <param name="login">Логин/email</param>
        /// <param name="password">Пароль</param>
        /// <returns>Id пользователя</returns>
        string Register(string login, string password);

        /// <summary>
        /// Установка пользователю Person
        /// </summary>
        /// <param name="userId">Id пользователя</param>
        /// <param name="personId">Id персоны</param>
        void SetPerson(string userId, Guid personId);

        /// <summary>
        /// Установить пользователю роль
        /// </summary>
        /// <param name="userId">Id пользователя</param>
        /// <param name="role">Роль</param>
        void SetRole(string userId, RoleType role);
        
        /// <summary>
        /// Изменение пароля
        /// </summary>
        /// <param name="userId">Id пользователя</param>
        /// <param name="password">Пароль</param>
        void SetPassword(string userId, string password);

        /// <summary>
        /// Получение Id пользователя
        /// </summary>
        /// <param name="login">Login</param>
        /// <returns></returns>
        string GetUserId(string login);

        /// <summary>
        /// Удаление пользователя
        /// </summary>
        /// <param name="login">Login</param>
        void DeleteUser(string login);
    }
}
