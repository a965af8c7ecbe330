/*
 * Holds one gait-phase analysis result: overall speed, cadence and cycle time, the share of the
 * cycle spent in each phase with a spread for each, per-side phase times with their own spreads,
 * and asymmetry values. An instance is bound to a GaitPhasesTest when it is built. ChangeOwner is
 * the only way to point it at another test afterwards, because Update leaves Test alone. Update
 * copies every measured value from another result of this class, and DeleteFromDb removes the
 * record through the IAppDataManager resolved from the Caliburn.Micro IoC container. Unlike the
 * strength result, it has no change notification and no Valid flag.
 */
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using System;
using System.ComponentModel;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
    /// <summary>
    /// Serializable with no events to exclude; every stored value is an auto-property.
    /// </summary>
    [Serializable]
    public class GaitPhasesTestResult : ITestResult, IResultsSource, IReportDataContainer
    {
        [TestResultId]
        public int GaitPhasesTestResultId { get; private set; }
        public Guid UniversalId { get; set; }
        public TestSide Side { get; set; }
        /// <summary>
        /// Stored only; neither constructor nor Update sets TotalLoad or ExternalLoad.
        /// </summary>
        public float TotalLoad { get; set; }
        /// <summary>
        /// Owning test, null only after the private parameterless constructor or when null is
        /// passed in.
        /// </summary>
        public ITestBase Test { get; private set; }
        /// <summary>
        /// Plain auto-property with no change notification, because the class does not implement
        /// INotifyPropertyChanged.
        /// </summary>
        public bool IsSelected { get; set; }

        [Description("SideString")]
        public string SideUi => Side.ToString();
        public DateTime Taken { get; set; }

        public int Start { get; set; }
        public int End { get; set; }
        public float ExternalLoad { get; set; }

        #region Gait phases


        /// <summary>
        /// Stored as a double, so any fractional value is kept as given rather than rounded to
        /// whole steps.
        /// </summary>
        [Description("steps,steps")]
        public double Steps { get; set; }

        [VariableReference(Variable.Velocity)]
        [Description("V,MperSec")]
        public double Velocity { get; set; }

        [VariableReference(Variable.Cadence)]
        [Description("Cad,StepsPerMin")]
        public double Cadence { get; set; }

        [VariableReference(Variable.GaitCycleTime)]
        [Description("GCT,Sec")]
        public double GaitCycleTime { get; set; }

        /// <summary>
        /// This value and the other phase values down to StanceTime carry percentGCT in their
        /// Description, unlike GaitCycleTime, which is labelled in seconds.
        /// </summary>
        [VariableReference(Variable.DoubleSupport)]
        [Description("DS,percentGCT")]
        public double DoubleSupportTime { get; set; }

        [VariableReference(Variable.FlatFoot)]
        [Description("FF,percentGCT")]
        public double FlatFootTime { get; set; }

        [VariableReference(Variable.PreSwing)]
        [Description("PS,percentGCT")]
        public double PreSwingTime { get; set; }

        [VariableReference(Variable.Swing)]
        [Description("S,percentGCT")]
        public double SwingTime { get; set; }

        [VariableReference(Variable.LoadResponse)]
        [Description("LR,percentGCT")]
        public double LoadResponseTime { get; set; }

        [VariableReference(Variable.Stance)]
        [Description("St,percentGCT")]
        public double StanceTime { get; set; }

        /// <summary>
        /// Each spread below pairs with the value of the same name above it, and Update copies
        /// every pair.
        /// </summary>
        [Description("Std_V")]
        public double VelocityStdDev { get; set; }

        [Description("Std_Cad")]
        public double CadenceStdDev { get; set; }

        [Description("Std_GCT")]
        public double GaitCycleTimeStdDev { get; set; }

        [Description("Std_DS")]
        public double DoubleSupportTimeStdDev { get; set; }

        [Description("Std_FF")]
        public double FlatFootTimeStdDev { get; set; }

        [Description("Std_PS")]
        public double PreSwingTimeStdDev { get; set; }

        [Description("Std_S")]
        public double SwingTimeStdDev { get; set; }

        [Description("Std_LR")]
        public double LoadResponseTimeStdDev { get; set; }

        [Description("Std_St")]
        public double StanceTimeStdDev { get; set; }

        /// <summary>
        /// Carries the same Variable.Swing as SwingTime, and SwingRightTime does too, so one
        /// variable maps to three properties. Stance, PreSwing, FlatFoot and LoadResponse repeat
        /// this left/right pattern.
        /// </summary>
        [VariableReference(Variable.Swing)]
        [Description("SwgLTime")]
        public double SwingLeftTime { get; set; }

        /// <summary>
        /// The left and right Sd values carry only a Description and no VariableReference.
        /// </summary>
        [Description("SwgLTimeStd")]
        public double SwingLeftTimeSd { get; set; }

        [VariableReference(Variable.Swing)]
        [Description("SwgRTime")]
        public double SwingRightTime { get; set; }

        [Description("SwgRTimeStd")]
        public double SwingRightTimeSd { get; set; }

        [VariableReference(Variable.Stance)]
        [Description("StncLTime")]
        public double StanceLeftTime { get; set; }

        [Description("StncLTimeStd")]
        public double StanceLeftTimeSd { get; set; }

        [VariableReference(Variable.Stance)]
        [Description("StncRTime")]
        public double StanceRightTime { get; set; }

        [Description("StncRTimeStd")]
        public double StanceRightTimeSd { get; set; }

        [VariableReference(Variable.PreSwing)]
        [Description("PsLTime")]
        public double PreSwingLeftTime { get; set; }

        [Description("PsLTimeStd")]
        public double PreSwingLeftTimeSd { get; set; }

        [VariableReference(Variable.PreSwing)]
        [Description("PsRTime")]
        public double PreSwingRightTime { get; set; }

        [Description("PsRTimeStd")]
        public double PreSwingRightTimeSd { get; set; }

        [VariableReference(Variable.FlatFoot)]
        [Description("FFLTime")]
        public double FlatFootLeftTime { get; set; }

        [Description("FFLTimeStd")]
        public double FlatFootLeftTimeSd { get; set; }

        [VariableReference(Variable.FlatFoot)]
        [Description("FFRTime")]
        public double FlatFootRightTime { get; set; }

        [Description("FFRTimeStd")]
        public double FlatFootRightTimeSd { get; set; }

        [VariableReference(Variable.LoadResponse)]
        [Description("LRLTime")]
        public double LoadResponseLeftTime { get; set; }

        [Description("LRLTimeStd")]
        public double LoadResponseLeftTimeSd { get; set; }

        [VariableReference(Variable.LoadResponse)]
        [Description("LRRTime")]
        public double LoadResponseRightTime { get; set; }

        [Description("LRRTimeStd")]
        public double LoadResponseRightTimeSd { get; set; }

        /// <summary>
        /// The Ga values use their own asymmetry Variable members, separate from the per-side phase
        /// variables above.
        /// </summary>
        [VariableReference(Variable.SwingAsymmetry)]
        [Description("SwgAsym")]
        public double SwingGa { get; set; }

        [VariableReference(Variable.StanceAsymmetry)]
        [Description("StncAsym")]
        public double StanceGa { get; set; }

        [VariableReference(Variable.PreSwingAsymmetry)]
        [Description("PsAsym")]
        public double PreSwingGa { get; set; }

        [VariableReference(Variable.FlatFootAsymmetry)]
        [Description("FFAsym")]
        public double FlatFootGa { get; set; }

        [VariableReference(Variable.LoadResponseAsymmetry)]
        [Description("LRAsym")]
        public double LoadResponseGa { get; set; }

        #endregion

        public Guid LinkId { get; set; }
        public bool SoftSensor { get; set; }
        public float UserWeight { get; set; }

        #region Constructors

        /// <summary>
        /// Leaves Test null; code outside the class has to use the public constructor, which takes
        /// a test.
        /// </summary>
        GaitPhasesTestResult()
        {
        }

        /// <summary>
        /// Sets only Test; a null argument is stored as is, because nothing here reads from it.
        /// </summary>
        public GaitPhasesTestResult(GaitPhasesTest test)
        {
            Test = test;
        }

        #endregion

        #region Methods

        /// <summary>
        /// A null argument returns with no changes; another ITestResult type makes the cast throw
        /// InvalidCastException. Test, TotalLoad, ExternalLoad, Taken, IsSelected, the ids, LinkId,
        /// SoftSensor and UserWeight keep their own values.
        /// </summary>
        public void Update(ITestResult testResult)
        {
            GaitPhasesTestResult result = (GaitPhasesTestResult)testResult;

            if (result == null)
                return;

            // Copies Side, Start and End, then the averages, spreads, per-side times and
            // asymmetries, in the order they are declared.
            Side = result.Side;
            Start = result.Start;
            End = result.End;
            Steps = result.Steps;
            Velocity = result.Velocity;
            Cadence = result.Cadence;
            GaitCycleTime = result.GaitCycleTime;
            DoubleSupportTime = result.DoubleSupportTime;
            FlatFootTime = result.FlatFootTime;
            PreSwingTime = result.PreSwingTime;
            SwingTime = result.SwingTime;
            LoadResponseTime = result.LoadResponseTime;
            StanceTime = result.StanceTime;
            VelocityStdDev = result.VelocityStdDev;
            CadenceStdDev = result.CadenceStdDev;
            GaitCycleTimeStdDev = result.GaitCycleTimeStdDev;
            DoubleSupportTimeStdDev = result.DoubleSupportTimeStdDev;
            FlatFootTimeStdDev = result.FlatFootTimeStdDev;
            PreSwingTimeStdDev = result.PreSwingTimeStdDev;
            SwingTimeStdDev = result.SwingTimeStdDev;
            LoadResponseTimeStdDev = result.LoadResponseTimeStdDev;
            StanceTimeStdDev = result.StanceTimeStdDev;
            SwingLeftTime = result.SwingLeftTime;
            SwingLeftTimeSd = result.SwingLeftTimeSd;
            SwingRightTime = result.SwingRightTime;
            SwingRightTimeSd = result.SwingRightTimeSd;
            StanceLeftTime = result.StanceLeftTime;
            StanceLeftTimeSd = result.StanceLeftTimeSd;
            StanceRightTime = result.StanceRightTime;
            StanceRightTimeSd = result.StanceRightTimeSd;
            PreSwingLeftTime = result.PreSwingLeftTime;
            PreSwingLeftTimeSd = result.PreSwingLeftTimeSd;
            PreSwingRightTime = result.PreSwingRightTime;
            PreSwingRightTimeSd = result.PreSwingRightTimeSd;
            FlatFootLeftTime = result.FlatFootLeftTime;
            FlatFootLeftTimeSd = result.FlatFootLeftTimeSd;
            FlatFootRightTime = result.FlatFootRightTime;
            FlatFootRightTimeSd = result.FlatFootRightTimeSd;
            LoadResponseLeftTime = result.LoadResponseLeftTime;
            LoadResponseLeftTimeSd = result.LoadResponseLeftTimeSd;
            LoadResponseRightTime = result.LoadResponseRightTime;
            LoadResponseRightTimeSd = result.LoadResponseRightTimeSd;
            SwingGa = result.SwingGa;
            StanceGa = result.StanceGa;
            PreSwingGa = result.PreSwingGa;
            FlatFootGa = result.FlatFootGa;
            LoadResponseGa = result.LoadResponseGa;
        }

        /// <summary>
        /// The only way to replace Test after construction, because its setter is private and
        /// Update does not copy it.
        /// </summary>
        public void ChangeOwner(ITestBase test)
        {
            Test = test;
        }

        public void DeleteFromDb()
        {
            // Resolves the data manager from the container at each call, so the container must be
            // configured first; the instance itself is passed to Delete.
            IoC.Get<IAppDataManager>().Delete(this);
        }

        #endregion

    }
}
