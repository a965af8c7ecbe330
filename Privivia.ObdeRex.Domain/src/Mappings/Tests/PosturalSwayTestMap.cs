/*
 * Maps PosturalSwayTest as an eagerly loaded test subtype whose rows hold 13 in the Test table's
 * Type column.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class PosturalSwayTestMap : SubclassMap<PosturalSwayTest>
    {
        public PosturalSwayTestMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.PosturalSwayTest);
        }
    }
}
