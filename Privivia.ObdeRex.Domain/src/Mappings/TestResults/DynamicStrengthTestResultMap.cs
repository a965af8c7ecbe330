/*
 * Maps one dynamic-strength result to DynamicStrengthTestResult: a sequence-generated id, side,
 * timing, loads, and separate concentric and eccentric measures of time, displacement, velocity,
 * force, load and power, plus peak power and a validity flag. Each row points to an existing test
 * and nothing cascades to it.
 */
using Privivia.ObdeRex.Domain.Entities.TestResults;
using FluentNHibernate.Mapping;

namespace Privivia.ObdeRex.Domain.Mappings.TestResults
{
    public class DynamicStrengthTestResultMap : ClassMap<DynamicStrengthTestResult>
	{
		public DynamicStrengthTestResultMap()
		{
			Table("DynamicStrengthTestResult");
            // Not lazy: the result is never proxied, so loads return the real object.
            Not.LazyLoad();

            // Each insert draws the next value from DYNAMICSTRENGTHTESTRESULT_SEQ, so the database
            // must provide that sequence.
            Id(_ => _.DynamicStrengthTestResultId)
                .GeneratedBy.Sequence("DYNAMICSTRENGTHTESTRESULT_SEQ");
            Map(_ => _.UniversalId);
            // Side is stored through NHibernate's int type, so the column holds a number.
            Map(_ => _.Side).CustomType<int>();
            Map(_ => _.Taken);
            Map(_ => _.Start).Column("StartTime");
            Map(_ => _.End).Column("EndTime");
            Map(_ => _.ExternalLoad);
            Map(_ => _.ExternalLoadEcc);
            // The column is not nullable, and "0" is only its default in generated schema.
            Map(_ => _.TotalLoad).Not.Nullable().Default("0");
            Map(_ => _.ConcentricTime);
            Map(_ => _.ConcentricDisplacement);
            Map(_ => _.ConcentricVelocityAverage);
            Map(_ => _.ConcentricVelocityPeak);
            Map(_ => _.ConcentricTimeToPeakVelocity);
            // The column name differs from the property, so raw SQL must use ConMeanPropVel.
            Map(_ => _.ConcentricMeanPropulsiveVelocity).Column("ConMeanPropVel");
            Map(_ => _.ConcentricForceAverage);
            Map(_ => _.ConcentricForceAveragePerBw);
            Map(_ => _.ConcentricLoadAverage);
            Map(_ => _.ConcentricPowerAverage);
            Map(_ => _.ConcentricPowerAveragePerBw);
            Map(_ => _.ConcentricExplosiveAcceleration);
            Map(_ => _.EccentricTime);
            Map(_ => _.EccentricDisplacement);
            Map(_ => _.EccentricVelocityAverage);
            Map(_ => _.EccentricVelocityPeak);
            Map(_ => _.EccentricTimeToPeakVelocity);
            Map(_ => _.EccentricForceAverage);
            Map(_ => _.EccentricForceAveragePerBw);
            Map(_ => _.EccentricLoadAverage);
            Map(_ => _.EccentricPowerAverage);
            Map(_ => _.EccentricPowerAveragePerBw);
            Map(_ => _.PeakPower);
            Map(_ => _.TimeToPeakPower);
            Map(_ => _.Valid).Not.Nullable().Default("1");
            References(_ => _.Test, "Test").Cascade.None();
		}
	}
}
