/*
 * Wraps one isometric strength result as a report table row whose properties return preformatted
 * strings. Either constructor stores the raw values: the first takes them from an
 * IsometricStrengthTestResult, the second from explicit numbers plus optional side text. Each
 * getter then checks FieldsStates and returns an empty string for a hidden column, so callers can
 * clear flags after construction to blank columns. Rows whose side is TestSide.Difference get
 * special Time and Side output.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;

namespace Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects
{
    public class IsoTestResultDataContainer
    {
        /// <summary>
        /// Both constructors create this with all columns on, except that it stays null when the
        /// first constructor gets a result that is not an IsometricStrengthTestResult. Every getter
        /// reads it, so such a row needs one assigned before use.
        /// </summary>
        public IsoTableFieldsStates FieldsStates { get; set; }

        private readonly DateTime _taken;

        private readonly TestSide _side;

        private readonly string _customSideText;

        private readonly string _rfdType;

        private readonly string _window;

        private readonly string _percent;

        private float _maxForce;

        private float _timeToMax;

        private float _totalTime;

        private float _rfd;

        public string TimeReport
        {
            get
            {
                // Difference rows never show a time, even with the Time column on.
                if (_side == TestSide.Difference && FieldsStates.HasFlag(IsoTableFieldsStates.Time))
                    return "";
                if (FieldsStates.HasFlag(IsoTableFieldsStates.Time))
                    return _taken.ToShortTimeString();
                return "";
            }
        }

        public string Side
        {
            get
            {
                // On a difference row the side cell reads the custom text if one was given, else
                // the fixed label; other rows show the TestSide enum name.
                if (_side == TestSide.Difference && FieldsStates.HasFlag(IsoTableFieldsStates.Side))
                {
                    if (!string.IsNullOrEmpty(_customSideText))
                        return _customSideText;
                    return "Difference[%]";
                }
                if (FieldsStates.HasFlag(IsoTableFieldsStates.Side))
                    return _side.ToString();
                return "";
            }
        }

        public string MaxForce
        {
            get
            {
                // Formats with at least one integer digit and exactly one decimal, using the
                // current culture's decimal separator: 1234.56 gives "1234.6" and 0.04 gives
                // "0.0".
                if (FieldsStates.HasFlag(IsoTableFieldsStates.MaxForce))
                    return _maxForce.ToString("####0.0");
                return "";
            }
        }

        public string TimeToMax
        {
            get
            {
                // Three fixed decimals, e.g. 0.5 gives "0.500".
                if (FieldsStates.HasFlag(IsoTableFieldsStates.TimeToMax))
                    return _timeToMax.ToString("#0.000");
                return "";
            }
        }

        public string TotalTime
        {
            get
            {
                if (FieldsStates.HasFlag(IsoTableFieldsStates.TotalTime))
                    return _totalTime.ToString("#0.000");
                return "";
            }
        }
        public string Rfd
        {
            get
            {
                if (FieldsStates.HasFlag(IsoTableFieldsStates.Rfd))
                    return _rfd.ToString("####0.0");
                return "";
            }
        }

        public string RfdType
        {
            get
            {
                // RfdType, RfdWindow and RfdPercent pass their stored strings through with no
                // formatting.
                if (FieldsStates.HasFlag(IsoTableFieldsStates.RfdType))
                    return _rfdType;
                return "";
            }
        }

        public string RfdWindow
        {
            get
            {
                if (FieldsStates.HasFlag(IsoTableFieldsStates.Window))
                    return _window;
                return "";
            }
        }

        public string RfdPercent
        {
            get
            {
                if (FieldsStates.HasFlag(IsoTableFieldsStates.Percent))
                    return _percent;
                return "";
            }
        }

        public IsoTestResultDataContainer(ITestResult result)
        {
            if (!(result is IsometricStrengthTestResult isoTestResult))
                return;

            FieldsStates = new IsoTableFieldsStates();

            _taken = isoTestResult.Taken;
            _side = isoTestResult.Side;
            // The source values are cast to float before storage, so they keep only float
            // precision.
            _maxForce = (float)isoTestResult.MaximumForce;
            _timeToMax = (float)isoTestResult.TimeToMaximumForce;
            _totalTime = (float)isoTestResult.TimeToFailure;
            _percent = isoTestResult.RfdPercent;
            _window = isoTestResult.RfdWindow;
            _rfd = (float)isoTestResult.Rfd;
            _rfdType = isoTestResult.RfdType;
        }

        /// <summary>
        /// Values are stored as given with nothing derived. An empty customSideText makes a
        /// difference row fall back to "Difference[%]".
        /// </summary>
        public IsoTestResultDataContainer(DateTime taken, TestSide side, float maxForce, float timeToMax,
            float totalTime, float rfd, string rfdType, string window, string percent, 
            string customSideText = "") 
        {
            FieldsStates = new IsoTableFieldsStates();

            _taken = taken;
            _side = side;
            _maxForce = maxForce;
            _timeToMax = timeToMax;
            _totalTime = totalTime;
            _percent = percent;
            _rfd = rfd;
            _rfdType = rfdType;
            _window = window;
            _customSideText = customSideText;
        }
    }
}
