/*
 * Maps UnitProperty rows, each a named binary value that belongs to exactly one Unit through the
 * non-null Unit column.
 */
using Privivia.ObdeRex.Domain.Entities.Units;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Units
{
    public class UnitPropertyMap : ClassMap<UnitProperty>
    {
        public UnitPropertyMap()
        {
            Table("UnitProperty");

            Not.LazyLoad();

            Id(_ => _.UnitPropertyId).GeneratedBy.Sequence("UNITPROPERTY_SEQ");

            Map(_ => _.Name);
            // The backticks make NHibernate quote the Value column name, and the custom SQL type
            // only shapes the generated schema.
            Map(_ => _.DbValue, "`Value`").CustomSqlType("BLOB SUB_TYPE BINARY SEGMENT SIZE 20");

            References(_ => _.Unit, "Unit").Not.Nullable();
        }
    }
}
