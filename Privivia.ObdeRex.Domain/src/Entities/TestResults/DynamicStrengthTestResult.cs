/*
 * Holds the measured values of one dynamic strength repetition and turns some of them into display
 * strings. An instance is built from a DynamicStrengthTest, which supplies the starting external
 * load and becomes the owning Test. TotalLoadGui and ExternalLoadGui read that Test, so their text
 * changes when ChangeOwner, Update or UpdateTest replace it. Update copies the measured values
 * from another result of the same class, while identity, timing and load inputs keep their own
 * values. Deleting the record and reloading the owning test both go through the IAppDataManager
 * resolved from the Caliburn.Micro IoC container.
 */
using System;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Tests;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
    using Caliburn.Micro;
    using global::System.Security.Policy;
    using Privivia.ObdeRex.Domain.Entities.Common;
    using Privivia.ObdeRex.Domain.Entities.Enums;
    using Privivia.ObdeRex.Domain.Entities.Events;
    using Privivia.ObdeRex.Domain.Interfaces.Repository;
    using Privivia.ObdeRex.Domain.Interfaces.Report;
    using Privivia.ObdeRex.Domain.Interfaces.Tests;
    using Privivia.ObdeRex.Domain.Interfaces.TestResults;
    using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
    using MoreLinq;

    /// <summary>
    /// Serializable; the PropertyChanged event is excluded further down so its subscribers are not
    /// pulled into the serialized graph.
    /// </summary>
    [Serializable]
    public class DynamicStrengthTestResult : ITestResult, IResultsSource, INotifyPropertyChanged, IReportDataContainer
    {
        #region properties

        [TestResultId]
        public int DynamicStrengthTestResultId { get; private set; }

        public Guid UniversalId { get; set; }

        /// <summary>
        /// Owning test, null only after the private parameterless constructor; the load display
        /// strings check it for null, but UpdateTest reads its TestId without a check.
        /// </summary>
        public ITestBase Test { get; private set; }

        [Description("Side")]
        public TestSide Side { get; set; }

        [Description("SideString")]
        public string SideUi => Side.ToString();

        public DateTime Taken { get; set; }

        /// <summary>
        /// Both strings follow the current culture: dd MMM yyyy gives a two-digit day, the
        /// abbreviated month name and a four-digit year, and T is the culture's long time pattern.
        /// </summary>
        [Description("Date")]
        public string DateOnly => Taken.ToString("dd MMM yyyy");

        [Description("Time")]
        public string TimeOnly => Taken.ToString("T");
       
        /// <summary>
        /// Plain backing-field property; setting it raises no PropertyChanged.
        /// </summary>
        public bool IsSelected
        {
            get { return _selected; }
            set
            {
                _selected = value;
            }
        }

        public int Start { get; set; }
        public int End { get; set; }

        [Description("eLoad,Kg")]
        public float ExternalLoad { get; set; }
        /// <summary>
        /// Second load value, shown after a slash in ExternalLoadGui and TotalLoadGui only when it
        /// is greater than zero.
        /// </summary>
        public float ExternalLoadEcc { get; set; }

        [Description("tLoad,Kg")]
        public float TotalLoad { get; set; }

        [VariableReference(Variable.ConcentricTime)]
        [Description("tCon,Sec")]
        public float ConcentricTime { get; set; }

        [VariableReference(Variable.ConcentricDisplacement)]
        [Description("DCon,cm")]
        public float ConcentricDisplacement { get; set; }

        [VariableReference(Variable.ConcentricVelocityAverage)]
        [Description("AVCon,MperSec")]
        public double ConcentricVelocityAverage { get; set; }

        [VariableReference(Variable.ConcentricVelocityPeak)]
        [Description("pVCon,MperSec")]
        public double ConcentricVelocityPeak { get; set; }

        [VariableReference(Variable.ConcentricTimeToPeakVelocity)]
        [Description("tpVCon,ms")]
        public float ConcentricTimeToPeakVelocity { get; set; }

        [VariableReference(Variable.ConcentricMeanPropulsiveVelocity)]
        [Description("mPVCon,MperSec")]
        public double ConcentricMeanPropulsiveVelocity { get; set; }

        [VariableReference(Variable.ConcentricForceAverage)]
        [Description("AFCon,N")]
        public double ConcentricForceAverage { get; set; }

        [VariableReference(Variable.ConcentricForceAveragePerBw)]
        public double ConcentricForceAveragePerBw { get; set; }

        public double ConcentricLoadAverage { get; set; }

        [VariableReference(Variable.ConcentricPowerAverage)]
        [Description("APCon,W")]
        public double ConcentricPowerAverage { get; set; }

        [VariableReference(Variable.ConcentricPowerAveragePerBw)]
        public double ConcentricPowerAveragePerBw { get; set; }

        [VariableReference(Variable.ConcentricExplosiveAcceleration)]
        [Description("RVDCon,MperSecSqr")]
        public double ConcentricExplosiveAcceleration { get; set; }

        [VariableReference(Variable.EccentricTime)]
        [Description("tEcc,Sec")]
        public float EccentricTime { get; set; }

        [VariableReference(Variable.EccentricDisplacement)]
        [Description("DEcc,cm")]
        public float EccentricDisplacement { get; set; }

        [VariableReference(Variable.EccentricVelocityAverage)]
        [Description("AVEcc,MperSec")]
        public double EccentricVelocityAverage { get; set; }
 
        [VariableReference(Variable.EccentricVelocityPeak)]
        public double EccentricVelocityPeak { get; set; }

        [VariableReference(Variable.EccentricTimeToPeakVelocity)]
        public float EccentricTimeToPeakVelocity { get; set; }

        [VariableReference(Variable.EccentricForceAverage)]
        [Description("AFEcc,N")]
        public double EccentricForceAverage { get; set; }
        
        [VariableReference(Variable.EccentricForceAveragePerBw)]
        public double EccentricForceAveragePerBw { get; set; }

        public double EccentricLoadAverage { get; set; }

        [VariableReference(Variable.EccentricPowerAverage)]
        [Description("APEcc,W")]
        public double EccentricPowerAverage { get; set; }

        [VariableReference(Variable.EccentricPowerAveragePerBw)]
        public double EccentricPowerAveragePerBw { get; set; }    
        
        [VariableReference(Variable.PeakPower)]
        [Description("pP,W")]
        public double PeakPower { get; set; }

        [VariableReference(Variable.TimeToPeakPower)]
        [Description("tpP,ms")]
        public float TimeToPeakPower { get; set; }
        /// <summary>
        /// Defaults to false through _valid; only the public constructor sets it to true, and
        /// Update does not copy it.
        /// </summary>
        public bool Valid { get { return _valid; } set { _valid = value; } }
        public Guid FvGraphSeriesId { get; set; }

        public Guid LinkId { get; set; }
        public bool SoftSensor { get; set; }
        public float UserWeight { get; set; }

        /// <summary>
        /// Shows ExternalLoad with two decimals and appends the eccentric load only when a Test is
        /// attached and ExternalLoadEcc is above zero; 20 and 25 give 20.00 / 25.00, while 20 and 0
        /// give just 20.00.
        /// </summary>
        public string ExternalLoadGui => 
            $"{ExternalLoad.TruncateFloat(2).ToString("0.00")}" + 
            $"{(Test != null && ExternalLoadEcc > 0 ? $" / {ExternalLoadEcc.TruncateFloat(2).ToString("0.00")}" : "")}";

        public string TotalLoadGui
        {
            get
            {
                // Without a Test the text stays 0, with no decimals, unlike the formatted values
                // below.
                string gui = "0";

                if (Test != null)
                {
                    // Adds the share of UsedWeight given by the BodyWeightIncluded percentage to
                    // the external load; dividing by 100f keeps the division in floating point.
                    // With UsedWeight 80, BodyWeightIncluded 50 and ExternalLoad 20, this is 80 *
                    // 50 / 100 + 20 = 60, shown as 60.00.
                    var tl = (Test.UsedWeight * Test.ProtocolStep.Template.BodyWeightIncluded / 100f) + ExternalLoad;
                    gui = $"{tl.TruncateFloat(2).ToString("0.00")}";

                    if (ExternalLoadEcc > 0)
                    {
                        // Adds the same body-weight share to the eccentric load instead; with
                        // ExternalLoadEcc 30 in the example above, the text becomes 60.00 / 70.00.
                        var tle = (Test.UsedWeight * Test.ProtocolStep.Template.BodyWeightIncluded / 100f) + ExternalLoadEcc;
                        gui = $"{gui} / {tle.TruncateFloat(2).ToString("0.00")}";
                    }
                }

                return gui;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves Test null and Valid false; code outside the class has to go through the public
        /// constructor.
        /// </summary>
        DynamicStrengthTestResult()
        {
        }

        /// <summary>
        /// A null test throws when its ExternalLoad is read. Taken, Side and all measured values
        /// keep their defaults until they are set.
        /// </summary>
        public DynamicStrengthTestResult(DynamicStrengthTest test)
        {

            Test = test;
            ExternalLoad = test.ExternalLoad;
            Valid = true;
        }

        #endregion

        #region Methods & Functions

        /// <summary>
        /// A null argument returns with no changes; an argument of another ITestResult type makes
        /// the cast throw InvalidCastException. ExternalLoad, ExternalLoadEcc, Taken, Valid,
        /// IsSelected, the ids, FvGraphSeriesId, LinkId, SoftSensor and UserWeight are not copied.
        /// </summary>
        public void Update(ITestResult testResult)
        {
            DynamicStrengthTestResult result = (DynamicStrengthTestResult)testResult;

            if (result == null)
                return;

            Side = result.Side;
            Start = result.Start;
            End = result.End;
            TotalLoad = result.TotalLoad;
            ConcentricTime = result.ConcentricTime;
            ConcentricDisplacement = result.ConcentricDisplacement;
            ConcentricVelocityAverage = result.ConcentricVelocityAverage;
            ConcentricVelocityPeak = result.ConcentricVelocityPeak;
            ConcentricTimeToPeakVelocity = result.ConcentricTimeToPeakVelocity;
            ConcentricForceAverage = result.ConcentricForceAverage;
            ConcentricForceAveragePerBw = result.ConcentricForceAveragePerBw;
            ConcentricLoadAverage = result.ConcentricLoadAverage;
            ConcentricPowerAverage = result.ConcentricPowerAverage;
            ConcentricPowerAveragePerBw = result.ConcentricPowerAveragePerBw;
            ConcentricExplosiveAcceleration = result.ConcentricExplosiveAcceleration;
            ConcentricMeanPropulsiveVelocity = result.ConcentricMeanPropulsiveVelocity;
            EccentricTime = result.EccentricTime;
            EccentricDisplacement = result.EccentricDisplacement;
            EccentricVelocityAverage = result.EccentricVelocityAverage;
            EccentricVelocityPeak = result.EccentricVelocityPeak;
            EccentricTimeToPeakVelocity = result.EccentricTimeToPeakVelocity;
            EccentricForceAverage = result.EccentricForceAverage;
            EccentricForceAveragePerBw = result.EccentricForceAveragePerBw;
            EccentricLoadAverage = result.EccentricLoadAverage;
            EccentricPowerAverage = result.EccentricPowerAverage;
            EccentricPowerAveragePerBw = result.EccentricPowerAveragePerBw;
            PeakPower = result.PeakPower;
            TimeToPeakPower = result.TimeToPeakPower;
            // Taking the other result's Test also makes the load display strings follow that
            // test's weight settings.
            Test = result.Test;
        }

        public void ChangeOwner(ITestBase test)
        {
            Test = test;
        }

        public void DeleteFromDb()
        {
            // Resolves the data manager from the container at call time, so the container must be
            // set up before this runs.
            IoC.Get<IAppDataManager>().Delete(this); 
        }

        /// <summary>
        /// Gets referenced test from repository and sets parent test to new
        /// </summary>
        public void UpdateTest()
        {
            // If the manager returns null for the id, Test becomes null and the load strings fall
            // back to their no-test forms.
            ITestBase test = IoC.Get<IAppDataManager>().GetTest(Test.TestId);
            Test = test;
        }

        /// <summary>
        /// Copies the delegate to a local first, so a handler removed on another thread between the
        /// null check and the call cannot cause a null reference.
        /// </summary>
        protected virtual void NotifyOnPropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Fields
        private bool _selected;
        private bool _valid;
        #endregion

        #region Implementation of INotifyPropertyChanged

        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of serialization; after
        /// deserialization the event has no handlers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;


        #endregion
    }
}
