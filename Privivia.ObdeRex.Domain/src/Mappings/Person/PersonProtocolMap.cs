/*
 * Maps the link between a person and a protocol, tagged with a collection id, to the
 * PersonProtocol table. With lazy loading off, its objects are loaded at once rather than as
 * proxies.
 */
using Privivia.ObdeRex.Domain.Entities.Person;
using FluentNHibernate.Data;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Person;

public class PersonProtocolMap : ClassMap<PersonProtocol>
{
    public PersonProtocolMap()
    {
        Table("PersonProtocol");
        Not.LazyLoad();

        Id(_ => _.PersonProtocolId).GeneratedBy.Sequence("PERSONPROTOCOL_SEQ");
        Map(_ => _.CollectionId);

        References(_ => _.Person, "Person");
        References(_ => _.Protocol, "Protocol");
    }
}
