/*
 * IMessage of an action plus untyped arguments; neither is checked, so a null parameter array is
 * accepted and any index access by the receiver must guard against it; Container starts null.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Interfaces.Messages;

namespace Privivia.ObdeRex.Domain.Entities.Messages
{
    public class MessageForPersonListViewModel : IMessage
    {
        public MessageActions Action { get; set; }
        public object[] Parameters { get; set; }
        public RoutingDataContainer Container { get; set; }

        public MessageForPersonListViewModel(MessageActions action, params object[] parameters)
        {
            Action = action;
            Parameters = parameters;
        }
    }
}
