/*
 * Message kinds: none, information, warning, error or question, starting at 0.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum MessageType
    {
        None,
        Information,
        Warning,
        Error,
        Question
    }
}
