/*
 * Holds one stride of a running economy test, linked to the test that owns it. It covers contact
 * and flight time, step length and frequency, stiffness, vertical oscillation, speed and incline.
 * Most values are tagged with a Variable reference. The side properties raise change notifications
 * so bound views can refresh. Values can be copied from another stride result and the owner can be
 * moved to another test. Deletion goes through the data manager resolved from the IoC container.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
	[Serializable]
	public class RunningEconomyTestResult : ITestResult, IResultsSource, INotifyPropertyChanged
    {
        private int _start;

        private int _end;

        private TestSide _side;

        private TestSide _strideSide;

        /// <summary>
        /// Keeping the event's backing field out of serialization stops subscribers from being
        /// serialized along with the result under [Serializable].
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        [TestResultId]
        public int RunningEconomyTestResultId { get; private set; }

        public Guid UniversalId { get; set; }

        public float TotalLoad { get; set; }

        public ITestBase Test { get; private set; }

        [VariableReference(Variable.Side)]
        [Description("Side")]
        public TestSide Side
        {
            get
            {
                return _side;
            }
            set
            {
                _side = value;
                OnPropertyChanged("Side");
            }
        }

        [VariableReference(Variable.StrideSide)]
        public TestSide StrideSide
        {
            get
            {
                return _strideSide;
            }
            // Also notifies StrideSideString, because that property is computed from this field
            // and has no setter of its own to raise the event.
            set
            {
                _strideSide = value;
                OnPropertyChanged("StrideSide");
                OnPropertyChanged("StrideSideString");
            }
        }

        [Description("SideString")]
        public string SideUi => Side.ToString();

        public DateTime Taken { get; set; }

        public int Start
        {
            get
            {
                return _start;
            }
            set
            {
                _start = value;
            }
        }

        public int End
        {
            get
            {
                return _end;
            }
            set
            {
                _end = value;
            }
        }

        public float ExternalLoad { get; set; }

        [VariableReference(Variable.StrideNumber)]
        public int Stride { get; set; }

        [VariableReference(Variable.StrideLength)]
        public double StrideLength { get; set; }

        [VariableReference(Variable.ContactTime)]
        public float ContactTime { get; set; }

        [VariableReference(Variable.FlightTime)]
        public float FlightTime { get; set; }

        [VariableReference(Variable.Velocity)]
        public double Velocity { get; set; }

        [VariableReference(Variable.Incline)]
        public double Incline { get; set; }

        [VariableReference(Variable.LegStiffness)]
        public double LegStiffness { get; set; }

        [VariableReference(Variable.VerticalStiffness)]
        public double VerticalStiffness { get; set; }

        [VariableReference(Variable.StrideAng)]
        public double StrideAngle { get; set; }

        [VariableReference(Variable.VerticalOscillation)]
        public double VerticalOscillation { get; set; }

        [VariableReference(Variable.StepLength)]
        public double StepLength { get; set; }

        [VariableReference(Variable.StepFreq)]
        public double StepFreq { get; set; }

        [VariableReference(Variable.Imbalance)]
        public double Imbalance { get; set; }

        [VariableReference(Variable.Distance)]
        public double Distance { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// Start divided by 1000 as a double: a Start of 2500 gives 2.5.
        /// </summary>
        public double Time => Start / 1000.0;

        /// <summary>
        /// StepLength scaled by 100: a StepLength of 1.25 becomes 125.
        /// </summary>
        public double StepLen => StepLength * 100.0;

        /// <summary>
        /// Shows the text only for Left or Right; any other side value gives an empty string.
        /// </summary>
        public string StrideSideString => (_strideSide == TestSide.Left || _strideSide == TestSide.Right) ? _strideSide.ToString() : string.Empty;

        public Guid LinkId { get; set; }

        public bool SoftSensor { get; set; }

        public float UserWeight { get; set; }

        /// <summary>
        /// Unlike the constructor that takes a test, this leaves Test null until ChangeOwner is
        /// called with a test.
        /// </summary>
        public RunningEconomyTestResult()
        {
        }

        public RunningEconomyTestResult(ITestBase test)
        {
            Test = test;
        }

        /// <summary>
        /// Copies side, start, end and the stride metrics from another result. Stride side, stride
        /// number, stride length and distance keep this object's own values. A null argument passes
        /// the cast and returns at once.
        /// </summary>
        public void Update(ITestResult testResult)
        {
            var runningEconomyTestResult = (RunningEconomyTestResult)testResult;
            if (runningEconomyTestResult == null)
            {
                return;
            }
            // Writes through the Side setter, so a PropertyChanged event for Side is raised during
            // the copy.
            Side = runningEconomyTestResult.Side;
            Start = runningEconomyTestResult.Start;
            End = runningEconomyTestResult.End;
            ContactTime = runningEconomyTestResult.ContactTime;
            FlightTime = runningEconomyTestResult.FlightTime;
            StepLength = runningEconomyTestResult.StepLength;
            StepFreq = runningEconomyTestResult.StepFreq;
            Imbalance = runningEconomyTestResult.Imbalance;
            Velocity = runningEconomyTestResult.Velocity;
            Incline = runningEconomyTestResult.Incline;
            LegStiffness = runningEconomyTestResult.LegStiffness;
            VerticalStiffness = runningEconomyTestResult.VerticalStiffness;
            StrideAngle = runningEconomyTestResult.StrideAngle;
            VerticalOscillation = runningEconomyTestResult.VerticalOscillation;
        }

        public void ChangeOwner(ITestBase test)
        {
            // A null test is ignored, so this call never clears an existing owner.
            if (test != null)
            {
                Test = test;
            }
        }

        /// <summary>
        /// The data manager is looked up from the IoC container on each call, so this works only
        /// once the container is configured.
        /// </summary>
        public void DeleteFromDb()
        {
            IoC.Get<IAppDataManager>().Delete<RunningEconomyTestResult>(this);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
