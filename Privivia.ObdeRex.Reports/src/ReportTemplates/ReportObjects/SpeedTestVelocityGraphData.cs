/*
 * Holds one sampled point of a sprint test for velocity graphs (distance, time, velocities, power
 * and force) together with per-trial summary values such as peak velocity and the velocities
 * before take-off. It only stores the values that other code sets.
 */
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects
{
    public class SpeedTestVelocityGraphData
    {
        public double Distance { get; set; }
        public double Time { get; set; }
        public double IntervalDistance { get; set; }
        /// <summary>
        /// These velocities and the resistance are nullable, so they can stay unset at points where
        /// that source has no value, while power and force default to zero.
        /// </summary>
        public double? IntervalVelocity { get; set; }
        public double? CalculatedVelocity { get; set; }
        public double? DynaVelocity { get; set; }
        public double? DynaSmoothedVelocity { get; set; }
        public double? Resistance { get; set; }
        public double CalculatedPower { get; set; }
        public double CalculatedForce { get; set; }

        public float PeakVelocity { get; set; }
        public float TimeToPeakvelocity { get; set; }
        public float DistanceToPeakvelocity { get; set; }
        public float PeakForcePrKgBw { get; set; }
        public float PeakPowerPrKgBw { get; set; }
        public float AveragePowerPrKgBw { get; set; }
        public float Time95 { get; set; }
        public float Distance95 { get; set; }
        public float PeakPower { get; set; }
        public float TimeToPeakPower { get; set; }
        public float SsFactor { get; set; }
        public float TimeOffset { get; set; }
        public float VelocityAtMinus15M { get; set; }
        public float VelocityAtMinus10M { get; set; }
        public float VelocityAtMinus5M { get; set; }
        public float VelocityAtTakeOff { get; set; }
    }
}
