/*
 * Maps one dated body measurement (height, weight, leg length) to the Biometrics table. Rows get
 * their key from BIOMETRICS_SEQ, and their Person column is written through PersonMap's Biometrics
 * collection.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.Common;

public class BiometricsMap : ClassMap<Biometrics>
{
    public BiometricsMap()
    {
        Table("Biometrics");

        Not.LazyLoad();

        Id(_ => _.BiometricsId).GeneratedBy.Sequence("BIOMETRICS_SEQ");

        Map(_ => _.Height);
        Map(_ => _.Weight);
        Map(_ => _.LegLength);
        Map(_ => _.DateAndTime);

        HasOne(_ => _.Person);
    }
}
