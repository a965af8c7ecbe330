/*
 * Maps normalisation records with a timestamp, norm value, Mvc and muscle name, keyed from
 * EMGNORMALIZATION_SEQ.
 */
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.Template;

namespace Privivia.ObdeRex.Domain.Mappings.Template;

public class EmgNormalizationMap : ClassMap<EmgNormalization>
{
  public EmgNormalizationMap()
  {
    Table("EmgNormalization");
    Not.LazyLoad();
    Id(_ => _.EmgNormalizationId).GeneratedBy.Sequence("EMGNORMALIZATION_SEQ");
    Map(_ => _.DateAndTime);
    Map(_ => _.NormValue);
    Map(_ => _.Mvc);
    Map(_ => _.MuscleName);
    // Saving or deleting this record never saves or deletes the person or the muscle.
    References(_ => _.Person).Cascade.None().ForeignKey("FK_Person").Column("Person");
    References(_ => _.Muscle).Cascade.None().ForeignKey("FK_Muscle").Column("Muscle");
  }
}
