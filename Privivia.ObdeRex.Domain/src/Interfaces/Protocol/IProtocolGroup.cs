/*
 * Groups protocols under a name and description, with flags for active, system and visible, and a
 * Guid SequenceNumber.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Interfaces.Protocol
{
    public interface IProtocolGroup : INotifyPropertyChanged
    {
        /// <summary>
        /// ProtocolGroupId has no setter, unlike ProtocolId and ProtocolStepId, so it cannot be
        /// reassigned through this interface.
        /// </summary>
        int ProtocolGroupId { get; }
        string Name { get; set; }
        string Description { get; set; }
        bool Active { get; set; }
        bool System { get; set; }
        IList<IProtocol> Protocols { get; set; }
        bool Visible { get; set; }

        Guid SequenceNumber { get; set; }

        string NameTranslated { get; }

        bool CanTranslateName { get; set; }
    }
}
