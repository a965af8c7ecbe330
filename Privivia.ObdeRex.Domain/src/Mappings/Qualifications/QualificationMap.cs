/*
 * Maps a qualification to the Qualification table, with ids from QUALIFICATION_SEQ, and stores its
 * web id and name along with its test conditions.
 */
using Privivia.ObdeRex.Domain.Entities.Qualifications;
using FluentNHibernate.Mapping;
using NHibernate.Persister.Entity;
using NHibernate.SqlCommand;

namespace Privivia.ObdeRex.Domain.Mappings.Qualifications
{
    public class QualificationMap :  ClassMap<Qualification>
    {
        public QualificationMap()
        {
            Table("Qualification");
            Id(_ => _.QualificationId).GeneratedBy.Sequence("QUALIFICATION_SEQ");
            Map(_ => _.WebId);
            Map(_ => _.Name);
            // The link rows live in the Qualification_TestCondition join table; with no cascade,
            // each test condition must already be saved.
            HasManyToMany(_ => _.TestConditions).Table("Qualification_TestCondition").ParentKeyColumn("Qualification").ChildKeyColumn("TestCondition").LazyLoad();
        }
    }
}
