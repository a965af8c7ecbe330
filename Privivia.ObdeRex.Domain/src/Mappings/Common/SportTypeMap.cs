/*
 * Maps SportType rows eagerly, including how a personal record is named and formatted and whether
 * it needs a distance.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Common
{
  public class SportTypeMap : ClassMap<SportType>
  {
    public SportTypeMap()
    {
      this.Table("SportType");
      this.Not.LazyLoad();
      this.Id(_ => _.SportTypeId);
      this.Map(_ => _.Name);
      this.Map(_ => _.PrTypeName);
      this.Map(_ => _.PrStringFormat);
      this.Map(_ => _.PrRequiresDistance);
    }
  }
}
