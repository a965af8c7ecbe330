/*
 * Maps XUnitProperty to the XUnitProperty table, with a name and a required link back to its
 * owning XUnit.
 */
using Privivia.ObdeRex.Domain.Entities.Remove;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Remove
{
    public class XUnitPropertyMap : ClassMap<XUnitProperty>
    {
        public XUnitPropertyMap()
        {
            Table("XUnitProperty");
            Id(_ => _.Id);
            Map(_ => _.Name);    
            // XUnitMap's inverse collection writes its key from this column, so every property
            // needs Unit set before flush.
            References(_ => _.Unit, "XUnit").Not.Nullable();
        }
    }
}
