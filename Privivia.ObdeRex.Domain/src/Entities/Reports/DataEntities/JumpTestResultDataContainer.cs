/*
 * Turns one jump test result, or the left/right imbalance between results, into text cells for a
 * report table. A constructor copies the raw figures into private float fields, taking combined or
 * per-leg values depending on the side. CalculateDifferences can then overwrite those fields with
 * imbalance values. Each string property formats its field only when its flag is set in
 * FieldsStates, and returns an empty string otherwise. A side of TestSide.All marks an imbalance
 * row: the time and both drop heights go blank, the side cell reads the custom text or "Imb.[%]",
 * and flight time and contact time keep their decimals instead of being rounded to whole
 * numbers. Rsi keeps up to two decimals there and prints two on the other rows.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    /// <summary>
    /// Container of data for table of jump report.
    /// </summary>
    public class JumpTestResultDataContainer : IReportDataContainer
    {
        /// <summary>
        /// Contains all selected options for table.
        /// </summary>
        public JumpTableFieldsStates FieldsStates { get; set; }

        /// <summary>
        /// Date taken. Will not show for imbalance (All-sided).
        /// </summary>
        public string TimeReport => _side == TestSide.All && FieldsStates.HasFlag(JumpTableFieldsStates.Time) ? "" : FieldsStates.HasFlag(JumpTableFieldsStates.Time) ? _taken.ToShortTimeString() : "";

        /// <summary>
        /// Side of the test.
        /// </summary>
        public string Side => _side == TestSide.All && FieldsStates.HasFlag(JumpTableFieldsStates.Side) ? (!string.IsNullOrEmpty(_customSideText) ? _customSideText : "Imb.[%]") : FieldsStates.HasFlag(JumpTableFieldsStates.Side) ? _side.ToString() : "";

        /// <summary>
        /// Height of the jump.
        /// </summary>
        public string Height => FieldsStates.HasFlag(JumpTableFieldsStates.Height) ? _height.ToString("##0.0") : "";

        /// <summary>
        /// Fly time [ms].
        /// </summary>
        public string Tf => _side == TestSide.All && FieldsStates.HasFlag(JumpTableFieldsStates.FlightTime) ? _tf.ToString("##0.#") : FieldsStates.HasFlag(JumpTableFieldsStates.FlightTime) ? _tf.ToString("F0") : "";

        /// <summary>
        /// Contact time [ms].
        /// </summary>
        public string Tc => _side == TestSide.All && FieldsStates.HasFlag(JumpTableFieldsStates.ContactTime) ? _tc.ToString("##0.#") : FieldsStates.HasFlag(JumpTableFieldsStates.ContactTime) ? _tc.ToString("F0") : "";

        /// <summary>
        /// Index.
        /// </summary>
        public string Rsi => _side == TestSide.All && FieldsStates.HasFlag(JumpTableFieldsStates.Rsi) ? _rsi.ToString("##0.##") : FieldsStates.HasFlag(JumpTableFieldsStates.Rsi) ? _rsi.ToString("0.00") : "";

        /// <summary>
        /// Power per unit of kg of body.
        /// </summary>
        public string PowerWkg => FieldsStates.HasFlag(JumpTableFieldsStates.PowerWkg) ? _powerWkg.ToString("##0.0#") : "";

        /// <summary>
        /// Force peak per unit of kg of body.
        /// </summary>
        public string PeakForceWkg => FieldsStates.HasFlag(JumpTableFieldsStates.PeakForceWkg) ? _peakForce.ToString("##0.00") : "";

        /// <summary>
        /// Drop height [cm]. Will not show for imbalance (All-sided).
        /// </summary>
        public string DropHeight => _side == TestSide.All && FieldsStates.HasFlag(JumpTableFieldsStates.DropHeight) ? "" : FieldsStates.HasFlag(JumpTableFieldsStates.DropHeight) ? _dropHeight.ToString("F0") : "";

        /// <summary>
        /// Calculated drop height [cm]. Will not show for imbalance (All-sided).
        /// </summary>
        public string CalculatedDropHeight => _side == TestSide.All && FieldsStates.HasFlag(JumpTableFieldsStates.CalculatedDropHeight) ? "" : FieldsStates.HasFlag(JumpTableFieldsStates.CalculatedDropHeight) ? _calculatedDropHeight.ToString("##0.0") : "";

        /// <summary>
        /// Stiffness [kN/m].
        /// </summary>
        public string Stiffness => FieldsStates.HasFlag(JumpTableFieldsStates.Stiffness) ? _stiffness.ToString("##0.00") : "";

        /// <summary>
        /// Force at onset [N/kg].
        /// </summary>
        public string Fi => FieldsStates.HasFlag(JumpTableFieldsStates.ForceAtOnsetCon) ? _fi.ToString("##0.0") : "";

        /// <summary>
        /// Net impulse eccentric average [Ns].
        /// </summary>
        public string NiEcc => FieldsStates.HasFlag(JumpTableFieldsStates.NiEcc) ? _niEcc.ToString("##0.##") : "";

        /// <summary>
        /// Net impulse concentric average [Ns].
        /// </summary>
        public string NiCon => FieldsStates.HasFlag(JumpTableFieldsStates.NiCon) ? _niCon.ToString("##0.##") : "";

        /// <summary>
        /// Rapid arise force [kN/s].
        /// </summary>
        public string Rfd => FieldsStates.HasFlag(JumpTableFieldsStates.Rfd) ? _rfd.ToString("#0.00") : "";

        /// <summary>
        /// Peak landing force per body weight [xBw].
        /// </summary>
        public string PFl => FieldsStates.HasFlag(JumpTableFieldsStates.PeakLandingForcePerBw) ? _pfl.ToString("#0.00") : "";

        /// <summary>
        /// Time of a movement [ms].
        /// </summary>
        public string Tmov => FieldsStates.HasFlag(JumpTableFieldsStates.MovementTime) ? _tmov.ToString("0.00") : "";

        /// <summary>
        /// Time of an eccentric phase [ms].
        /// </summary>
        public string TEcc => FieldsStates.HasFlag(JumpTableFieldsStates.EccentricTime) ? _tEcc.ToString("0.00") : "";

        /// <summary>
        /// Time of a concentric phase [ms].
        /// </summary>
        public string TCon => FieldsStates.HasFlag(JumpTableFieldsStates.ConcentricTime) ? _tCon.ToString("0.00") : "";

        /// <summary>
        /// Maximum velocity during the test (concentric phase) [m/s].
        /// </summary>
        public string PVCon => FieldsStates.HasFlag(JumpTableFieldsStates.MaxVel) ? _pVCon.ToString("0.00") : "";

        /// <summary>
        /// Minimum velocity (eccentric phase) [m/s].
        /// </summary>
        public string PVEcc => FieldsStates.HasFlag(JumpTableFieldsStates.MinVel) ? _pVEcc.ToString("0.00") : "";


        /// <summary>
        /// Read only by TimeReport, through ToShortTimeString, so the text follows the current
        /// culture. CalculateDifferences never changes it.
        /// </summary>
        private DateTime _taken;
        /// <summary>
        /// Set once in a constructor and never changed afterwards. Every getter that treats
        /// imbalance rows differently compares it with TestSide.All. When the first constructor
        /// gets a non-jump result, it keeps its default value.
        /// </summary>
        private readonly TestSide _side;
        /// <summary>
        /// Used only when the side is All and the Side flag is set. Null or empty falls back to
        /// "Imb.[%]". The first constructor never assigns it, so it stays null there, and
        /// string.IsNullOrEmpty treats that as empty.
        /// </summary>
        private readonly string _customSideText;

        /// <summary>
        /// Each float backs one string property. A figure that the chosen constructor did not set
        /// stays 0 and still prints when its flag is on, for example "0.0" for height. None of them
        /// is readonly, because CalculateDifferences rewrites them after construction.
        /// </summary>
        private float _height;
        private float _tf;
        private float _powerWkg;
        private float _peakForce;
        /// <summary>
        /// On an All row "##0.##" keeps up to two decimals, so 1.87 prints "1.87". On a Left or
        /// Right row "F0" rounds it to "2".
        /// </summary>
        private float _rsi;
        /// <summary>
        /// Contact and flight time use "##0.#" on All rows and "F0" otherwise. For example, 12.34
        /// prints "12.3" as an imbalance, and 245.6 prints "246" as a side value.
        /// </summary>
        private float _tc;
        private float _dropHeight;
        private float _stiffness;
        private float _fi;
        private float _niEcc;
        private float _niCon;
        private float _rfd;
        private float _pfl;
        private float _tmov;
        private float _tEcc;
        private float _tCon;
        private float _pVCon;
        private float _pVEcc;
        /// <summary>
        /// Set only by the first and third constructors. CalculateDifferences never touches it, and
        /// All rows hide it in any case.
        /// </summary>
        private float _calculatedDropHeight;

        /// <summary>
        /// Jump test result data container constructor.
        /// </summary>
        /// <param name="result">Result of the test.</param>
        public JumpTestResultDataContainer(ITestResult result)
        {
            // The pattern match rejects both null and any result that is not a jump test. In
            // either case the constructor returns with every field at its default and FieldsStates
            // at zero, so every cell is empty.
            if (result is not JumpTestResult testResult)
            {
                return;
            }

            // The zero value of the flags enum selects no column, so every property returns an
            // empty string until the caller assigns the wanted flags.
            FieldsStates = new JumpTableFieldsStates();

            _taken = testResult.Taken;
            // The side comes from the result itself, so the result decides whether this row gets
            // the side formats or the All-row formats.
            _side = testResult.Side;
            _height = testResult.Height;
            _dropHeight = testResult.DropHeight;
            _tf = testResult.FlightTime;
            _tc = testResult.ContactTime;
            _rsi = testResult.HcIndex;
            _powerWkg = testResult.PowerPerKgBw;
            _peakForce = testResult.PeakForcePerKgBw;
            _stiffness = testResult.Stiffness;
            // The combined "Both" variants are used for force at onset, RFD and landing force.
            // Per-leg values are only copied by the constructor that takes an explicit side.
            _fi = testResult.ForceAtOnsetConBothPerKgBw;
            _niEcc = testResult.NIEcc;
            _niCon = testResult.NICon;
            _rfd = testResult.RfdBoth;
            _pfl = testResult.PeakLandingForcePerBwBoth;
            _tmov = testResult.MovementTime;
            _tEcc = testResult.EccentricTime;
            _tCon = testResult.ConcentricTime;
            _pVCon = testResult.MaxVel;
            _pVEcc = testResult.MinVel;
            _calculatedDropHeight = testResult.CalculatedDropHeight;
        }

        /// <summary>
        /// Builds a row from the eight given figures only. Drop heights, stiffness, force at onset,
        /// impulses, RFD, landing force, phase times and velocities stay 0 and print as zeros if
        /// their flags are set.
        /// </summary>
        public JumpTestResultDataContainer(
            DateTime taken,
            TestSide side,
            float height,
            float tf,
            float tc,
            float powerWkg,
            float peakForceWkg,
            float rsi,
            string customSideText = "")
        {
            // As in the other constructors, no columns are selected until the caller sets
            // FieldsStates.
            FieldsStates = new JumpTableFieldsStates();

            _taken = taken;
            _side = side;
            _height = height;
            _tf = tf;
            _tc = tc;
            _powerWkg = powerWkg;
            _peakForce = peakForceWkg;
            _rsi = rsi;
            // The default "" leads the Side cell of an All row to show "Imb.[%]".
            _customSideText = customSideText;
        }

        /// <summary>
        /// Jump test result data container constructor.
        /// </summary>
        /// <param name="result">Result of the test.</param>
        /// <param name="side">Measurement side.</param>
        /// <param name="customSideText"></param>
        public JumpTestResultDataContainer(ITestResult result, TestSide side, string customSideText = "")
        {
            // FieldsStates is assigned before the null check, so a container built from a null
            // result is still complete: its figures are zero, but it keeps its side and custom
            // text.
            FieldsStates = new JumpTableFieldsStates();

            if (result != null)
            {
                // A non-jump result is ignored without error, in the same way as null.
                if (result is JumpTestResult testResult)
                {
                    // These figures are copied the same way for every side.
                    _taken = testResult.Taken;
                    _height = testResult.Height;
                    _dropHeight = testResult.DropHeight;
                    _tf = testResult.FlightTime;
                    _tc = testResult.ContactTime;
                    _powerWkg = testResult.PowerPerKgBw;
                    _rsi = testResult.HcIndex;
                    _tmov = testResult.MovementTime;
                    _tEcc = testResult.EccentricTime;
                    _tCon = testResult.ConcentricTime;
                    _pVCon = testResult.MaxVel;
                    _pVEcc = testResult.MinVel;
                    _calculatedDropHeight = testResult.CalculatedDropHeight;

                    // The per-leg metrics depend on the requested side. For any other side, such
                    // as TestSide.All, stiffness, force at onset, impulses, RFD, landing force and
                    // peak force stay 0 until CalculateDifferences fills them.
                    switch (side)
                    {
                        case TestSide.Left:
                            _stiffness = testResult.StiffnessLeft;
                            _fi = testResult.ForceAtOnsetConLeftPerKgBw;
                            _niEcc = testResult.NIEccLeft;
                            _niCon = testResult.NIConLeft;
                            _rfd = testResult.RfdLeft;
                            _pfl = testResult.PeakLandingForcePerBwLeft;
                            // Peak force is taken only from the chosen leg. Outside Left and
                            // Right, this constructor never copies the combined peak force.
                            _peakForce = testResult.PeakForceLeftPerKgBw;
                            break;
                        case TestSide.Right:
                            _stiffness = testResult.StiffnessRight;
                            _fi = testResult.ForceAtOnsetConRightPerKgBw;
                            _niEcc = testResult.NIEccRight;
                            _niCon = testResult.NIConRight;
                            _rfd = testResult.RfdRight;
                            _pfl = testResult.PeakLandingForcePerBwRight;
                            _peakForce = testResult.PeakForceRightPerKgBw;
                            break;
                    }
                }
            }

            // These are assigned after the result block, so they are stored even when the result
            // was null or not a jump test.
            _side = side;
            _customSideText = customSideText;
        }

        /// <summary>
        /// Calculates imbalance in percents between left and right sides, if you pass one argument, it will calculate
        /// imbalances for first argument itself.
        /// </summary>
        /// <param name="leftResult">Left result of the measurement.</param>
        /// <param name="rightResult">Right result of the measurement.</param>
        public void CalculateDifferences(ITestResult leftResult, ITestResult rightResult = null)
        {
            // A null left result makes the call a no-op, and every field keeps its current value.
            if (leftResult != null)
            {
                if (rightResult == null)
                {
                    // With one argument, the single result must be a JumpTestResult, because the
                    // cast throws InvalidCastException otherwise.
                    JumpTestResult result = (JumpTestResult)leftResult;

                    // Only the seven per-leg metrics are replaced, each by the imbalance between
                    // that result's left and right values. GenericCalc.Imbalance's result is cast
                    // to float to fit the field. Height, times, power and Rsi keep the values from
                    // the constructor.
                    _stiffness = (float)GenericCalc.Imbalance(result.StiffnessLeft, result.StiffnessRight);
                    _fi = (float)GenericCalc.Imbalance(result.ForceAtOnsetConLeftPerKgBw, result.ForceAtOnsetConRightPerKgBw);
                    _niEcc = (float)GenericCalc.Imbalance(result.NIEccLeft, result.NIEccRight);
                    _niCon = (float)GenericCalc.Imbalance(result.NIConLeft, result.NIConRight);
                    _rfd = (float)GenericCalc.Imbalance(result.RfdLeft, result.RfdRight);
                    _peakForce = (float)GenericCalc.Imbalance(result.PeakForceLeftPerKgBw, result.PeakForceRightPerKgBw);
                    _pfl = (float)GenericCalc.Imbalance(result.PeakLandingForcePerBwLeft, result.PeakLandingForcePerBwRight);
                }
                else
                {
                    // With two arguments, both results must be JumpTestResult instances. Their
                    // combined values are compared figure by figure.
                    JumpTestResult leftTestResult = (JumpTestResult)leftResult;
                    JumpTestResult rightTestResult = (JumpTestResult)rightResult;

                    // Every figure except _taken and _calculatedDropHeight is overwritten. The
                    // All-row formats apply only if this container was built with TestSide.All, so
                    // the side must be chosen at construction.
                    _height = (float)GenericCalc.Imbalance(leftTestResult.Height, rightTestResult.Height);
                    _tf = (float)GenericCalc.Imbalance(leftTestResult.FlightTime, rightTestResult.FlightTime);
                    _tc = (float)GenericCalc.Imbalance(leftTestResult.ContactTime, rightTestResult.ContactTime);
                    _powerWkg = (float)GenericCalc.Imbalance(leftTestResult.PowerPerKgBw, rightTestResult.PowerPerKgBw);
                    _peakForce = (float)GenericCalc.Imbalance(leftTestResult.PeakForcePerKgBw, rightTestResult.PeakForcePerKgBw);
                    _rsi = (float)GenericCalc.Imbalance(leftTestResult.HcIndex, rightTestResult.HcIndex);
                    _dropHeight = (float)GenericCalc.Imbalance(leftTestResult.DropHeight, rightTestResult.DropHeight);
                    _stiffness = (float)GenericCalc.Imbalance(leftTestResult.Stiffness, rightTestResult.Stiffness);
                    _fi = (float)GenericCalc.Imbalance(leftTestResult.ForceAtOnsetConBothPerKgBw, rightTestResult.ForceAtOnsetConBothPerKgBw);
                    _niEcc = (float)GenericCalc.Imbalance(leftTestResult.NIEcc, rightTestResult.NIEcc);
                    _niCon = (float)GenericCalc.Imbalance(leftTestResult.NICon, rightTestResult.NICon);
                    _rfd = (float)GenericCalc.Imbalance(leftTestResult.RfdBoth, rightTestResult.RfdBoth);
                    _pfl = (float)GenericCalc.Imbalance(leftTestResult.PeakLandingForcePerBwBoth, rightTestResult.PeakLandingForcePerBwBoth);
                    _tmov = (float)GenericCalc.Imbalance(leftTestResult.MovementTime, rightTestResult.MovementTime);
                    _tEcc = (float)GenericCalc.Imbalance(leftTestResult.EccentricTime, rightTestResult.EccentricTime);
                    _tCon = (float)GenericCalc.Imbalance(leftTestResult.ConcentricTime, rightTestResult.ConcentricTime);
                    _pVCon = (float)GenericCalc.Imbalance(leftTestResult.MaxVel, rightTestResult.MaxVel);
                    _pVEcc = (float)GenericCalc.Imbalance(leftTestResult.MinVel, rightTestResult.MinVel);
                }
            }
        }
    }
}
