/*
 * Contract for a message handed to the event dispatcher: an action, its parameters as an untyped
 * array and a routing container.
 */
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Interfaces.Messages
{
     /// <summary>
     /// Parameters is object[], so each handler must know the order and types its Action expects
     /// and cast each element.
     /// </summary>
     public interface IMessage
    {
        /// <summary>
        /// Action to perform - Action defined in <see cref="MessageActions"/>.
        /// </summary>
        MessageActions Action { get; set; }

        /// <summary>
        /// Defines parameters sent to event dispatcher.
        /// </summary>
        object[] Parameters { get; set; }

        /// <summary>
        /// Routing container with message, action, object.
        /// </summary>
        RoutingDataContainer Container { get; set; }
    }
}
