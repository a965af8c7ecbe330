/*
 * Empty class with only a parameterless constructor; it holds no action, parameters or container.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Interfaces.Messages;

namespace Privivia.ObdeRex.Domain.Entities.Messages
{
    public class MlMessage
    {
        public MlMessage()
        {
        }
    }
}
