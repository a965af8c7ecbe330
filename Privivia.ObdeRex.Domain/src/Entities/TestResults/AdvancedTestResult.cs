/*
 * Holds one stored result of an advanced test, linked to its owning test and deletable through
 * IAppDataManager. Setting Start or End also derives whole-second StartTime, EndTime and Duration
 * relative to the owning test's TimestampOffset. Test must therefore be set, and Start assigned
 * before End, for Duration to be right.
 */
using System;
using System.ComponentModel;
using System.Timers;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Tests.TriggerProcess.Interfaces;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
    /// <summary>
    /// A marker attribute with no members that tags the identifier property of the result classes.
    /// </summary>
    public class TestResultId : Attribute { }

    [Serializable]
    public class AdvancedTestResult : ITestResult, IResultsSource
    {
        #region Private fields

        private int _start;
        private int _startTime;
        private int _end;
        private int _endTime;
        private int _duration;

        #endregion

        [TestResultId]
        public int AdvancedTestResultId { get; private set; }

        public Guid UniversalId { get; set; }

        public float TotalLoad { get; set; }

        public ITestBase Test { get; private set; }

        public TestSide Side { get; set; }

        [Description("SideString")]
        public string SideUi => Side.ToString();

        public DateTime Taken { get; set; }

        public int Start
        {
            get { return _start; }
            set
            {
                _start = value;
                // Also derives StartTime, which keeps its previous value when there is no Test.
                StartTime = value;
            }
        }

        public int End
        {
            get { return _end; }
            set
            {
                _end = value;
                EndTime = value;
            }
        }

        public float ExternalLoad { get; set; }

        public bool IsSelected { get; set; }

        public int StartTime
        {
            get
            {
                return _startTime;
            }
            set
            {
                // Integer division truncates to whole seconds after the test's offset. Example:
                // offset 1000 and Start 3500 give 2.
                if (Test != null)
                    _startTime = (value - Test.TimestampOffset) / 1000;
            }
        }

        public int EndTime
        {
            get
            {
                return _endTime;
            }
            set
            {
                if (Test != null)
                {
                    _endTime = (value - Test.TimestampOffset) / 1000;
                    // The Duration setter subtracts StartTime from the passed value. Example: End
                    // 9800 gives EndTime 8 and, after the Start above, Duration 6.
                    Duration = _endTime;
                }
            }
        }

        public int Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                // The value is treated as an end time, so assigning Duration directly also
                // subtracts StartTime.
                _duration = value - StartTime;
            }
        }

        public Guid LinkId { get; set; }

        public bool SoftSensor { get; set; }
        public float UserWeight { get; set; }

        /// <summary>
        /// Leaves Test null, so Start and End derive no times until ChangeOwner sets a test.
        /// </summary>
        private AdvancedTestResult()
        {
        }

        /// <summary>
        /// Test result constructor.
        /// </summary>
        public AdvancedTestResult(AdvancedTest test)
        {
            Test = test;
        }

        public void Update(ITestResult testResult)
        {
        }

        public void ChangeOwner(ITestBase test)
        {
            Test = test;
        }

        public void DeleteFromDb()
        {
            // Deletes through the IAppDataManager resolved from the Caliburn.Micro IoC container.
            IoC.Get<IAppDataManager>().Delete(this);
        }
    }
}
