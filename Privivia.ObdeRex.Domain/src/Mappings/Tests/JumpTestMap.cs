/*
 * Maps JumpTest as an eagerly loaded test subtype whose rows hold 6 in the Type column.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class JumpTestMap : SubclassMap<JumpTest>
    {
        public JumpTestMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.JumpTest);
        }
    }
}
