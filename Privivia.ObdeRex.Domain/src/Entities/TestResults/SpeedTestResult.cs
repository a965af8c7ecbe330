/*
 * Holds one sprint or running trial's measured and derived values, which are persisted with
 * NHibernate and bound to the WPF interface. Most timing, force, power and stride properties raise
 * PropertyChanged through NotifyOnPropertyChanged when set, while the other auto-properties change
 * silently. A result is attached to its test at construction or later through ChangeOwner. It
 * copies a core subset of values from another result through Update and removes itself through the
 * application data manager. The static GetFastestRun returns a test's largest RunTime, read either
 * from its loaded results or from the database.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Properties;
using Privivia.ObdeRex.Domain.Services.Tools;
using NHibernate.Linq;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
    /// <summary>
    /// Serializable lets instances be serialized by value; the PropertyChanged event is marked
    /// NonSerialized further down, so its subscribers are not drawn into the serialized data.
    /// </summary>
    [Serializable]
    public class SpeedTestResult : ITestResult, IResultsSource, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Backing fields for the properties that raise change notifications; in this class each is
        /// written only through its own property setter.
        /// </summary>
        private int _testNumber;
        private int _angVelTc;
        private int _angVelTf;
        private float _force;
        private float _power;
        private float _contactTime;
        private float _flightTime;
        private float _contactLength;
        private float _flightLength;
        private float _avgForceNPrKgBw;
        private float _accPowerPrKgBw;
        private float _decPowerPrKgBw;
        private float _accDecIndex;
        private float _decForcePrKgBw;
        private float _decImpulsePrKgBw;
        private double _stepLength;
        private double _stepFreq;
        private double _avgPowerPrKgBw;
        private double _velocity;
        private Entities.Enums.TestSide _side;

        #endregion

        #region Autoproperties

        [VariableReference(Variable.Distance)]
        [Description("d,Meter")]
        public float Distance { get; set; }
        [Description("IntD,Meter")]
        public double IntervalDistance { get; set; }
        public double IntervalTime { get; set; }
        [VariableReference(Variable.FinishTime)]
        public double RunTime { get; set; }
        /// <summary> The time at Distance, as the force-velocity fit reads it. </summary>
        public double Time => RunTime;
        public double? CycleTime { get; set; }
        [VariableReference(Variable.AverageVelocity)]
        public double AverageVelocity { get; set; }

        public double IntervalVelocity { get; set; }
        public float TotalLoad { get; set; }
        /// <summary>
        /// The setter is private, so within this class Test is assigned only by the SpeedTest
        /// constructor and by ChangeOwner.
        /// </summary>
        public ITestBase Test { get; private set; }
        [Description("SideString")]
        public string SideUi => Side.ToString();

        #endregion

        #region Implementations

        /// <summary>
        /// Backs ReactionTime, whose setter, unlike most setters here, raises no PropertyChanged.
        /// </summary>
        private int _reactionTime;
        

        public DateTime Taken { get; set; }

        #endregion

        [Description("Side")]
        public Entities.Enums.TestSide Side
        {
            get => _side;
            set
            {
                // The equality check skips both the write and the PropertyChanged event when the
                // same side is assigned again, so reassigning an unchanged value does not refresh
                // bound views.
                if (_side == value) return;
                _side = value;
                NotifyOnPropertyChanged();
            }
        }

        public bool Basic { get; set; }
        public bool IntervalResult { get; set; }

        public bool AnalysisResult
        {
            // True only when the result is flagged neither Basic nor IntervalResult; because both
            // flags default to false, every new result counts as an analysis result until one of
            // them is set.
            get { return !Basic && !IntervalResult; }
        }

        [Description("tStp,ms")]
        public int Start { get; set; }

        [Description("Time,Sec")]
        public float StartInSec
        {
            // Divides the integer Start by 1000f, so Start 2500 reads as 2.5; the float divisor
            // keeps the fraction that integer division would drop, since 2500 / 1000 would give 2.
            get { return Start / 1000f; }
        }

        public int End { get; set; }
        [Description("eLoad,Kg")]
        public float ExternalLoad { get; set; }
        public double RestTime { get; set; }
        public int TimestampOffset { get; set; }
        [Description("pV,MperSec")]
        public double PeakVelocity { get; set; }
        /// <summary>
        /// Passes the stored PeakVelocity through Converters.Velocity on every read; the stored
        /// value itself is never changed here.
        /// </summary>
        public double PeakVelocityUi => Converters.Velocity(PeakVelocity);

        [Description("dpV,Meter")]
        public double DistToPeakVel { get; set; }
        public float DistToPeakVelUi => Converters.Distance(DistToPeakVel);

        [Description("tpV,Sec")]
        public double TimeToPeakVel { get; set; }
        public double Tau { get; set; }
        public double Time95 { get; set; }
        public double Distance95 { get; set; }
        public double PeakPower { get; set; }
        public double TimeToPeakPower { get; set; }
        [Description("SSF")]
        public double StrengthSpeedFactor { get; set; }
        public double PeakKinEnergy { get; set; }
        [Description("pF,NperKg")]
        public double PeakForcePrKgBw { get; set; }
        [Description("pP,WperKg")]
        public double PeakPowerPrKgBw { get; set; }

        [VariableReference(Variable.PowerPerBwAverage)]
        [Description("AP,WperKg")]
        public double AvgPowerPrKgBw
        {
            get => _avgPowerPrKgBw;
            set
            {
                // This setter and the similar ones below it raise PropertyChanged on every
                // assignment, even when the value is unchanged, because they have no equality
                // check.
                _avgPowerPrKgBw = value;
                NotifyOnPropertyChanged();
            }
        }

        [VariableReference(Variable.ForcePerBwAverage)]
        [Description("AF,NperKg")]
        public float AvgForceNPrKgBw
        {
            get => _avgForceNPrKgBw;
            set
            {
                _avgForceNPrKgBw = value;
                NotifyOnPropertyChanged();
            }
        }

        public float VelocityAtMinus15M { get; set; }
        public float VelocityAtMinus10M { get; set; }
        public float VelocityAtMinus5M { get; set; }
        public float VelocityAtTakeOff { get; set; }
        public int RunNumber { get; set; }
        public int Stride { get; set; }

        [VariableReference(Variable.ContactTime)]
        [Description("tc,ms")]
        public float ContactTime
        {
            get => _contactTime;
            set
            {
                _contactTime = value;
                NotifyOnPropertyChanged();
            }
        }

        [VariableReference(Variable.FlightTime)]
        [Description("tf,ms")]
        public float FlightTime
        {
            get => _flightTime;
            set
            {
                _flightTime = value;
                NotifyOnPropertyChanged();
            }
        }

        [VariableReference(Variable.AngVelTc)]
        [Description("AngVelC")]
        public int AngVelTc
        {
            get => _angVelTc;
            set
            {
                _angVelTc = value;
                NotifyOnPropertyChanged();
            }
        }

        [VariableReference(Variable.AngVelTf)]
        [Description("AngVelR")]
        public int AngVelTf
        {
            get => _angVelTf;
            set
            {
                _angVelTf = value;
                NotifyOnPropertyChanged();
            }
        }

        [VariableReference(Variable.Velocity)]
        [Description("V,MperSec")]
        public double Velocity
        {
            get => _velocity;
            set
            {
                _velocity = value;
                NotifyOnPropertyChanged();
            }
        }

        [VariableReference(Variable.StepLength)]
        [Description("sl,Meter")]
        public double StepLength
        {
            get => _stepLength;
            set
            {
                _stepLength = value;
                NotifyOnPropertyChanged();
            }
        }

        [VariableReference(Variable.StepFreq)]
        [Description("sf,stepsperSec")]
        public double StepFreq
        {
            get => _stepFreq;
            set
            {
                _stepFreq = value;
                NotifyOnPropertyChanged();
            }
        }

        [VariableReference(Variable.Imbalance)]
        [Description("Imb")]
        public double Imbalance { get; set; }

        [VariableReference(Variable.Power)]
        public float Power
        {
            get => _power;
            set
            {
                _power = value;
                NotifyOnPropertyChanged();
            }
        }

        [VariableReference(Variable.Force)]
        public float Force
        {
            get => _force;
            set
            {
                _force = value;
                NotifyOnPropertyChanged();
            }
        }

        [VariableReference(Variable.ContactLength)]
        [Description("cl,Meter")]
        public float ContactLength
        {
            get => _contactLength;
            set
            {
                _contactLength = value;
                NotifyOnPropertyChanged();
            }
        }

        [VariableReference(Variable.FlightLength)]
        [Description("fl,Meter")]
        public float FlightLength
        {
            get => _flightLength;
            set
            {
                _flightLength = value;
                NotifyOnPropertyChanged();
            }
        }

        [Description("HAP,WperKg")]
        public float AccPowerPrKgBw
        {
            get => _accPowerPrKgBw;
            set
            {
                // Unlike the average and timing setters above, the deceleration setters compare
                // first and raise PropertyChanged only on a real change; the float comparison is
                // exact, so even a tiny rounding difference counts as a change.
                if (_accPowerPrKgBw == value) return;
                _accPowerPrKgBw = value;
                NotifyOnPropertyChanged();
            }
        }

        [Description("HBP,WperKg")]
        public float DecPowerPrKgBw
        {
            get => _decPowerPrKgBw;
            set
            {
                if (_decPowerPrKgBw == value) return;
                _decPowerPrKgBw = value;
                NotifyOnPropertyChanged();
            }
        }

        [Description("ABI")]
        public float DecAccIndex
        {
            get => _accDecIndex;
            set
            {
                if (_accDecIndex == value) return;
                _accDecIndex = value;
                NotifyOnPropertyChanged();
            }
        }

        [Description("HBF,NperKg")]
        public float DecForcePrKgBw
        {
            get => _decForcePrKgBw;
            set
            {
                if (_decForcePrKgBw == value) return;
                _decForcePrKgBw = value;
                NotifyOnPropertyChanged();
            }
        }

        [Description("HBI,NSecPerKg")]
        public float DecImpulsePrKgBw
        {
            get => _decImpulsePrKgBw;
            set
            {
                if (_decImpulsePrKgBw == value) return;
                _decImpulsePrKgBw = value;
                NotifyOnPropertyChanged();
            }
        }

        [VariableReference(Variable.GlideTime)]
        [Description("gt,Sec")]
        public float GlideTime { get; set; }
        [VariableReference(Variable.GlideLength)]
        [Description("gl,Meter")]
        public float GlideLength { get; set; }
        [VariableReference(Variable.DoubleSupportTime)]
        [Description("dsT,Sec")]
        public float DoubleSupportTime { get; set; }
        [VariableReference(Variable.DoubleSupportLength)]
        [Description("dsL,Meter")]
        public float DoubleSupportLength { get; set; }
        [VariableReference(Variable.LegStiffness)]
        [Description("legStiff,kNperMeter")]
        public double LegStiffness { get; set; }
        [VariableReference(Variable.VerticalStiffness)]
        [Description("vertStiff,kNperMeter")]
        public double VerticalStiffness { get; set; }
        [VariableReference(Variable.StepAng)]
        [Description("stepAng,deg")]
        public double StepAngle { get; set; }
        [VariableReference(Variable.VerticalOscillation)]
        [Description("vertOsc,cm")]
        public double VerticalOscillation { get; set; }
        [VariableReference(Variable.MaxForce)]
        [Description("mF,NperKg")]
        public double MaxForce { get; set; }
        [VariableReference(Variable.IndexLcLl)]
        [Description("indxClLl")]
        public double IndexLcLl { get; set; }
        [VariableReference(Variable.IndexLgLl)]
        public double IndexLgLl { get; set; }
        public bool IsSelected { get; set; }

        public int ReactionTime
        {
            get => _reactionTime;
            set
            {
                // No notification is raised here, so views bound to ReactionTime or to the derived
                // TotalTime are not told of the change.
                _reactionTime = value;
            }
        }

        [Description("AD,MperSecSqr")]
        public double AvgDeceleration { get; set; }
        [Description("ED,MperSecSqr")]
        public double EarlyDeceleration { get; set; }
        [Description("LD,MperSecSqr")]
        public double LateDeceleration { get; set; }
        [Description("DecRatio")]
        public double DecelerationRatio { get; set; }
        [Description("DecAccRatio")]
        public double DecelAccelRatio { get; set; }
        [Description("dTS,Meter")]
        public double DistanceToStop { get; set; }
        [Description("tTS,Sec")]
        public double TimeToStop { get; set; }
        public float TimeOffset { get; set; }

        public int TestNumber
        {
            get => _testNumber;
            set
            {
                _testNumber = value;
                NotifyOnPropertyChanged();
            }
        }

        public Guid LinkId { get; set; }
        public bool SoftSensor { get; set; }
        public float UserWeight { get; set; }

        [Description("Tt,Sec")]
        public double TotalTime
        {
            // Adds ReactionTime divided by 1000 to RunTime on every read: ReactionTime 150 and
            // RunTime 4.2 give 0.15 + 4.2 = 4.35. The float quotient is widened to double before
            // the sum.
            get { return ReactionTime / 1000f + RunTime; }
        }
        public double Fatigue { get; set; }

        #region Id's

        [TestResultId]
        public int SpeedTestResultId { get; private set; }

        public Guid UniversalId { get; set; }

        #endregion

        #region Methods

        /// <summary>
        ///     Updates values of test result
        /// </summary>
        /// <param name="testResult"></param>
        public void Update(ITestResult testResult)
        {
            // A hard cast: a null argument yields null and returns with nothing changed, while a
            // result of another type throws InvalidCastException before any value is copied.
            var temp = (SpeedTestResult)testResult;

            if (temp == null)
                return;

            // Only this block of values is copied; IntervalDistance and the stride, force, power,
            // deceleration, selection and owner values keep what this instance already held.
            Distance = temp.Distance;

            IntervalTime = temp.IntervalTime;

            RunTime = temp.RunTime;
            AverageVelocity = temp.AverageVelocity;
            IntervalVelocity = temp.IntervalVelocity;
            // Side is assigned through its setter, so a differing side raises PropertyChanged;
            // every other property copied here is a plain auto-property and raises nothing.
            Side = temp.Side;
            Start = temp.Start;
            End = temp.End;
            PeakVelocity = temp.PeakVelocity;
            DistToPeakVel = temp.DistToPeakVel;
            TimeToPeakVel = temp.TimeToPeakVel;
            Distance95 = temp.Distance95;
            Time95 = temp.Time95;
            Tau = temp.Tau;
            PeakPower = temp.PeakPower;
            TimeToPeakPower = temp.TimeToPeakPower;
            StrengthSpeedFactor = temp.StrengthSpeedFactor;
            PeakKinEnergy = temp.PeakKinEnergy;
        }


        /// <summary>
        ///     Changes the test that owns this result
        /// </summary>
        /// <param name="test"></param>
        public void ChangeOwner(ITestBase test)
        {
            // Only this reference changes; neither the previous test's nor the new test's Results
            // collection is touched here.
            Test = test;
        }


        /// <summary>
        ///     Deletes test result from database
        /// </summary>
        public void DeleteFromDb()
        {
            // Resolves IAppDataManager from the Caliburn.Micro IoC container at call time and
            // passes it this instance, so the container must be configured before the call.
            IoC.Get<IAppDataManager>().Delete(this);
        }


        #endregion

        #region Constructors

        /// <summary> The display-unit conversions behind the Ui properties. </summary>
        private static class Converters
        {
            public static double Velocity(double value) =>
                global::System.Convert.ToDouble(new VelocityConverter().Convert(value, typeof(double), null, CultureInfo.CurrentCulture));

            public static float Distance(double value) =>
                global::System.Convert.ToSingle(new DistanceConverter().Convert(value, typeof(float), null, CultureInfo.CurrentCulture));
        }

        public SpeedTestResult()
        {
        }

        /// <summary>
        /// Attaches the new result to a SpeedTest; the parameterless constructor leaves Test null
        /// until ChangeOwner is called.
        /// </summary>
        public SpeedTestResult(SpeedTest test)
        {
            Test = test;
        }

        #endregion

        #region Get Information

        /// <summary>
        ///     Returns the longest run time of the test
        /// </summary>
        /// <param name="test"></param>
        /// <returns></returns>
        public static float GetFastestRun(ITestBase test)
        {
            // Starts at 0, which is what is returned when the in-memory branch finds no results.
            float fastestTime = 0;
            // A TestId of 0 selects the in-memory Results, and any other id queries the database.
            // Each result is cast to SpeedTestResult, so a result of another type in the list
            // throws InvalidCastException. RunTimes 4.2, 3.9 and 5.1 give 5.1, the longest run.
            if (test.TestId == 0)
            {
                if (test.Results.Any())
                    fastestTime = test.Results.Cast<SpeedTestResult>().Max(t => (float)t.RunTime);
            }
            else
            {
                // Opens a session for this query only and disposes it on leaving the block. The
                // query keeps results whose Test has the same TestId, projects the maximum RunTime
                // as a double, and that value is then narrowed to float.
                using (var session = NHibernateHelper.GetSession())
                {
                    fastestTime = (float)session.QueryOver<SpeedTestResult>().Where(x => x.Test.TestId == test.TestId)
                        .Select(NHibernate.Criterion.Projections.Max("RunTime")).SingleOrDefault<double>();
                }
            }

            return fastestTime;
        }

        #endregion

        #region NotifyChanged

        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of serialization, so a
        /// deserialized instance starts with no handlers.
        /// </summary>
        [field: NonSerialized] public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
