/*
 * Maps graph settings to the DataGraph table with sequence-generated ids, always loaded eagerly
 * rather than through proxies.
 */
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.Template;

namespace Privivia.ObdeRex.Domain.Mappings.Template;

public class DataGraphMap : ClassMap<DataGraph>
{
  public DataGraphMap()
  {
    Table("DataGraph");
    Not.LazyLoad();
    Id(_ => _.DataGraphId).GeneratedBy.Sequence("DATAGRAPH_SEQ");
    Map(_ => _.Visible);
    // Stored as the enum's integer value, so reordering the enum's members changes what stored
    // rows mean.
    Map(_ => _.Variable).Column("DataVariable").CustomType<int>();
    References(_ => _.TemplateUnit, "TemplateUnit").Cascade.None();
    References<CombinedTemplateUnit>(_ => _.CombinedTemplateUnit, "CombinedTemplateUnit").Cascade.None();
  }
}
