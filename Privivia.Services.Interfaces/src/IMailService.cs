namespace Privivia.Services.Interfaces
{
    /// <summary>
    /// Сервис работы с почтой
    /// </summary>
    public interface IMailService
    {
        /// <summary>
        /// Sends to one address; the template and subject are picked by name.
        /// </summary>
        void Send(string email, string templateName, string subjectName);
    }
}
