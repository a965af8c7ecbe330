/*
 * Holds one row of a speed or sprint test report as settable properties: test number, raw and
 * interval kinematics, derived force and power figures, braking measures, fly-segment and step
 * data, both-side and left/right averages, and string analysis cells. Many properties carry a
 * Description whose text pairs a short label with a unit word after a comma, such as "d,Meter" or
 * "tc,ms", while others carry a label alone or no Description at all. The class holds no logic or
 * shared state, so whatever fills a row decides every value: unset numbers stay zero, and unset
 * decimal? and string properties stay null.
 */
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Interfaces.Report;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    /// <summary>
    /// There is no constructor, so every property starts at its type's default until a caller sets
    /// it.
    /// </summary>
    public class SpeedTestDataContainer : IReportDataContainer
    {
        /// <summary>
        /// "Num" is a label with no unit part, unlike most descriptions here, which put the unit
        /// after a comma.
        /// </summary>
        [Description("Num")]
        public int TestNumber { get; set; }

        /// <summary>
        /// These five text forms sit beside the numeric Distance, Time, Velocity, Energy and
        /// EnergyBw but have no Description, and nothing here keeps a text form in step with its
        /// number; setting one leaves the other unchanged.
        /// </summary>
        public string DistanceStr { get; set; }
        public string TimeStr { get; set; }
        public string VelocityStr { get; set; }
        public string EnergyStr { get; set; }
        public string EnergyBwStr { get; set; }

        /// <summary>
        /// Held as an int in whole milliseconds, matching the "ms" unit, so fractions of a
        /// millisecond cannot be stored.
        /// </summary>
        [Description("tStp,ms")]
        public int Timestamp { get; set; }

        /// <summary>
        /// The raw and interval run values are doubles, while the peak and per-kg figures further
        /// down are floats, so copying a value from this group into those narrows its precision.
        /// </summary>
        [Description("d,Meter")]
        public double Distance { get; set; }
        [Description("t,Sec")]
        public double Time { get; set; }
        [Description("V,MperSec")]
        public double Velocity { get; set; }
        [Description("IntT,Sec")]
        public double IntervalTime { get; set; }
        [Description("IntD,Meter")]
        public double IntervalDistance { get; set; }
        [Description("IntV,MperSec")]
        public double IntervalVelocity { get; set; }

        /// <summary>
        /// These working values have no Description, so they carry no label or unit of their own.
        /// </summary>
        public double CalculatedVelocity { set; get; }
        public double DynaVelocity { get; set; }
        public double DynaSmoothedVelocity { get; set; }
        public double Resistance { get; set; }
        public double CalculatedPower { get; set; }
        public double CalculatedForce { get; set; }

        [Description("pV,MperSec")]
        public float PeakVelocity { get; set; }

        [Description("tpV,Sec")]
        public float TimeToPeakVelocity { get; set; }

        [Description("dpV,Meter")]
        public float DistanceToPeakVelocity { get; set; }

        /// <summary>
        /// ReactionTime has no Description, unlike the peak values around it.
        /// </summary>
        public float ReactionTime { get; set; }

        [Description("pF,NperKg")]
        public float PeakForcePrKgBw { get; set; }

        [Description("fvpF,NperKg")]
        public float FvPeakForcePrKgBw { get; set; }

        public float PeakPowerPrKgBw { get; set; }

        [Description("fvpP,WperKg")]
        public float FvPeakPowerPrKgBw { get; set; }

        [Description("Avg_AP,WperKg")]
        public float AveragePowerPrKgBw { get; set; }

        /// <summary>
        /// From here through ExternalLoad the measures are nullable decimals, so null can mark a
        /// measure that was never set, which the float and int fields cannot tell apart from zero.
        /// </summary>
        [Description("HAP,WperKg")]
        public decimal? AccPowerPrKgBw { get; set; }
        [Description("HBP,WperKg")]
        public decimal? DecPowerPrKgBw { get; set; }

        [Description("ABI")]
        public decimal? DecAccPowerIndex { get; set; }

        [Description("HBF,NperKg")]
        public decimal? DecForcePrKgBw { get; set; }

        [Description("HBI,NSecPerKg")]
        public decimal? DecImpulsePrKgBw { get; set; }

        [Description("AD,MperSecSqr")]
        public decimal? AvgDeceleration { get; set; }

        [Description("ED,MperSecSqr")]
        public decimal? EarlyDeceleration { get; set; }

        [Description("LD,MperSecSqr")]
        public decimal? LateDeceleration { get; set; }

        [Description("DecRatio")]
        public decimal? DecelerationRatio { get; set; }

        [Description("DecAccRatio")]
        public decimal? DecelAccelRatio { get; set; }

        [Description("dTS,Meter")]
        public decimal? DistanceToStop { get; set; }

        [Description("tTS,Sec")]
        public decimal? TimeToStop { get; set; }

        [Description("eLoad,Kg")]
        public decimal? ExternalLoad { get; set; }

        /// <summary>
        /// Contact and flight times are whole milliseconds held as ints, like Timestamp.
        /// </summary>
        [Description("tc,ms")]
        public int ContactTime { get; set; }

        [Description("tf,ms")]
        public int FlightTime { get; set; }

        /// <summary>
        /// Time95 and Distance95 have no Description and no unit.
        /// </summary>
        public float Time95 { get; set; }
        public float Distance95 { get; set; }

        [Description("pP,WperKg")]
        public float PeakPower { set; get; }

        public float TimeToPeakPower { get; set; }

        [Description("SSF")]
        public float SsFactor { get; set; }

        public float TimeOffset { get; set; }

        [Description("VAtMinus15M,MperSec")]
        public float VelocityAtMinus15M { get; set; }

        [Description("VAtMinus10M,MperSec")]
        public float VelocityAtMinus10M { get; set; }

        [Description("VAtMinus5M,MperSec")]
        public float VelocityAtMinus5M { get; set; }

        [Description("VAtTakeoff,MperSec")]
        public float VelocityAtTakeOff { get; set; }

        /// <summary>
        /// The fly-segment and 30 m step values are strings, so their number format, or an empty
        /// marker, is whatever the filling code writes; only the tFly labels name a unit ("Sec"),
        /// while the vFly and dFly labels have none.
        /// </summary>
        [Description("tFly10,Sec")]
        public string FlyTimeAt10 { get; set; }
        [Description("vFly10")]
        public string FlyVelAt10 { get; set; }
        [Description("dFly10")]
        public string FlyDistAt10 { get; set; }
        [Description("tFly20,Sec")]
        public string FlyTimeAt20 { get; set; }
        [Description("vFly20")]
        public string FlyVelAt20 { get; set; }
        [Description("dFly20")]
        public string FlyDistAt20 { get; set; }
        [Description("tFly30,Sec")]
        public string FlyTimeAt30 { get; set; }
        [Description("vFly30")]
        public string FlyVelAt30 { get; set; }
        [Description("dFly30")]
        public string FlyDistAt30 { get; set; }
        [Description("sl30M,Meter")]
        public string StepLengthAt30m { get; set; }
        [Description("sf30M,stepsperSec")]
        public string StepFreqAt30m { get; set; }

        /// <summary>
        /// Energy and EnergyBw are floats paired with the EnergyStr and EnergyBwStr text forms near
        /// the top of the class.
        /// </summary>
        [Description("KE,Joule")]
        public float Energy { get; set; }

        [Description("KeBw,JoulePerKg")]
        public float EnergyBw { get; set; }

        [Description("gt,ms")]
        public int GlideTime { get; set; }

        [Description("gl,Meter")]
        public float GlideLength { get; set; }

        [Description("dsT,ms")]
        public int DoubleSupportTime { get; set; }

        [Description("dsL,Meter")]
        public float DoubleSupportLength { get; set; }

        /// <summary>
        /// Sl and Sf are the per-row step length and frequency; SlAvg, SfAvg and their L and R
        /// variants below hold the matching averages.
        /// </summary>
        [Description("sl,Meter")]
        public float Sl { get; set; }

        [Description("sf,stepsperSec")]
        public float Sf { get; set; }

        /// <summary>
        /// AngVelTc is labelled "AngVelC" and AngVelTf "AngVelR"; neither label has a unit part.
        /// </summary>
        [Description("AngVelC")]
        public int AngVelTc { get; set; }

        [Description("AngVelR")]
        public int AngVelTf { get; set; }

        [Description("cl,Meter")]
        public float Cl { get; set; }

        [Description("fl,Meter")]
        public float Fl { get; set; }

        [Description("Imb")]
        public float Imbalance { get; set; }

        /// <summary>
        /// Both-side averages follow, mostly labelled with an "Avg_" prefix; the ms averages are
        /// ints, so any fractional average must be rounded or truncated before it is assigned.
        /// </summary>
        [Description("AV,MperSec")]
        public float VelocityAvg { get; set; }

        [Description("AF,NperKg")]
        public float ForceAvg { get; set; }

        [Description("AP,WperKg")]
        public float PowerAvg { get; set; }

        [Description("Avg_tc,ms")]
        public int TcAvg { get; set; }

        [Description("Avg_tf,ms")]
        public int TfAvg { get; set; }

        [Description("Avg_AngVelC")]
        public int AngVelTcAvg { get; set; }

        [Description("Avg_AngVelR")]
        public int AngVelTfAvg { get; set; }

        [Description("Avg_cl,Meter")]
        public float ClAvg { get; set; }

        [Description("Avg_fl,Meter")]
        public float FlAvg { get; set; }

        [Description("Avg_sl,Meter")]
        public float SlAvg { get; set; }

        [Description("Avg_sf,stepsperSec")]
        public float SfAvg { get; set; }

        [Description("Avg_Imb")]
        public float ImbalanceAvg { get; set; }

        [Description("Avg_gt,ms")]
        public int GlideTimeAvg { get; set; }

        [Description("Avg_gl,Meter")]
        public float GlideLengthAvg { get; set; }

        [Description("Avg_dsT,ms")]
        public int DoubleSupportTimeAvg { get; set; }

        [Description("Avg_dsL,Meter")]
        public float DoubleSupportLengthAvg { get; set; }

        /// <summary>
        /// The left-side averages repeat the both-side set from VelocityAvg to ImbalanceAvg,
        /// without the angular velocity, glide or double-support values and without any
        /// Description, so they carry no label or unit.
        /// </summary>
        public float VelocityAvgL { get; set; }

        public float ForceAvgL { get; set; }

        public float PowerAvgL { get; set; }

        public int TcAvgL { get; set; }

        public int TfAvgL { get; set; }

        public float ClAvgL { get; set; }

        public float FlAvgL { get; set; }

        public float SlAvgL { get; set; }

        public float SfAvgL { get; set; }

        public float ImbalanceAvgL { get; set; }

        /// <summary>
        /// The right-side averages list the same ten measures, with the same types and in the same
        /// order, as the left-side set.
        /// </summary>
        public float VelocityAvgR { get; set; }

        public float ForceAvgR { get; set; }

        public float PowerAvgR { get; set; }

        public int TcAvgR { get; set; }

        public int TfAvgR { get; set; }

        public float ClAvgR { get; set; }

        public float FlAvgR { get; set; }

        public float SlAvgR { get; set; }

        public float SfAvgR { get; set; }

        public float ImbalanceAvgR { get; set; }

        // Analysis cell-values, if any

        public string ColB1 { get; set; }        
        /// <summary>
        /// The cells come in B, L and R triples numbered 1 to 12, thirty-six strings in all, and
        /// each stays null until set.
        /// </summary>
        public string ColL1 { get; set; }         
        public string ColR1 { get; set; }        
        public string ColB2 { get; set; }        
        public string ColL2 { get; set; }        
        public string ColR2 { get; set; }        
        public string ColB3 { get; set; }        
        public string ColL3 { get; set; }        
        public string ColR3 { get; set; }        
        public string ColB4 { get; set; }        
        public string ColL4 { get; set; }        
        public string ColR4 { get; set; }        
        public string ColB5 { get; set; }        
        public string ColL5 { get; set; }        
        public string ColR5 { get; set; }        
        public string ColB6 { get; set; }        
        public string ColL6 { get; set; }        
        public string ColR6 { get; set; }        
        public string ColB7 { get; set; }        
        public string ColL7 { get; set; }        
        public string ColR7 { get; set; }        
        public string ColB8 { get; set; }        
        public string ColL8 { get; set; }        
        public string ColR8 { get; set; }        
        public string ColB9 { get; set; }        
        public string ColL9 { get; set; }        
        public string ColR9 { get; set; }        
        public string ColB10 { get; set; }        
        public string ColL10 { get; set; }        
        public string ColR10 { get; set; }        
        public string ColB11 { get; set; }        
        public string ColL11 { get; set; }        
        public string ColR11 { get; set; }        
        public string ColB12 { get; set; }        
        public string ColL12 { get; set; }        
        public string ColR12 { get; set; }

        /// <summary>
        /// SprintTime is a nullable decimal with no Description, so unlike Time it stays null when
        /// it is never set.
        /// </summary>
        public decimal? SprintTime { get; set; }

        /// <summary>
        /// Side is free text, and nothing here limits it to particular values.
        /// </summary>
        [Description("Side")]
        public string Side { get; set; }
    }
}
