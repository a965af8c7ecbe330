/*
 * Maps named properties of interest that can be switched on or off for a template, with ids from
 * PROPERTYOFINTEREST_SEQ.
 */
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.Template;

namespace Privivia.ObdeRex.Domain.Mappings.Template;

public class PropertyOfInterestMap : ClassMap<PropertyOfInterest>
{
  public PropertyOfInterestMap()
  {
    Table("PropertyOfInterest");
    Not.LazyLoad();
    Id(_ => _.Id).GeneratedBy.Sequence("PROPERTYOFINTEREST_SEQ");
    Map(_ => _.Name);
    Map(_ => _.IsEnabled);
    // Affiliation is stored as the enum's integer value.
    Map(_ => _.Affiliation).CustomType<int>();
    References(_ => _.Template).Cascade.None();
  }
}
