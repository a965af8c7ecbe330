/*
 * Carries the NHibernate session, template, protocol step, protocol and person for copying a test,
 * plus a NoSave flag; it only holds values.
 */
using NHibernate;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    using Privivia.ObdeRex.Domain.Interfaces.Person;
    using Privivia.ObdeRex.Domain.Interfaces.Protocol;
    using Privivia.ObdeRex.Domain.Interfaces.Template;
    
    public class TestCopyContext
    {
        public ISession Session { get; set; }
        public ITemplate Template { get; set; }
        public IProtocolStep ProtocolStep { get; set; }
        public IProtocol Protocol { get; set; }
        public IPerson Person { get; set; }
        public bool NoSave { get; set; }
    }
}
