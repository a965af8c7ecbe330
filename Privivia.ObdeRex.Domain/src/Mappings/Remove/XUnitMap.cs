/*
 * Maps XUnit's id and Name and the collection of XUnitProperty rows that belong to it.
 */
using Privivia.ObdeRex.Domain.Entities.Remove;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Remove
{
    public class XUnitMap : ClassMap<XUnit>
    {
        public XUnitMap()
        {
            Id(_ => _.Id);
            Map(_ => _.Name);
            // Inverse leaves the XUnit key to each property's Unit reference, and AllDeleteOrphan
            // deletes properties removed from the list.
            HasMany(_ => _.Properties).Cascade.AllDeleteOrphan().Table("XUnitProperty").KeyColumn("XUnit").Inverse();
        }
    }
}
