/*
 * Holds one stored contact-time result: its timing, loads, side and owning test, plus a Valid flag
 * and a running number, with Time also offered as formatted seconds.
 */
using System;
using System.ComponentModel;
using System.Timers;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
    [Serializable]
    public partial class ContactTimeTestResult : ITestResult, IResultsSource
    {
        [TestResultId]
        public int ContactTimeTestResultId { get; private set; }

        public TestSide Side { get; set; }

        [Description("SideString")]
        public string SideUi => Side.ToString();

        public DateTime Taken { get; set; }

        public int Start { get; set; }

        public int End { get; set; }

        public float ExternalLoad { get; set; }

        public float TotalLoad { get; set; }

        public ITestBase Test { get; private set; }

        public bool IsSelected { get; set; }

        public Guid LinkId { get; set; }

        public bool SoftSensor { get; set; }
        public float UserWeight { get; set; }
        public Guid UniversalId { get; set; }
        public bool Valid { get; set; }
        public int RunningNumber { get; set; }
        public int Time { get; set; }
        /// <summary>
        /// Time is in milliseconds and is shown as seconds with three decimals, e.g. 1234 gives
        /// "1.234", using the current culture's decimal separator.
        /// </summary>
        public string FormattedTime => (Time / 1000f).ToString("0.000");

        public int ContactTime { get; set; }

        /// <summary>
        /// Leaves Test null and Valid false, while the test constructor marks a result valid.
        /// </summary>
        public ContactTimeTestResult()
        {
        }

        public ContactTimeTestResult(Tests.ContactTimeTest test)
        {
            Test = test;
            Valid = true;
        }

        public void Update(ITestResult testResult)
        {
            if (testResult is not ContactTimeTestResult tr) return;

            Side = tr.Side;
            Start = tr.Start;
            End = tr.End;
            Valid = tr.Valid;
            Time = tr.Time;
            ContactTime = tr.ContactTime;
        }

        public void ChangeOwner(ITestBase test)
        {
            Test = test;
        }

        public void DeleteFromDb()
        {
            IoC.Get<IAppDataManager>().Delete(this);
        }
    }
}
