/*
 * Maps a person to the Person table: plain columns, a country reference, and child collections
 * whose rows carry the person's key in a Person column. Owned children (biometrics, feedback
 * settings, injuries, sports, normalizations) are saved and deleted with the person, while linked
 * units are only saved with it. Group membership rows are written from the group side.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Person;
using FluentNHibernate.Data;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Person;

public class PersonMap : ClassMap<Entities.Person.Person>
{
    public PersonMap()
    {
        Table("Person");

        // The key is drawn from the PERSON_SEQ sequence before the insert, so the id is known as
        // soon as the person is saved.
        Id(_ => _.PersonId).GeneratedBy.Sequence("PERSON_SEQ");
        Map(_ => _.UniversalId);
        Map(_ => _.LocalId);
        Map(_ => _.FirstName);
        Map(_ => _.LastName);
        Map(_ => _.Pid);
        Map(_ => _.Fid);
        Map(_ => _.Supervisor);
        // CustomType<Int32> stores the value as an integer, so renumbering its values would change
        // what stored rows mean; the same holds for the two arm and leg columns.
        Map(_ => _.Gender).CustomType<Int32>();
        Map(_ => _.Address);
        Map(_ => _.PostalCode);
        Map(_ => _.Place);
        Map(_ => _.Phone);
        Map(_ => _.Email);
        Map(_ => _.BirthDate);
        Map(_ => _.Active);
        Map(_ => _.Note);
        Map(_ => _.Sprint);
        Map(_ => _.MaxVelOn20M);
        Map(_ => _.WebUser);
        Map(_ => _.DominantArm).CustomType<Int32>();
        Map(_ => _.DominantLeg).CustomType<Int32>();

        // With no cascade, the country must already be saved; saving a person never inserts or
        // changes a Country row.
        References(_ => _.Country, "Country")
            .Cascade.None();

        // Removing an item from this collection deletes its row, and deleting the person deletes
        // them all; the four collections below follow the same rule.
        HasMany(_ => _.Biometrics)
            .Table("Biometrics")
            .KeyColumn("Person")
            .Cascade.AllDeleteOrphan()
            .LazyLoad();

        HasMany(_ => _.Biofeedbacks)
            .Table("Biofeedback")
            .KeyColumn("Person")
            .Cascade.AllDeleteOrphan()
            .LazyLoad();

        HasMany(_ => _.Injuries)
            .Table("Injury")
            .KeyColumn("Person")
            .Cascade.AllDeleteOrphan()
            .LazyLoad();

        HasMany(_ => _.Sports)
            .Table("Sport")
            .KeyColumn("Person")
            .Cascade.AllDeleteOrphan()
            .LazyLoad();

        HasMany(_ => _.Normalizations)
            .Table("Normalization")
            .KeyColumn("Person")
            .Cascade.AllDeleteOrphan()
            .LazyLoad();

        // Inverse: GroupMap's Members side writes the join rows, so a membership added only here
        // is not saved, and the quoted names must match GroupMap exactly.
        HasManyToMany(_ => _.Groups)
            .Table("`Person_Group`")
            .ParentKeyColumn("`Person`")
            .ChildKeyColumn("`Group`")
            .Inverse().LazyLoad();

        // Deleting the person or removing a unit here leaves the Unit row in place.
        HasMany(_ => _.LinkedUnits)
            .Cascade.SaveUpdate()
            .Table("Unit")
            .KeyColumn("Person")
            .LazyLoad();
    }
}
