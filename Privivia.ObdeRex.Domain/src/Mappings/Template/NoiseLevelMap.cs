/*
 * Maps a template's min and max noise limits per variable, using quoted column names.
 */
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.Template;

namespace Privivia.ObdeRex.Domain.Mappings.Template;

public class NoiseLevelMap : ClassMap<NoiseLevel>
{
  public NoiseLevelMap()
  {
    Table("`NoiseLevel`");
    Not.LazyLoad();
    // The id is generated per noise level, so a template can hold one noise level per variable.
    Id(_ => _.NoiseLevelId).GeneratedBy.Increment();
    Map(_ => _.Variable, "`Variable`").CustomType<int>();
    Map(_ => _.Min, "`Min`");
    Map(_ => _.Max, "`Max`");
    References(_ => _.Template).Column("`Template`").ForeignKey("FKF381EF927B224369").Cascade.None();
  }
}
