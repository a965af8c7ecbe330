/*
 * Maps a language to the Language table, with its key drawn from LANGUAGE_SEQ. It keeps three
 * names per row: the plain name, a display name and a native name.
 */
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Mappings.Common;

public class LanguageMap : ClassMap<Language>
{
    public LanguageMap()
    {
        Table("Language");

        Not.LazyLoad();

        Id(_ => _.LanguageId).GeneratedBy.Sequence("LANGUAGE_SEQ");

        Map(_ => _.Name);
        Map(_ => _.DisplayName);
        Map(_ => _.NativeName);
    }
}
