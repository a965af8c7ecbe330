/*
 * IMessage carrying an action and its parameters; the constructor assigns them directly without
 * copying or validation and leaves the Container property for routing code to set.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Interfaces.Messages;

namespace Privivia.ObdeRex.Domain.Entities.Messages
{
    public class MessForTestTableControl : IMessage
    {
        public MessageActions Action { get; set; }
        public object[] Parameters { get; set; }
        public RoutingDataContainer Container { get; set; }

        public MessForTestTableControl(MessageActions action, params object[] parameters)
        {
            Action = action;
            Parameters = parameters;
        }
    }
}
