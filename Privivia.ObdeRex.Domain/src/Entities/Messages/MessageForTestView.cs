/*
 * IMessage holding an action and its untyped arguments, both stored by the constructor as given;
 * Container is left null and must be set by routing code before use.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Interfaces.Messages;

namespace Privivia.ObdeRex.Domain.Entities.Messages
{
	public class MessageForTestView : IMessage
	{
		public MessageActions Action { get; set; }
		public object[] Parameters { get; set; }
		public RoutingDataContainer Container { get; set; }

        public MessageForTestView(MessageActions action, params object[] parameters)
		{
			Action = action;
			Parameters = parameters;
		}
	}
}
