/*
 * IMessage with an action and a positional object array; the constructor stores both references in
 * the properties and leaves Container null until routing code sets it.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Interfaces.Messages;

namespace Privivia.ObdeRex.Domain.Entities.Messages
{
    public class MessageForMlSocket : IMessage
    {
        public MessageActions Action { get; set; }
        public object[] Parameters { get; set; }
        public RoutingDataContainer Container { get; set; }

        public MessageForMlSocket(MessageActions action, params object[] parametrs)
        {
            Action = action;
            Parameters = parametrs;
        }
    }
}
