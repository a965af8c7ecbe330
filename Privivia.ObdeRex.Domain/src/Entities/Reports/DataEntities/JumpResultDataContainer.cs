/*
 * Holds one jump test's raw figures as nullable floats for a report section. Most properties carry
 * a Description attribute that holds a comma-separated label string. One constructor copies a
 * result's combined figures, and another copies only the seven per-leg metrics for one side.
 * CalculateDifferences can then overwrite them with left/right imbalance values. A null figure
 * means that neither the constructor nor the call set it. Apart from the time text and the side
 * label, nothing here formats numbers or selects columns.
 */
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    /// <summary>
    /// Container of data for section of jump report.
    /// </summary>
    public class JumpResultDataContainer : IReportDataContainer
    {
        /// <summary>
        /// Taken date and time.
        /// </summary>
        public DateTime? Taken { get; set; }
        
        /// <summary>
        /// Side of measurement.
        /// </summary>
        public TestSide TestSide { get; set; }

        /// <summary>
        /// Side of measurement.
        /// </summary>
        [Description("Side")]
        public string Side
        {
            // Text assigned explicitly takes priority, and otherwise the enum name is returned.
            // For example, with TestSide Left and Side never set the getter returns "Left". After
            // Side is set to "Imb." it returns "Imb." even if TestSide later changes.
            get
            {
                // Only null triggers the fallback, so an empty string set by the caller is
                // returned as it is.
                if (_side == null)
                {
                    return TestSide.ToString();
                }

                return _side;
            }
            set
            {
                // Assigning null brings back the fallback to the TestSide name.
                _side = value;
            }
        }
        
        /// <summary>
        /// Time of measurement.
        /// </summary>
        [Description("t")]
        public string TakenTime => Taken.HasValue ? Taken.Value.ToString("HH:mm:ss") : "";

        /// <summary>
        /// Height of jump.
        /// </summary>
        [Description("hcg,cm,15")]
        public float? Height { get; set; }

        /// <summary>
        /// Height of drop.
        /// </summary>
        [Description("DropH,cm")]
        public float? DropHeight { get; set; }
        
        /// <summary>
        /// Calculated drop height.
        /// </summary>
        [Description("DropHCalc,cm")]
        public float? CalculatedDropHeight { get; set; }

        /// <summary>
        /// Contact time.
        /// </summary>
        [Description("tc,ms")]
        public float? ContactTime { get; set; }

        /// <summary>
        /// Flight time.
        /// </summary>
        [Description("tf,ms,15")]
        public float? FlightTime { get; set; }

        /// <summary>
        /// Power per body weight.
        /// </summary>
        [Description("pP,WperKg")]
        public float? PowerPerKgBw { get; set; }

        /// <summary>
        /// Movement time.
        /// </summary>
        [Description("Tmov,Sec")]
        public float? MovementTime { get; set; }

        /// <summary>
        /// Eccentric time.
        /// </summary>
        [Description("tEcc,Sec")]
        public float? EccentricTime { get; set; }

        /// <summary>
        /// Concentric time.
        /// </summary>
        [Description("tCon,Sec")]
        public float? ConcentricTime { get; set; }

        /// <summary>
        /// Maximum velocity, sampled on concentric part.
        /// </summary>
        [Description("pVCon,MperSec")]
        public float? MaxVel { get; set; }

        /// <summary>
        /// Minimum velocity, sampled on eccentric part.
        /// </summary>
        [Description("pVEcc,MperSec")]
        public float? MinVel { get; set; }

        /// <summary>
        /// Stiffness of takeoff leg spring.
        /// </summary>
        [Description("Stiffness,kNperMeter")]
        public float? Stiffness { get; set; }

        /// <summary>
        /// Force at onset of concentric part.
        /// </summary>
        [Description("Fi,NperKg")]
        public float? ForceAtOnsetConPerKgBw { get; set; }

        /// <summary>
        /// Net impulse of eccentric part.
        /// </summary>
        [Description("NIEcc,NSec")]
        public float? NIEcc { get; set; }

        /// <summary>
        /// Net impulse of concentric part.
        /// </summary>
        [Description("NICon,NSec")]
        public float? NICon { get; set; }

        /// <summary>
        /// Peak rate of force development within eccentric part.
        /// </summary>
        [Description("RFD,kNperSec")]
        public float? Rfd { get; set; }

        /// <summary>
        /// Peak force of takeoff leg spring.
        /// </summary>
        [Description("pFt,NperKg")]
        public float? PeakForcePerKgBw { get; set; }

        /// <summary>
        /// Peak force of landing leg spring.
        /// </summary>
        [Description("pFl,NperKg")]
        public float? PeakLandingForcePerBw { get; set; }

        /// <summary>
        /// Hc Index.
        /// </summary>
        [Description("Rsi")]
        public float? HcIndex { get; set; }

        /// <summary>
        /// Dri Index.
        /// </summary>
        [Description("Dri")]
        public float? Dri { get; set; }

        /// <summary>
        /// Repetition.
        /// </summary>
        public double Repetition { get; set; }


        /// <summary>
        /// Override text for Side. It stays null until the setter is used.
        /// </summary>
        private string _side;

        /// <summary>
        /// Jump test data container constructor.
        /// </summary>
        public JumpResultDataContainer()
        {

        }

        /// <summary>
        /// Jump test data container constructor.
        /// </summary>
        /// <param name="result">Result of the test.</param>
        public JumpResultDataContainer(JumpTestResult result)
        {
            // The result must not be null, because this first member access throws
            // NullReferenceException.
            TestSide = result.Side;
            // Only this constructor sets Taken. After the default or per-side constructor it stays
            // null, and TakenTime then returns an empty string.
            Taken = result.Taken;

            Height = result.Height;
            DropHeight = result.DropHeight;
            // Unlike the table container's constructors, this one also copies the calculated drop
            // height alongside the measured one.
            CalculatedDropHeight = result.CalculatedDropHeight;
            ContactTime = result.ContactTime;
            FlightTime = result.FlightTime;
            PowerPerKgBw = result.PowerPerKgBw;
            MovementTime = result.MovementTime;
            EccentricTime = result.EccentricTime;
            ConcentricTime = result.ConcentricTime;
            MaxVel = result.MaxVel;
            MinVel = result.MinVel;
            Stiffness = result.Stiffness;
            // The combined "Both" variants are used for force at onset, RFD and landing force, and
            // the per-leg ones are left to the side constructor.
            ForceAtOnsetConPerKgBw = result.ForceAtOnsetConBothPerKgBw;
            NIEcc = result.NIEcc;
            NICon = result.NICon;
            Rfd = result.RfdBoth;
            PeakForcePerKgBw = result.PeakForcePerKgBw;
            PeakLandingForcePerBw = result.PeakLandingForcePerBwBoth;
            HcIndex = result.HcIndex;
            // Dri is set only here, and CalculateDifferences never changes it. Repetition is not
            // assigned by any constructor, so it stays 0.
            Dri = result.Dri;
        }

        /// <summary>
        /// Jump test data container constructor.
        /// </summary>
        /// <param name="result">Result of the test.</param>
        /// <param name="side">Measurement side.</param>
        public JumpResultDataContainer(JumpTestResult result, TestSide side)
        {
            // Only TestSide and the per-leg metrics are set. Taken, height, times, velocities, Rsi
            // and Dri stay null, and Side then reads the enum name.
            TestSide = side;

            // For a side other than Left or Right, every metric stays null. The result is read
            // only inside the cases, so a null result with such a side does not throw.
            switch (side)
            {
                case TestSide.Left:
                    Stiffness = result.StiffnessLeft;
                    ForceAtOnsetConPerKgBw = result.ForceAtOnsetConLeftPerKgBw;
                    NIEcc = result.NIEccLeft;
                    NICon = result.NIConLeft;
                    Rfd = result.RfdLeft;
                    // The per-leg peak force takes the place of the combined PeakForcePerKgBw that
                    // the other constructor uses.
                    PeakForcePerKgBw = result.PeakForceLeftPerKgBw;
                    PeakLandingForcePerBw = result.PeakLandingForcePerBwLeft;
                    break;
                case TestSide.Right:
                    Stiffness = result.StiffnessRight;
                    ForceAtOnsetConPerKgBw = result.ForceAtOnsetConRightPerKgBw;
                    NIEcc = result.NIEccRight;
                    NICon = result.NIConRight;
                    Rfd = result.RfdRight;
                    PeakForcePerKgBw = result.PeakForceRightPerKgBw;
                    PeakLandingForcePerBw = result.PeakLandingForcePerBwRight;
                    break;
            }
        }

        /// <summary>
        /// Calculates imbalance in percents between left and right sides, if you pass one argument, it will calculate
        /// imbalances for first argument itself.
        /// </summary>
        /// <param name="leftResult">Left result of the measurement.</param>
        /// <param name="rightResult">Right result of the measurement.</param>
        public void CalculateDifferences(ITestResult leftResult, ITestResult rightResult = null)
        {
            // A null left result leaves every property unchanged.
            if (leftResult != null)
            {
                if (rightResult == null)
                {
                    // With one argument, the cast throws InvalidCastException unless the result is
                    // a JumpTestResult. Only the seven per-leg metrics become left/right
                    // imbalances, and the other properties keep whatever value, or null, they had.
                    JumpTestResult result = (JumpTestResult)leftResult;
                    Stiffness = (float)GenericCalc.Imbalance(result.StiffnessLeft, result.StiffnessRight);
                    ForceAtOnsetConPerKgBw = (float)GenericCalc.Imbalance(result.ForceAtOnsetConLeftPerKgBw, result.ForceAtOnsetConRightPerKgBw);
                    NIEcc = (float)GenericCalc.Imbalance(result.NIEccLeft, result.NIEccRight);
                    NICon = (float)GenericCalc.Imbalance(result.NIConLeft, result.NIConRight);
                    Rfd = (float)GenericCalc.Imbalance(result.RfdLeft, result.RfdRight);
                    PeakForcePerKgBw = (float)GenericCalc.Imbalance(result.PeakForceLeftPerKgBw, result.PeakForceRightPerKgBw);
                    PeakLandingForcePerBw = (float)GenericCalc.Imbalance(result.PeakLandingForcePerBwLeft, result.PeakLandingForcePerBwRight);
                }
                else
                {
                    // With two arguments, both results must be JumpTestResult instances. Their
                    // combined values are compared figure by figure.
                    JumpTestResult leftTestResult = (JumpTestResult)leftResult;
                    JumpTestResult rightTestResult = (JumpTestResult)rightResult;

                    // Each float cast converts implicitly to float?, so these properties become
                    // non-null. Taken, DropHeight, CalculatedDropHeight, Dri, Repetition and Side
                    // keep their earlier values.
                    Height = (float)GenericCalc.Imbalance(leftTestResult.Height, rightTestResult.Height);
                    FlightTime = (float)GenericCalc.Imbalance(leftTestResult.FlightTime, rightTestResult.FlightTime);
                    ContactTime = (float)GenericCalc.Imbalance(leftTestResult.ContactTime, rightTestResult.ContactTime);
                    PowerPerKgBw = (float)GenericCalc.Imbalance(leftTestResult.PowerPerKgBw, rightTestResult.PowerPerKgBw);
                    PeakForcePerKgBw = (float)GenericCalc.Imbalance(leftTestResult.PeakForcePerKgBw, rightTestResult.PeakForcePerKgBw);
                    HcIndex = (float)GenericCalc.Imbalance(leftTestResult.HcIndex, rightTestResult.HcIndex);
                    Stiffness = (float)GenericCalc.Imbalance(leftTestResult.Stiffness, rightTestResult.Stiffness);
                    ForceAtOnsetConPerKgBw = (float)GenericCalc.Imbalance(leftTestResult.ForceAtOnsetConBothPerKgBw, rightTestResult.ForceAtOnsetConBothPerKgBw);
                    NIEcc = (float)GenericCalc.Imbalance(leftTestResult.NIEcc, rightTestResult.NIEcc);
                    NICon = (float)GenericCalc.Imbalance(leftTestResult.NICon, rightTestResult.NICon);
                    Rfd = (float)GenericCalc.Imbalance(leftTestResult.RfdBoth, rightTestResult.RfdBoth);
                    PeakLandingForcePerBw = (float)GenericCalc.Imbalance(leftTestResult.PeakLandingForcePerBwBoth, rightTestResult.PeakLandingForcePerBwBoth);
                    MovementTime = (float)GenericCalc.Imbalance(leftTestResult.MovementTime, rightTestResult.MovementTime);
                    EccentricTime = (float)GenericCalc.Imbalance(leftTestResult.EccentricTime, rightTestResult.EccentricTime);
                    ConcentricTime = (float)GenericCalc.Imbalance(leftTestResult.ConcentricTime, rightTestResult.ConcentricTime);
                    MaxVel = (float)GenericCalc.Imbalance(leftTestResult.MaxVel, rightTestResult.MaxVel);
                    MinVel = (float)GenericCalc.Imbalance(leftTestResult.MinVel, rightTestResult.MinVel);
                }
            }
        }
    }
}
