/*
 * Describes a test protocol: its list of steps, the protocol groups it belongs to, and the person
 * links in OpenedBy. It carries flags for system, hidden, proprietary and removed states, and it
 * raises property changes through INotifyPropertyChanged.
 */
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Interfaces.Person;

namespace Privivia.ObdeRex.Domain.Interfaces.Protocol
{
    public interface IProtocol : INotifyPropertyChanged
    {
        int ProtocolId { get; set; }
        bool System { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        DateTime LastUsed { get; set; }
        string LastUsedGui { get; }
        bool AllowReordering { get; set; }
        bool Active { get; set; }
        bool Hidden { get; set; }
        bool Proprietary { get; set; }
        IList<IProtocolStep> Steps { get; set; }
        IList<IProtocolGroup> ProtocolGroups { get; set; }

        IList<IPersonProtocol> OpenedBy { get; set; }

        IProtocolStep CurrentStep { get; set; }

        bool HasTests { get; set; }

        bool Removed { get; set; }

        void Notify();
        /// <summary>
        /// All three flags default to true, so a bare Copy() includes groups, steps and OpenedBy;
        /// pass false to leave any of them out.
        /// </summary>
        IProtocol Copy(bool withGroup = true, bool withSteps = true, bool withOpenedBy = true);
    }
}
