/*
 * Contract for a named group of people with system, active, visible and removed flags, two Guid
 * identifiers and change notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Privivia.ObdeRex.Domain.Interfaces.Common
{
    using System;
    using Privivia.ObdeRex.Domain.Interfaces.Person;

    public interface IGroup
    {
        public event PropertyChangedEventHandler PropertyChanged;
        
        int GroupId { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        bool System { get; set; }
        bool Active { get; set; }
        /// <summary>
        /// Members is a settable IList, so callers can replace the whole list as well as change its
        /// entries.
        /// </summary>
        IList<IPerson> Members { get; set; }

        bool Visible { get; set; }

        Guid SequenceNumber { get; set; }

        Guid UniversalId { get; set; }

        bool Removed { get; set; }
    }
}
