/*
 * Maps Muscle rows eagerly, takes new IDs from the MUSCLE_SEQ generator that MappingHelper
 * realigns, stores Side as an integer, and owns a lazily loaded collection of normalizations.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Template;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Common
{
  public class MuscleMap : ClassMap<Muscle>
  {
    public MuscleMap()
    {
      this.Table("Muscle");
      this.Not.LazyLoad();
      this.Id(_ => _.MuscleId).GeneratedBy.Sequence("MUSCLE_SEQ");
      this.Map(_ => _.Name);
      this.Map(_ => _.Side)
        .CustomType<int>();
      this.Map(_ => _.XCoordinate);
      this.Map(_ => _.YCoordinate);
      this.References(_ => _.MuscleGroup).Cascade.None()
        .ForeignKey("FK_MUSCLEGROUP")
        .Column("MuscleGroup");
      // Inverse leaves the EmgNormalization MuscleId key to the child side, and removing a
      // normalization from the collection deletes its row.
      this.HasMany(_ => _.Normalizations)
        .Cascade.AllDeleteOrphan()
        .KeyColumn("MuscleId")
        .Inverse()
        .LazyLoad()
        .Table("EmgNormalization");
        }
  }
}
