/*
 * IMessage carrying an action and untyped parameters; both are stored by reference as passed, and
 * the routing Container is null until someone assigns it.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Interfaces.Messages;

namespace Privivia.ObdeRex.Domain.Entities.Messages
{
    public class MessageRssiLevel : IMessage
    {
        public MessageActions Action { get; set; }
        public object[] Parameters { get; set; }
        public RoutingDataContainer Container { get; set; }

        public MessageRssiLevel(MessageActions action, params object[] parameters)
        {
            Action = action;
            Parameters = parameters;
        }
    }
}
