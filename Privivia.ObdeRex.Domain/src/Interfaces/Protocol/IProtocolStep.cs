/*
 * Describes one step of a protocol: its position, its step type, its test parameters, and the name
 * of the view model that presents it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.Tests;

namespace Privivia.ObdeRex.Domain.Interfaces.Protocol
{
    public interface IProtocolStep : INotifyPropertyChanged
    {
        int ProtocolStepId { get; set; }

        int Position { get; set; }

        bool Hidden { get; set; }

        IProtocolStepType ProtocolStepType { get; set; }

        /// <summary>
        /// Points back to an IProtocol, the same type whose Steps list holds IProtocolStep items.
        /// </summary>
        IProtocol Protocol { get; set; }

        string Name { get; set; }

        string SubName { get; set; }
        string Description { set; get; }

        IList<TestParameter> Parameters { get; set; }

        /// <summary>
        /// ViewModelName is read-only, so only the implementation decides which name it returns.
        /// </summary>
        string ViewModelName { get; }

        void Initialize();
    }
}
