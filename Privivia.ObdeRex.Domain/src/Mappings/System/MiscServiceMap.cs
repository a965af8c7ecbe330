/*
 * Maps a service value entry to the MiscService table, with ids from MISCSERVICE_SEQ, and stores
 * its name, scope and value type as integers.
 */
using Privivia.ObdeRex.Domain.Entities.System;
using FluentNHibernate.Mapping;
using NHibernate.Persister.Entity;
using NHibernate.SqlCommand;

namespace Privivia.ObdeRex.Domain.Mappings.System
{
    public class MiscServiceMap : ClassMap<MiscService>
    {
        public MiscServiceMap()
        {
            Table("MiscService");
            // Not.LazyLoad makes loads return real instances instead of proxies.
            Not.LazyLoad();
            Id(_ => _.ServiceId).GeneratedBy.Sequence("MISCSERVICE_SEQ");
            Map(_ => _.Name).CustomType<int>();
            Map(_ => _.Scope).CustomType<int>();
            Map(_ => _.ValueType).CustomType<int>();
            Map(_ => _.ServiceValue);
        }
    }
}
