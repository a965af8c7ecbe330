/*
 * Maps JointFlexibilityTest as an eagerly loaded test subtype whose rows hold 10 in the Test
 * table's Type column.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class JointFlexibilityTestMap : SubclassMap<JointFlexibilityTest>
    {
        public JointFlexibilityTestMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.JointFlexibilityTest);
        }
    }
}
