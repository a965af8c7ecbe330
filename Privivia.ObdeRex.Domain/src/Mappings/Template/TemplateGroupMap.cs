/*
 * Maps template groups that are linked to templates through Template_TemplateGroup.
 */
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.Template;

namespace Privivia.ObdeRex.Domain.Mappings.Template;

public class TemplateGroupMap:ClassMap<TemplateGroup>
{
  public TemplateGroupMap()
  {
    Table("TemplateGroup");
    Id(_ => _.TemplateGroupId).GeneratedBy.Sequence("TEMPLATEGROUP_SEQ");
    Map(_ => _.Name);
    Map(_ => _.Description);
    Map(_ => _.System);
    // This side owns the link rows, since Template's side is inverse; saves cascade to the
    // templates but deletes do not.
    this.HasManyToMany(_ => _.Templates).Table("Template_TemplateGroup").ParentKeyColumn("TemplateGroup")
      .ChildKeyColumn("Template").Cascade.SaveUpdate().LazyLoad();
  }
}
