/*
 * Serializable IMessage carrying an action, untyped parameters and an optional routing container;
 * for serialization to succeed, every parameter element and the container must themselves be
 * serializable.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Common;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Interfaces.Messages;

namespace Privivia.ObdeRex.Domain.Entities.Messages
{
    [Serializable]
    public class MessageForTestDebugger : IMessage
    {
        public MessageActions Action { get; set; }
        public object[] Parameters { get; set; }
        public RoutingDataContainer Container { get; set; }

        public MessageForTestDebugger(MessageActions action, params object[] parameters)
        {
            Action = action;
            Parameters = parameters;
        }
    }
}
