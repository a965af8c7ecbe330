/*
 * IMessage with an action and untyped parameters; unlike most messages here, its constructor
 * creates an empty RoutingDataContainer, so Container is not null right after construction.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Interfaces.Messages;

namespace Privivia.ObdeRex.Domain.Entities.Messages
{
    public class MessageForDataAnalysis : IMessage
    {
        public MessageActions Action { get; set; }
        public object[] Parameters { get; set; }
        public RoutingDataContainer Container { get; set; }

        public MessageForDataAnalysis(MessageActions action, params object[] parameters)
        {
            Action = action;
            Parameters = parameters;

            Container = new RoutingDataContainer();
        }
    }
}
