/*
 * Maps a protocol step type to the ProtocolStepType table, loaded eagerly without proxies.
 */
using Privivia.ObdeRex.Domain.Entities.Protocol;
using FluentNHibernate.Mapping;
using NHibernate.Persister.Entity;
using NHibernate.SqlCommand;

namespace Privivia.ObdeRex.Domain.Mappings.Protocol
{
    public class ProtocolStepTypeMap : ClassMap<ProtocolStepType>
    {
        public ProtocolStepTypeMap()
        {
            Table("ProtocolStepType");
            Not.LazyLoad();
            // No generator is named, so the id strategy comes from FluentNHibernate's default.
            Id(_ => _.ProtocolStepTypeId);
            Map(_ => _.Name);
            Map(_ => _.TypeName);
        }
    }
}
