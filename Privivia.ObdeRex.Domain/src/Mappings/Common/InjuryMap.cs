/*
 * Maps an injury record for a person to the Injury table. It holds dates for the injury and its
 * treatment, a code and a treated flag.
 */
using System;
using FluentNHibernate.Mapping;
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Mappings.Common;

public class InjuryMap : ClassMap<Injury>
{
    public InjuryMap()
    {
        Table("Injury");

        Not.LazyLoad();

        Id(_ => _.InjuryId).GeneratedBy.Sequence("INJURY_SEQ");

        Map(_ => _.InjuryTitle);
        // Side, occasion and cause are each stored as an integer, so their numbering is fixed by
        // stored data.
        Map(_ => _.Side).CustomType<Int32>();
        Map(_ => _.Description);
        Map(_ => _.InjuryDate);
        Map(_ => _.TreatmentStart);
        Map(_ => _.TreatmentEnd);
        Map(_ => _.Code);
        Map(_ => _.InjuryOccasion).CustomType<Int32>();
        Map(_ => _.InjuryCause).CustomType<Int32>();
        Map(_ => _.Treated);

        // The Person column is written through PersonMap's Injuries collection.
        HasOne(_ => _.Person);
    }
}
