/*
 * Maps a test protocol to the Protocol table, with ids from PROTOCOL_SEQ. It stores its flags and
 * a private last-used value, and links it to its ordered steps, the persons who opened it and its
 * groups. All three collections are inverse, so each link is written from the other entity.
 */
using Privivia.ObdeRex.Domain.Entities.Person;
using Privivia.ObdeRex.Domain.Entities.Protocol;
using FluentNHibernate;
using FluentNHibernate.Mapping;
using NHibernate.Persister.Entity;
using NHibernate.SqlCommand;

namespace Privivia.ObdeRex.Domain.Mappings.Protocol
{
    public class ProtocolMap : ClassMap<Entities.Protocol.Protocol>
    {
        public ProtocolMap()
        {
            Table("Protocol");
            Id(_ => _.ProtocolId).GeneratedBy.Sequence("PROTOCOL_SEQ");
            Map(_ => _.Name);
            Map(_ => _.System);
            Map(_ => _.Description);
            // LastUsed is read into and written from the private _lastUsed field.
            Map(Reveal.Member<Entities.Protocol.Protocol>("_lastUsed"), "LastUsed");
            Map(_ => _.AllowReordering);
            Map(_ => _.Active);
            Map(_ => _.Hidden);
            Map(_ => _.Proprietary);
            Map(_ => _.HasTests);

            // Each step's Protocol reference fills the Protocol column, so new steps must point at
            // this protocol.
            HasMany(_ => _.Steps).Cascade.SaveUpdate().Cascade.DeleteOrphan().Table("ProtocolStep").KeyColumn("Protocol").Inverse().NotFound.Ignore().LazyLoad();
            // PersonProtocol rows are saved and deleted with the protocol, and entries removed
            // from OpenedBy are deleted.
            HasMany(_ => _.OpenedBy).Cascade.AllDeleteOrphan().Table("PersonProtocol").KeyColumn("Protocol").Inverse().LazyLoad();
            // Inverse means adding a group here alone writes no join row; ProtocolGroup.Protocols
            // must change too.
            HasManyToMany(_ => _.ProtocolGroups).Table("Protocol_ProtocolGroup").ParentKeyColumn("Protocol").ChildKeyColumn("ProtocolGroup").Inverse().LazyLoad();
        }
    }
}
