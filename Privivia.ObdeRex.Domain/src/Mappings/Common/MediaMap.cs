/*
 * Maps a media item to the quoted Media table: a description, a stored URI string, a type and an
 * optional template reference.
 */
using System;
using FluentNHibernate;
using FluentNHibernate.Data;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Template;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Common;

public class MediaMap : ClassMap<Media>
{
    public MediaMap()
    {
        Table("`Media`");

        Not.LazyLoad();

        Id(_ => _.MediaId).GeneratedBy.Sequence("MEDIA_SEQ");

        Map(_ => _.Description);
        // Reveal.Member maps the non-public UriString member.
        Map(Reveal.Member<Media>("UriString"));
        Map(_ => _.MediaType).CustomType<Int32>();

        // The template must already exist, because saving media never saves it.
        References(_ => _.Template, "Template").Cascade.None();
    }
}
