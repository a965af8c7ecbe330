/*
 * Maps a position value per person and template, with ids taken from DSTPOSITION_SEQ.
 */
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.Template;

namespace Privivia.ObdeRex.Domain.Mappings.Template;

public class DstPositionMap : ClassMap<DstPosition>
{
  public DstPositionMap()
  {
    Table("DstPosition");
    Not.LazyLoad();
    Id(_ => _.DstPositionId).GeneratedBy.Sequence("DSTPOSITION_SEQ");
    Map(_ => _.PositionValue);
    // With Cascade.None, the person and template must already be saved before this row is.
    References(_ => _.Person, "PersonID").Cascade.None().ForeignKey("FK_DSTPERSON");
    References(_ => _.Template, "Template").Cascade.None().ForeignKey("FK_TEMPLATE");
  }
}
