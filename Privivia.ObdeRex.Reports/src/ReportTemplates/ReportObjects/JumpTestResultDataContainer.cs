/*
 * Turns jump test results into one report table row of preformatted strings. A constructor loads
 * raw values from a JumpTestResult's both-leg figures, from explicit numbers, or from one leg's
 * figures chosen by a TestSide. CalculateDifferences can then overwrite the stored numbers with
 * imbalances, either between legs or between two jumps. Each getter checks FieldsStates and
 * returns an empty string for a hidden column. On TestSide.Difference rows a getter may blank the
 * cell or switch to a difference format.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects
{
    /// <summary>
    /// DTO containing info about specific test result.
    /// </summary>
    public class JumpTestResultDataContainer
    {
        /// <summary>
        /// Every constructor creates this with all columns on, except the first when its result is
        /// not a JumpTestResult, where it stays null. Every getter reads it.
        /// </summary>
        public JumpTableFieldsStates FieldsStates { get; set; }

        /// <summary>
        /// Time of the result, shown by TimeReport through ToShortTimeString in the current
        /// culture.
        /// </summary>
        private DateTime _taken;

        /// <summary>
        /// Fixed at construction. TestSide.Difference changes what TimeReport, Side, DropHeight,
        /// CalculatedDropHeight, Tf, Tc and Rsi print.
        /// </summary>
        private readonly TestSide _side;

        private readonly string _customSideText;

        private float _height;

        /// <summary>
        /// Filled from FlightTime, and _tc below from ContactTime.
        /// </summary>
        private float _tf;

        private float _powerWkg;

        private float _peakForce;

        /// <summary>
        /// Filled from the result's HcIndex and shown under the Rsi column.
        /// </summary>
        private float _rsi;

        private float _tc;

        private float _dropHeight;

        private float _stiffness;

        /// <summary>
        /// Filled from the ForceAtOnsetCon properties and shown by Fi under the ForceAtOnsetCon
        /// flag.
        /// </summary>
        private float _fi;

        private float _niEcc;

        private float _niCon;

        private float _rfd;

        /// <summary>
        /// Filled from the PeakLandingForcePerBw properties and shown by PFl.
        /// </summary>
        private float _pfl;

        private float _tmov;

        private float _tEcc;

        private float _tCon;

        /// <summary>
        /// _pVCon comes from MaxVel and _pVEcc from MinVel, shown under the MaxVel and MinVel
        /// flags.
        /// </summary>
        private float _pVCon;
 
        private float _pVEcc;
 
        private float _calculatedDropHeight;

        public string TimeReport
        {
            get
            {
                // Difference rows never show a time.
                if (_side == TestSide.Difference && FieldsStates.HasFlag(JumpTableFieldsStates.Time))
                    return "";
                if (FieldsStates.HasFlag(JumpTableFieldsStates.Time))
                    return _taken.ToShortTimeString();
                return "";
            }
        }

        public string Side
        {
            get
            {
                // Difference rows show the custom text if given, else "Imb.[%]"; other rows show
                // the TestSide enum name.
                if (_side == TestSide.Difference && FieldsStates.HasFlag(JumpTableFieldsStates.Side))
                {
                    if (!string.IsNullOrEmpty(_customSideText))
                        return _customSideText;
                    return "Imb.[%]";
                }
                if (FieldsStates.HasFlag(JumpTableFieldsStates.Side))
                    return _side.ToString();
                return "";
            }
        } 

        public string Height
        {
            get
            {
                // One decimal with at least one integer digit, e.g. 35.27 gives "35.3".
                if (FieldsStates.HasFlag(JumpTableFieldsStates.Height))
                    return _height.ToString("##0.0");
                return "";
            }
        }

        public string DropHeight
        {
            get
            {
                // Both drop height cells stay blank on difference rows. Otherwise DropHeight
                // rounds to a whole number, e.g. 30.6 gives "31".
                if (_side == TestSide.Difference && FieldsStates.HasFlag(JumpTableFieldsStates.DropHeight))
                    return "";
                if (FieldsStates.HasFlag(JumpTableFieldsStates.DropHeight))
                    return _dropHeight.ToString("F0");
                return "";
            }
        }

        public string CalculatedDropHeight
        {
            get
            {
                if (_side == TestSide.Difference && FieldsStates.HasFlag(JumpTableFieldsStates.CalculatedDropHeight))
                    return "";
                if (FieldsStates.HasFlag(JumpTableFieldsStates.CalculatedDropHeight))
                    return _calculatedDropHeight.ToString("##0.0");
                return "";
            }
        }

        public string Tf
        {
            get
            {
                // Difference rows keep at most one decimal and drop a trailing zero: 12.34 gives
                // "12.3" and 12.0 gives "12". Other rows round to an integer, e.g. 245.6 gives
                // "246".
                if (_side == TestSide.Difference && FieldsStates.HasFlag(JumpTableFieldsStates.FlightTime))
                    return _tf.ToString("##0.#");
                if (FieldsStates.HasFlag(JumpTableFieldsStates.FlightTime))
                    return _tf.ToString("F0");
                return "";
            }
        }

        public string Tc
        {
            get
            {
                // Uses the same two formats as Tf, keyed on the ContactTime flag.
                if (_side == TestSide.Difference && FieldsStates.HasFlag(JumpTableFieldsStates.ContactTime))
                    return _tc.ToString("##0.#");
                if (FieldsStates.HasFlag(JumpTableFieldsStates.ContactTime))
                    return _tc.ToString("F0");
                return "";
            }
        }

        public string Rsi
        {
            get
            {
                // On normal rows RSI prints with two decimals, e.g. 1.84 prints "1.84"; difference
                // rows keep up to two decimals.
                if (_side == TestSide.Difference && FieldsStates.HasFlag(JumpTableFieldsStates.Rsi))
                    return _rsi.ToString("##0.##");
                if (FieldsStates.HasFlag(JumpTableFieldsStates.Rsi))
                    return _rsi.ToString("0.00");
                return "";
            }
        }

        public string PowerWkg
        {
            get
            {
                // One or two decimals: 25 gives "25.0" and 25.27 gives "25.27".
                if (FieldsStates.HasFlag(JumpTableFieldsStates.PowerWkg))
                    return _powerWkg.ToString("##0.0#");
                return "";
            }
        }

        public string PeakForceWkg
        {
            get
            {
                // Always two decimals; these columns use the same format on difference rows.
                if (FieldsStates.HasFlag(JumpTableFieldsStates.PeakForceWkg))
                    return _peakForce.ToString("##0.00");
                return "";
            }
        }

        public string Stiffness
        {
            get
            {
                if (FieldsStates.HasFlag(JumpTableFieldsStates.Stiffness))
                    return _stiffness.ToString("##0.00");
                return "";
            }
        }

        public string Fi
        {
            get
            {
                // Reads _fi under the ForceAtOnsetCon flag, since no flag is named Fi.
                if (FieldsStates.HasFlag(JumpTableFieldsStates.ForceAtOnsetCon))
                    return _fi.ToString("##0.0");
                return "";
            }
        }

        public string NiEcc
        {
            get
            {
                // Up to two decimals without trailing zeros, e.g. 0.5 gives "0.5" and 1.0 gives
                // "1".
                if (FieldsStates.HasFlag(JumpTableFieldsStates.NiEcc))
                    return _niEcc.ToString("##0.##");
                return "";
            }
        }

        public string NiCon
        {
            get
            {
                if (FieldsStates.HasFlag(JumpTableFieldsStates.NiCon))
                    return _niCon.ToString("##0.##");
                return "";
            }
        }

        public string Rfd
        {
            get
            {
                // Two decimals with at least one integer digit, e.g. 0.456 gives "0.46".
                if (FieldsStates.HasFlag(JumpTableFieldsStates.Rfd))
                    return _rfd.ToString("#0.00");
                return "";
            }
        }

        public string PFl
        {
            get
            {
                // Shown under the PeakLandingForcePerBw flag with two decimals, e.g. 2.5 gives
                // "2.50".
                if (FieldsStates.HasFlag(JumpTableFieldsStates.PeakLandingForcePerBw))
                    return _pfl.ToString("#0.00");
                return "";
            }
        }

        public string Tmov
        {
            get
            {
                // Movement, eccentric and concentric times and both velocities print with two
                // decimals on every row type, e.g. 0.3 gives "0.30".
                if (FieldsStates.HasFlag(JumpTableFieldsStates.MovementTime))
                    return _tmov.ToString("0.00");
                return "";
            }
        }

        public string TEcc
        {
            get
            {
                if (FieldsStates.HasFlag(JumpTableFieldsStates.EccentricTime))
                    return _tEcc.ToString("0.00");
                return "";
            }
        }

        public string TCon
        {
            get
            {
                if (FieldsStates.HasFlag(JumpTableFieldsStates.ConcentricTime))
                    return _tCon.ToString("0.00");
                return "";
            }
        }

        public string PVCon
        {
            get
            {
                if (FieldsStates.HasFlag(JumpTableFieldsStates.MaxVel))
                    return _pVCon.ToString("0.00");
                return "";
            }
        }
 
        public string PVEcc
        {
            get
            {
                if (FieldsStates.HasFlag(JumpTableFieldsStates.MinVel))
                    return _pVEcc.ToString("0.00");
                return "";
            }
        }

        public JumpTestResultDataContainer(ITestResult result)
        {
            // Any other result type leaves FieldsStates null and every value at its default.
            if (!(result is JumpTestResult jumpResult))
                return;

            FieldsStates = new JumpTableFieldsStates();

            _taken = jumpResult.Taken;
            _side = jumpResult.Side;
            // Only the both-leg figures are read here, such as RfdBoth and PeakForcePerKgBw; the
            // side-aware constructor loads the leg-specific figures.
            _height = jumpResult.Height;
            _dropHeight = jumpResult.DropHeight;
            _tf = jumpResult.FlightTime;
            _tc = jumpResult.ContactTime;
            _rsi = jumpResult.HcIndex;
            _powerWkg = jumpResult.PowerPerKgBw;
            _peakForce = jumpResult.PeakForcePerKgBw;
            _stiffness = jumpResult.Stiffness;
            _fi = jumpResult.ForceAtOnsetConBothPerKgBw;
            _niEcc = jumpResult.NIEcc;
            _niCon = jumpResult.NICon;
            _rfd = jumpResult.RfdBoth;
            _pfl = jumpResult.PeakLandingForcePerBwBoth;

            _tmov = jumpResult.MovementTime;
            _tEcc = jumpResult.EccentricTime;
            _tCon = jumpResult.ConcentricTime;
            _pVCon = jumpResult.MaxVel;
            _pVEcc = jumpResult.MinVel;
            _calculatedDropHeight = jumpResult.CalculatedDropHeight;
        }

        /// <summary>
        /// Sets only the side, time, height, flight and contact times, power, peak force and RSI.
        /// The other stored numbers stay 0, so their columns print zeros such as "0.00" unless
        /// their flags are cleared.
        /// </summary>
        public JumpTestResultDataContainer(DateTime taken, TestSide side, float height, float tf, float tc,
            float powerWkg, float peakForceWkg, float rsi, string customSideText = "")
        {
            FieldsStates = new JumpTableFieldsStates();

            _taken = taken;
            _side = side;
            _height = height;
            _tf = tf;
            _tc = tc;
            _powerWkg = powerWkg;
            _peakForce = peakForceWkg;
            _rsi = rsi;
            _customSideText = customSideText;
        }

        public JumpTestResultDataContainer(ITestResult result, TestSide side, string customSideText = "")
        {
            // Created before the type test, so FieldsStates is never null here even when result is
            // null or not a jump. In that case only the side and custom text are set.
            FieldsStates = new JumpTableFieldsStates();

            if (result != null)
            {
                if (result is JumpTestResult testResult)
                {
                    // Time, heights, flight and contact times, power, RSI, phase times and
                    // velocities are read the same way whatever the side.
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

                    // Picks one leg's seven figures. Any side other than Left or Right, such as
                    // TestSide.Difference, leaves stiffness, Fi, both NI values, RFD, PFl and peak
                    // force at 0.
                    switch (side)
                    {
                        case TestSide.Left:
                            _stiffness = testResult.StiffnessLeft;
                            _fi = testResult.ForceAtOnsetConLeftPerKgBw;
                            _niEcc = testResult.NIEccLeft;
                            _niCon = testResult.NIConLeft;
                            _rfd = testResult.RfdLeft;
                            _pfl = testResult.PeakLandingForcePerBwLeft;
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

            // The side comes from the argument, not from the result, so a row can label a result
            // with any TestSide.
            _side = side;
            _customSideText = customSideText;
        }

        /// <summary>
        /// Overwrites stored numbers with GenericCalc.Imbalance values cast to float. A null
        /// leftResult does nothing, and a result that is not a JumpTestResult throws
        /// InvalidCastException at the cast.
        /// </summary>
        public void CalculateDifferences(ITestResult leftResult, ITestResult rightResult = null)
        {
            if (leftResult == null)
                return;

            // With one result, compares its left and right figures for the seven leg-specific
            // fields only. Height, times, power, RSI, drop height and velocities keep what the
            // constructor stored.
            if (rightResult == null)
            {
                var doubleJump = (JumpTestResult)leftResult;
                // Every Imbalance call here takes the left figure first and the right second.
                _stiffness = (float)GenericCalc.Imbalance(doubleJump.StiffnessLeft, doubleJump.StiffnessRight) ; 
                _fi = (float)GenericCalc.Imbalance(doubleJump.ForceAtOnsetConLeftPerKgBw, doubleJump.ForceAtOnsetConRightPerKgBw);
                _niEcc = (float)GenericCalc.Imbalance(doubleJump.NIEccLeft, doubleJump.NIEccRight);
                _niCon = (float)GenericCalc.Imbalance(doubleJump.NIConLeft, doubleJump.NIConRight);
                _rfd = (float)GenericCalc.Imbalance(doubleJump.RfdLeft, doubleJump.RfdRight);
                _peakForce = (float)GenericCalc.Imbalance(doubleJump.PeakForceLeftPerKgBw, doubleJump.PeakForceRightPerKgBw);
                _pfl = (float)GenericCalc.Imbalance(doubleJump.PeakLandingForcePerBwLeft, doubleJump.PeakLandingForcePerBwRight);
            }
            else
            {
                // With two results, compares the first against the second for eighteen fields
                // using each jump's overall or both-leg figures. _calculatedDropHeight is not
                // recomputed, and CalculatedDropHeight prints blank on difference rows.
                var firstJump = (JumpTestResult) leftResult;
                var secondJump = (JumpTestResult) rightResult;
                _height = (float) GenericCalc.Imbalance(firstJump.Height, secondJump.Height);
                _tf = (float) GenericCalc.Imbalance(firstJump.FlightTime, secondJump.FlightTime);
                _tc = (float) GenericCalc.Imbalance(firstJump.ContactTime, secondJump.ContactTime);
                _powerWkg = (float) GenericCalc.Imbalance(firstJump.PowerPerKgBw, secondJump.PowerPerKgBw);
                _peakForce = (float) GenericCalc.Imbalance(firstJump.PeakForcePerKgBw, secondJump.PeakForcePerKgBw);
                _rsi = (float) GenericCalc.Imbalance(firstJump.HcIndex, secondJump.HcIndex);
                _dropHeight = (float) GenericCalc.Imbalance(firstJump.DropHeight, secondJump.DropHeight);
                _stiffness = (float) GenericCalc.Imbalance(firstJump.Stiffness, secondJump.Stiffness);
                _fi = (float) GenericCalc.Imbalance(firstJump.ForceAtOnsetConBothPerKgBw,
                    secondJump.ForceAtOnsetConBothPerKgBw);
                _niEcc = (float) GenericCalc.Imbalance(firstJump.NIEcc, secondJump.NIEcc);
                _niCon = (float) GenericCalc.Imbalance(firstJump.NICon, secondJump.NICon);
                _rfd = (float) GenericCalc.Imbalance(firstJump.RfdBoth, secondJump.RfdBoth);
                _pfl = (float) GenericCalc.Imbalance(firstJump.PeakLandingForcePerBwBoth,
                    secondJump.PeakLandingForcePerBwBoth);

                _tmov = (float) GenericCalc.Imbalance(firstJump.MovementTime, secondJump.MovementTime);
                _tEcc = (float) GenericCalc.Imbalance(firstJump.EccentricTime, secondJump.EccentricTime);
                _tCon = (float) GenericCalc.Imbalance(firstJump.ConcentricTime, secondJump.ConcentricTime);
                _pVCon = (float)GenericCalc.Imbalance(firstJump.MaxVel, secondJump.MaxVel);
                _pVEcc = (float)GenericCalc.Imbalance(firstJump.MinVel, secondJump.MinVel);
            }
        }
    }
}
