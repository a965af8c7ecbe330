/*
 * Maps a person's feedback setting for a template to the Biofeedback table. The Person column is
 * filled through PersonMap's Biofeedbacks collection.
 */
using System;
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Mappings.Common;

public class BiofeedbackMap : ClassMap<Biofeedback>
{
    public BiofeedbackMap()
    {
        Table("Biofeedback");

        Not.LazyLoad();

        Id(_ => _.BiofeedbackId).GeneratedBy.Sequence("BIOFEEDBACK_SEQ");

        Map(_ => _.TemplateId);
        // The variable is stored as its integer value.
        Map(_ => _.FeedbackVar).CustomType<Int32>();
        Map(_ => _.FeedbackValue);
        Map(_ => _.FeedbackPercent);
        Map(_ => _.ExternalLoad);
        Map(_ => _.LastUsed);
        Map(_ => _.SelectMax);

        // One-to-one back to the owning person.
        HasOne(_ => _.Person);
    }
}
