/*
 * Serializable record linking a person to a protocol, with a collection id and a checked flag; the
 * second constructor presets only Protocol and leaves Person null until it is assigned.
 */
using System;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;

namespace Privivia.ObdeRex.Domain.Entities.Person
{
    [Serializable]
    public class PersonProtocol : IPersonProtocol
    {
        #region implemented IPerson Protocol

        public int PersonProtocolId { get; set; }

        public IPerson Person { get; set; }

        public IProtocol Protocol { get; set; }

        public long CollectionId { set; get; }

        public bool Checked { get; set; }

        public PersonProtocol()
        {
        }

        public PersonProtocol(IProtocol protocol)
        {
            Protocol = protocol;
        }
       
        #endregion
    }
}
