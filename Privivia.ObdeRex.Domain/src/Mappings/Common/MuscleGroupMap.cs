/*
 * Maps a muscle group and its muscles to the MuscleGroup table.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Common
{
    public class MuscleGroupMap : ClassMap<MuscleGroup>
    {
        public MuscleGroupMap()
        {
            Table("MuscleGroup");

            Id(_ => _.MuscleGroupId);
            Map(_ => _.Name);

            // Cascade.All saves and deletes muscles with the group. A muscle removed from the list
            // is not deleted.
            HasMany(_ => _.Muscles).Cascade.All()
                .KeyColumn("MuscleGroup").LazyLoad();
        }
    }
}
