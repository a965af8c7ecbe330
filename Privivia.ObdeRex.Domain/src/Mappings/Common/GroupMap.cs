/*
 * Maps a person group to the quoted Group table. Group is an SQL reserved word, so backticks make
 * NHibernate quote it.
 */
using FluentNHibernate.Data;
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Mappings.Common;

public class GroupMap : ClassMap<Group>
{
    public GroupMap()
    {
        Table("`Group`");

        Not.LazyLoad();

        Id(_ => _.GroupId).GeneratedBy.Sequence("GROUP_SEQ");

        Map(_ => _.UniversalId);
        Map(_ => _.Name);
        Map(_ => _.Description);
        Map(_ => _.System);
        Map(_ => _.Active);

        // This side owns the Person_Group join rows, and saving a group also saves new members.
        // The names must match PersonMap.
        HasManyToMany(_ => _.Members).Table("`Person_Group`").ParentKeyColumn("`Group`").ChildKeyColumn("`Person`").Cascade.SaveUpdate().LazyLoad();
    }
}
