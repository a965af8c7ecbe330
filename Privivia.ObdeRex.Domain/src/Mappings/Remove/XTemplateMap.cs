/*
 * Maps XTemplate's id and Name, leaving the table name and id generator to FluentNHibernate's
 * defaults.
 */
using Privivia.ObdeRex.Domain.Entities.Remove;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Remove
{
    public class XTemplateMap : ClassMap<XTemplate>
    {
        public XTemplateMap()
        {
            Id(_ => _.TemplateId);
            Map(_ => _.Name);
        }
    }
}
