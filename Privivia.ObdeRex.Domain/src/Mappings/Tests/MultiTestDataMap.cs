/*
 * Maps MultiTestData as an eagerly loaded subtype marked by 1 in its parent's discriminator
 * column. It adds a CombinedTemplateUnit reference, and saves never cascade through that
 * reference.
 */
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class MultiTestDataMap : SubclassMap<MultiTestData>
    {
        public MultiTestDataMap()
        {
            Not.LazyLoad();
            
            References<CombinedTemplateUnit>(_ => _.CombinedTemplateUnit, "CombinedTemplateUnit").Cascade.None();

            DiscriminatorValue(1);
        }
    }
}
