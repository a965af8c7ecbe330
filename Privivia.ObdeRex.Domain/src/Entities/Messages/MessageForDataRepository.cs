/*
 * IMessage bundling an action with an object array of arguments; the array reference is kept as
 * passed, so later changes the sender makes to it are visible to the receiver.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Interfaces.Messages;

namespace Privivia.ObdeRex.Domain.Entities.Messages
{
    public class MessageForDataRepository : IMessage
	{
		public MessageActions Action { get; set; }
		public object[] Parameters { get; set; }
		public RoutingDataContainer Container{get; set;}

		public MessageForDataRepository(MessageActions action, params object[] parameters)
		{
			Action = action;
            Parameters = parameters;
        }
	}
}
