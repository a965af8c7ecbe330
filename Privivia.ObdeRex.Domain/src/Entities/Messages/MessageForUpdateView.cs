/*
 * IMessage of an action, an object parameter array and a routing container; the constructor fills
 * only the first two, and receivers must unbox any value types in the array.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Interfaces.Messages;

namespace Privivia.ObdeRex.Domain.Entities.Messages
{
    public class MessageForUpdateView : IMessage
    {
        public MessageActions Action { get; set; }
        public object[] Parameters { get; set; }

        public RoutingDataContainer Container { get; set; }

        public MessageForUpdateView(MessageActions action, params object[] parameters)
        {
            Action = action;
            Parameters = parameters;
        }
    }
}
