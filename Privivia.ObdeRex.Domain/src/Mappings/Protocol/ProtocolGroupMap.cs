/*
 * Maps a protocol group to the ProtocolGroup table, with ids from PROTOCOLGROUP_SEQ, and stores
 * its descriptive fields and the protocols it contains.
 */
using Privivia.ObdeRex.Domain.Entities.Protocol;
using Privivia.ObdeRex.Domain.Entities.System;
using FluentNHibernate.Mapping;
using NHibernate;

namespace Privivia.ObdeRex.Domain.Mappings.Protocol
{
    public class ProtocolGroupMap : ClassMap<ProtocolGroup>
    {
        public ProtocolGroupMap()
        {
            Table("ProtocolGroup");
            Id(_ => _.ProtocolGroupId).GeneratedBy.Sequence("PROTOCOLGROUP_SEQ");
            Map(_ => _.Name);
            Map(_ => _.Description);
            Map(_ => _.Active);
            Map(_ => _.System);
            Map(_ => _.CreationDate);
           
            // This side owns the Protocol_ProtocolGroup rows because ProtocolMap's side is
            // inverse, so membership changes persist only through this collection; SaveUpdate also
            // saves new protocols.
            HasManyToMany(_ => _.Protocols).Table("Protocol_ProtocolGroup").ParentKeyColumn("ProtocolGroup").ChildKeyColumn("Protocol").Cascade.SaveUpdate().LazyLoad();
        }
    }
}
