/*
 * IMessage carrying an action and untyped parameters; construction assigns only those two and
 * leaves the RoutingDataContainer reference null until routing code provides one.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Interfaces.Messages;

namespace Privivia.ObdeRex.Domain.Entities.Messages
{
    public class MessageForSystemSync : IMessage
    {
        public MessageActions Action { get; set; }
        public object[] Parameters { get; set; }
        public RoutingDataContainer Container { get; set; }

        public MessageForSystemSync(MessageActions action, params object[] parameters)
        {
            Action = action;
            Parameters = parameters;
        }
    }
}
