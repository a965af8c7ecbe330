/*
 * Maps protocol steps as a joined subclass that stores dynamic load, step size and template in its
 * own table.
 */
using Privivia.ObdeRex.Domain.Entities.Template;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Template;

public class TemplateProtocolStepMap:SubclassMap<TemplateProtocolStep>
{
  public TemplateProtocolStepMap()
  {
    Table("`TemplateProtocolStep`");
    Not.LazyLoad();
    // The subclass row joins to its base row through this key.
    KeyColumn("`TemplateProtocolStepId`");
    Map(_ => _.DynamicLoad);
    Map(_ => _.StepSize);
    References(_ => _.Template, "`Template`");
  }
}
