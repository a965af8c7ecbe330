/*
 * Maps ContactTimeTest as an eagerly loaded test subtype whose rows hold 16 in the Test table's
 * Type column.
 */
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Shared;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Tests
{
    public class ContactTimeTestMap : SubclassMap<ContactTimeTest>
    {
        public ContactTimeTestMap()
        {
            Not.LazyLoad();

            DiscriminatorValue(Constants.ContactTimeTest);
        }
    }
}
