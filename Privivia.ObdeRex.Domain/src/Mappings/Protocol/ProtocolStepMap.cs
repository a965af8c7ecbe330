/*
 * Maps a protocol step to the quoted ProtocolStep table, with ids from PROTOCOLSTEP_SEQ. It stores
 * its position, visibility and texts, and links the step to its type and owning protocol.
 */
using Privivia.ObdeRex.Domain.Entities.Protocol;
using FluentNHibernate.Mapping;
using NHibernate.Persister.Entity;
using NHibernate.SqlCommand;

namespace Privivia.ObdeRex.Domain.Mappings.Protocol
{
    public class ProtocolStepMap : ClassMap<ProtocolStep>
    {
        public ProtocolStepMap()
        {
            // Backticks quote the table and several column names for the dialect.
            Table("`ProtocolStep`");
            Not.LazyLoad();
            Id(_ => _.ProtocolStepId).GeneratedBy.Sequence("PROTOCOLSTEP_SEQ");
            Map(_ => _.Position).Column("`Position`");
            Map(_ => _.Hidden).Column("`Hidden`");
            Map(_ => _.Name).Column("`Name`");
            Map(_ => _.SubName);
            Map(_ => _.Description).Column("`Description`");
            References(_ => _.ProtocolStepType, "ProtocolStepType").Cascade.None();
            // ProtocolMap's inverse Steps collection relies on this column, and Cascade.None means
            // the protocol is never saved from here.
            References(_ => _.Protocol, "Protocol").Cascade.None();
        }
    }
}
