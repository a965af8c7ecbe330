/*
 * Action-and-parameters pair that, unlike the other messages, implements no IMessage and has no
 * Container, so code that expects an IMessage cannot accept it.
 */
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Entities.Messages
{
    public class MessageLensesRange
    {
        public MessageActions Action { get; set; }
        public object[] Parameters { get; set; }

        public MessageLensesRange(MessageActions action, object[] parameters)
        {
            Action = action;
            Parameters = parameters;
        }
    }
}
