/*
 * Maps Sport rows eagerly, with personal-record fields and many-to-one links to Person and
 * SportType.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Person;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Common
{
  public class SportMap : ClassMap<Sport>
  {
    public SportMap()
    {
      this.Table("Sport");
      this.Not.LazyLoad();
      this.Id(_ => _.SportId);
      this.Map(_ => _.Pr);
      this.Map(_ => _.PrDate);
      this.Map(_ => _.PrDistance);
      this.Map(_ => _.PrMaxVelocity);
      this.Map(_ => _.PrDistanceType);
      // The second argument names the foreign key column, so Sport rows hold Person and SportType
      // columns.
      this.References(_ => _.Person, "Person");
            this.References(_ => _.SportType, "SportType");

    }
  }
}
