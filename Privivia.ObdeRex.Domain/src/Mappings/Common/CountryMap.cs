/*
 * Maps a country's id and name to the Country table, loaded eagerly.
 */
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Mappings.Common;

public class CountryMap : ClassMap<Country>
{
    public CountryMap()
    {
        Table("Country");

        Not.LazyLoad();

        Id(_ => _.CountryId);
        Map(_ => _.Name);
    }
}
