/*
 * Turns one isometric strength result into text cells for a result table, built either from a test
 * result or from separate values. Each string property hides its cell by returning an empty string
 * when FieldsStates lacks that column's bit, so callers clear bits on FieldsStates after
 * construction to drop columns. Rows with side All act as comparison rows: their time cell stays
 * empty, and their side cell shows a custom label or "Difference[%]".
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class IsoTestResultDataContainer : IReportDataContainer
    {
        private DateTime _taken;
        private TestSide _side;
        private string _customSideText;
        private string _rfdType;
        private string _window;
        private string _percent;
        private float _maxForce;
        private float _timeToMax;
        private float _totalTime;
        private float _rfd;

        /// <summary>
        /// Both constructors set this to a fresh instance with every column on; replacing it
        /// changes which cells this row shows.
        /// </summary>
        public IsoTableFieldsStates FieldsStates { get; set; }
        public string TimeReport
        {
            get
            {
                // The hidden case and the All-row case both end in an empty string. Otherwise the
                // taken time prints in the current culture's short form, for example 14:05 or 2:05
                // PM.
                if(_side == TestSide.All && FieldsStates.HasFlag(IsoTableFieldsStates.Time))
                    return "";

                else if(FieldsStates.HasFlag(IsoTableFieldsStates.Time))
                    return _taken.ToShortTimeString();

                return "";
            }
        }

        public string Side
        {
            get
            {
                // Sides other than All print the TestSide enum name as it is.
                if (_side == TestSide.All && FieldsStates.HasFlag(IsoTableFieldsStates.Side))
                {
                    // A null or empty custom label falls back to the fixed text.
                    if (!string.IsNullOrEmpty(_customSideText))
                        return _customSideText;

                    return "Difference[%]";
                }

                else if (FieldsStates.HasFlag(IsoTableFieldsStates.Side))
                    return _side.ToString();

                return "";
            }
        }

        public string MaxForce
        {
            get
            {
                // Prints one decimal with at least one integer digit: 1234.56 prints 1234.6 and
                // 0.04 prints 0.0, with the decimal separator taken from the current culture.
                if (FieldsStates.HasFlag(IsoTableFieldsStates.MaxForce))
                    return _maxForce.ToString("####0.0");

                return "";
            }
        }

        public string TimeToMax
        {
            get
            {
                // Prints three decimals, so 0.5 prints 0.500.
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
                // The stored text is returned as it is, so a null passed in at construction comes
                // back as null, not as an empty string.
                if (FieldsStates.HasFlag(IsoTableFieldsStates.RfdType))
                {
                    return _rfdType;
                }

                return "";
            }
        }

        public string RfdWindow
        {
            get
            {
                if (FieldsStates.HasFlag(IsoTableFieldsStates.Window))
                {
                    return _window;
                }
                return "";
            }
        }

        public string RfdPercent
        {
            get
            {
                if (FieldsStates.HasFlag(IsoTableFieldsStates.Percent))
                {
                    return _percent;
                }
                return "";
            }
        }

        #region Constructor

        /// <summary>
        /// Only an IsometricStrengthTestResult fills the row; for any other result nothing is
        /// assigned, FieldsStates included.
        /// </summary>
        public IsoTestResultDataContainer(ITestResult result)
        {
            if(result is IsometricStrengthTestResult strengthTestResult == false)
                return;

            FieldsStates = new IsoTableFieldsStates();
            _taken = strengthTestResult.Taken;
            _side = strengthTestResult.Side;
            // The result's numeric values are cast to float for storage.
            _maxForce = (float) strengthTestResult.MaximumForce;
            _timeToMax = (float) strengthTestResult.TimeToMaximumForce;
            // The TotalTime cell takes the result's TimeToFailure.
            _totalTime = (float) strengthTestResult.TimeToFailure;
            _percent = strengthTestResult.RfdPercent;
            _window = strengthTestResult.RfdWindow;
            _rfd = (float)strengthTestResult.Rfd;
            _rfdType = strengthTestResult.RfdType;
        }

        /// <summary>
        /// Builds a row from separate values, which allows side All rows with a customSideText
        /// label; the default empty label shows "Difference[%]".
        /// </summary>
        public IsoTestResultDataContainer(DateTime taken, TestSide side, float maxForce, float timeToMax, float totalTime, float rfd, string rfdType, 
            string window, string percent, string customSideText = "")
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

        #endregion
    }
}
