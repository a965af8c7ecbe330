/*
 * Inherits everything from GenericMessage unchanged; only its type distinguishes it from other
 * messages.
 */
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Entities.Messages
{
    public class MessageForNumControl : GenericMessage
	{
		public MessageForNumControl(MessageActions action, params object[] parameters) : base(action, parameters)
		{
		}
	}
}
