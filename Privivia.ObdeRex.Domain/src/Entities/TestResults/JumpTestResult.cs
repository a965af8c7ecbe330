/*
 * Holds one jump and its derived values: heights, contact and flight time, power, stiffness, peak,
 * onset and average forces, impulses, rate of force development and phase timings. Many of these
 * are split into both, left and right, alongside the side, load, window and validity of the jump.
 * A result belongs to a jump test, and RaiseUi reads that test's template to choose how the raise
 * time is measured. Update copies the core values from another jump result, CopyResult builds a
 * new object through AutoMapper, GetHighestJump finds a test's best Height in memory or through an
 * NHibernate query, and DeleteFromDb removes the result via the data manager.
 */
using System;
using System.ComponentModel;
using System.Linq;
using AutoMapper;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Tools;
using NHibernate.Criterion;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
    [Serializable]
    public class JumpTestResult : ITestResult, IResultsSource, IReportDataContainer
    {
        [TestResultId]
        public int JumpTestResultId { get; private set; }

        public Guid UniversalId { get; set; }


        public float TotalLoad { get; set; }

        /// <summary>
        /// Private setter; ChangeOwner is the only way to move the result to another test.
        /// </summary>
        public ITestBase Test { get; private set; }

        //UI bindings
        [Description("SideString")]
        public string SideUi
        {
            get { return Side.ToString(); }
        }

        public DateTime Taken { get; set; }

        [Description("t")]
        public string TakenTime
        {
            // Uses a 24-hour clock with no date or fractions of a second, for example 14:05:09.
            get { return Taken.ToString("HH:mm:ss"); }
        }

        [VariableReference(Variable.JumpHeight)]
        [Description("hcg,cm,15")]
        public float Height { get; set; }
        
        [VariableReference(Variable.TrueJumpHeight)]
        public float TrueHeight { get; set; }

        [Description("DropH,cm")]
        public float DropHeight { get; set; }

        [VariableReference(Variable.ContactTime)]
        [Description("tc,ms")]
        public float ContactTime { get; set; }

        [VariableReference(Variable.FlightTime)]
        [Description("tf,ms,15")]
        public float FlightTime { get; set; }

        [VariableReference(Variable.PowerPerBw)]
        [Description("pP,WperKg")]
        public float PowerPerKgBw { get; set; }

        [VariableReference(Variable.Power)]
        public float Power { get; set; }

        [VariableReference(Variable.JumpHeightAverage)]
        public float AverageHeight { get; set; }

        [VariableReference(Variable.PowerPerBwAverage)]
        [Description("AP,WperKg")]
        public float AveragePowerPerBw { get; set; }

        [VariableReference(Variable.Stiffness)]
        [Description("Stiffness,kNperMeter")]
        public float Stiffness { get; set; }

        [Description("StiffnessLeft,kNperMeter")]
        public float StiffnessLeft { get; set; }

        [Description("StiffnessRight,kNperMeter")]
        public float StiffnessRight { get; set; }

        [VariableReference(Variable.EffortLevel)]
        public float EffortLevel { get; set; }

        [VariableReference(Variable.HcIndex)]
        [Description("Rsi")]
        public float HcIndex
        {
            get
            {
                // The raw value sits in _hcIndex; every read passes it through TruncateFloat(0),
                // while writes store it unchanged.
                return _hcIndex.TruncateFloat(0);
            }
            set { _hcIndex = value; }
        }

        [Description("Dri")]
        public float Dri
        {
            get
            {
                // Works the same way as HcIndex, backed by _dri.
                return _dri.TruncateFloat(0);
            }
            set { _dri = value; }
        }

        [VariableReference(Variable.SpeedEndurance15S)]
        public float SpeedEndurance15S { get; set; }

        [VariableReference(Variable.SpeedEndurance30S)]
        public float SpeedEndurance30S { get; set; }

        [VariableReference(Variable.SpeedEndurance45S)]
        public float SpeedEndurance45S { get; set; }

        [VariableReference(Variable.SpeedEndurance60S)]
        public float SpeedEndurance60S { get; set; }

        [VariableReference(Variable.PeakForcePerKgBw)]
        [Description("pFt,NperKg")]
        public float PeakForcePerKgBw { get; set; }

        [VariableReference(Variable.PeakForceLPerKgBw)]
        [Description("pFtLeft,NperKg")]
        public float PeakForceLeftPerKgBw { get; set; }

        [VariableReference(Variable.PeakForceRPerKgBw)]
        [Description("pFtRight,NperKg")]
        public float PeakForceRightPerKgBw { get; set; }

        [VariableReference(Variable.PeakForce)]
        public float PeakForce { get; set; }

        [VariableReference(Variable.PeakForceL)]
        public float PeakForceLeft { get; set; }

        [VariableReference(Variable.PeakForceR)]
        public float PeakForceRight { get; set; }

        [Description("Fi,NperKg")]
        public float ForceAtOnsetConBothPerKgBw { get; set; }

        [Description("FiLeft,NperKg")]
        public float ForceAtOnsetConLeftPerKgBw { get; set; }

        [Description("FiRight,NperKg")]
        public float ForceAtOnsetConRightPerKgBw { get; set; }

        [Description("AFEcc,NperKg")]
        public float AvgEccForceBothPerBw { get; set; }

        [Description("AFCon,NperKg")]
        public float AvgConForceBothPerBw { get; set; }

        [Description("AFEccLeft,NperKg")]
        public float AvgEccForceLeftPerBw { get; set; }

        [Description("AFConLeft,NperKg")]
        public float AvgConForceLeftPerBw { get; set; }

        [Description("AFEccRight,NperKg")]
        public float AvgEccForceRightPerBw { get; set; }

        [Description("AFConRight,NperKg")]
        public float AvgConForceRightPerBw { get; set; }

        [Description("NIEcc,NSec")]
        public float NIEcc { get; set; }

        [Description("NICon,NSec")]
        public float NICon { get; set; }

        [Description("NIEccLeft,NSec")]
        public float NIEccLeft { get; set; }

        [Description("NIConLeft,NSec")]
        public float NIConLeft { get; set; }

        [Description("NIEccRight,NSec")]
        public float NIEccRight { get; set; }

        [Description("NIConRight,NSec")]
        public float NIConRight { get; set; }

        [Description("RFD,kNperSec")]
        public float RfdBoth { get; set; }

        [Description("RFDLeft,kNperSec")]
        public float RfdLeft { get; set; }

        [Description("RFDRight,kNperSec")]
        public float RfdRight { get; set; }

        [Description("Tmov,Sec")]
        public float MovementTime { get; set; }

        [Description("tEcc,Sec")]
        public float EccentricTime { get; set; }

        [Description("tCon,Sec")]
        public float ConcentricTime { get; set; }

        [Description("pFl,NperKg")]
        public float PeakLandingForcePerBwBoth { get; set; }

        [Description("pFlLeft,NperKg")]
        public float PeakLandingForcePerBwLeft { get; set; }

        [Description("pFlRight,NperKg")]
        public float PeakLandingForcePerBwRight { get; set; }

        [Description("pVCon,MperSec")]
        public float MaxVel { get; set; }

        [Description("pVEcc,MperSec")]
        public float MinVel { get; set; }

        [Description("Side")]
        public TestSide Side { get; set; }


        public TimeSpan Duration { get; set; }

        public int NumOfJumps { get; set; }

        [Description("eLoad,Kg")]
        public float ExternalLoad { get; set; }

        public float UserWeight { get; set; }

        public bool IsSelected { get; set; }

        [Description("tStp,ms")]
        public int Start { get; set; }

        public string RaiseUi
        {
            get
            {
                // raise starts at zero and stays zero when no primary unit exists or its
                // UnitTypeMseId matches neither case below.
                float raise = 0;
                // Only the first unit type flagged IsPrimary is considered.
                var unit = Test.ProtocolStep.Template.UnitTypes.FirstOrDefault(t => t.IsPrimary);
                if (unit != null)
                {
                    switch (unit.UnitTypeMseId)
                    {
                        case 3:
                            raise = Start; // from trig
                            break;
                        case 7:
                            // Example: Start 450 and ContactTime 200 give 250, while a ContactTime
                            // larger than Start is clamped to 0 instead of going negative.
                            raise = Start - ContactTime < 0 ? 0 : Start - ContactTime; // from lift, accommodate for contact time
                            break;
                    }
                }
                else
                    raise = 0;

                // raise is in the same units as Start and is divided by 1000 and shown with two
                // decimals in the current culture, so 1234 shows as 1.23 and 250 as 0.25.
                return ((float)(raise / 1000)).ToString("0.00");
            }
        }

        public int End { get; set; }

        public bool Valid { get; set; }

        public float ForceZeroOffset { get; set; }

        public int TimeStampAtTakeoff { get; set; }

        public float Imbalance { get; set; }

        // Dynamic attributes not stored in db

        [Description("DropHCalc,cm")]
        public float CalculatedDropHeight { get; set; }

        public Guid LinkId { get; set; }

        public bool SoftSensor { get; set; }

        public bool IsBestRsi { get; set; }

        public bool IsBestDri { get; set; }

        // Private fields
        private float _dri;
        private float _hcIndex;

        private JumpTestResult()
        {
        }

        public JumpTestResult(JumpTest test)
        {
            Test = test;
            // Results built for a test start out valid, whereas the private constructor leaves
            // Valid at its default of false.
            Valid = true;
        }



        public void Update(ITestResult testResult)
        {
            var tr = testResult as JumpTestResult;
            // A null or non-jump argument returns without changing anything.
            if (tr == null) return;
            // Copies the side, window, external load and the core height, time, power, stiffness,
            // effort and endurance values, plus Duration. Force, impulse, RFD, phase timing,
            // TrueHeight, HcIndex and Dri values are left as they are.
            Side = tr.Side;
            Start = tr.Start;
            End = tr.End;
            ExternalLoad = tr.ExternalLoad;
            Height = tr.Height;
            DropHeight = tr.DropHeight;
            ContactTime = tr.ContactTime;
            FlightTime = tr.FlightTime;
            PowerPerKgBw = tr.PowerPerKgBw;
            Power = tr.Power;
            AverageHeight = tr.AverageHeight;
            AveragePowerPerBw = tr.AveragePowerPerBw;
            Stiffness = tr.Stiffness;
            EffortLevel = tr.EffortLevel;
            SpeedEndurance15S = tr.SpeedEndurance15S;
            SpeedEndurance30S = tr.SpeedEndurance30S;
            SpeedEndurance45S = tr.SpeedEndurance45S;
            SpeedEndurance60S = tr.SpeedEndurance60S;
            Duration = tr.Duration;
        }

        public void ChangeOwner(ITestBase test)
        {
            Test = test;
        }

        public static float GetHighestJump(ITestBase test)
        {
            // max starts at 0, which is what an in-memory test with no results returns.
            var max = 0f;

            // A TestId of 0 makes the method read the test's Results collection in memory instead
            // of the database. Every entry must then be a JumpTestResult, or Cast throws
            // InvalidCastException.
            if (test.TestId == 0)
            {
                // The Any check avoids calling Max on an empty sequence of non-nullable floats,
                // which would throw InvalidOperationException.
                if (test.Results.Any())
                    max = test.Results.Cast<JumpTestResult>().Max(t => t.Height);
            }
            else
            {
                // For any other id, a session is opened and disposed here, and the database
                // computes the maximum of the Height property over all results whose Test has that
                // id, returned as a single float.
                using (var session = NHibernateHelper.GetSession())
                {
                    max = session.QueryOver<JumpTestResult>()
                        .Where(x => x.Test.TestId == test.TestId)
                        .Select(Projections.Max("Height")).SingleOrDefault<float>();
                };
            }
            return max;
        }

        public void DeleteFromDb()
        {
            var dataManager = IoC.Get<IAppDataManager>();
            // The data manager is resolved from the Caliburn.Micro container on each call.
            dataManager.Delete(this);
        }

        public ITestResult CopyResult()
        {
            // result stays null unless the mapping below completes.
            ITestResult result = null;

            try{


                // The configuration lambda registers no maps, and a new configuration and mapper
                // are built on every call.
                var mapper = new Mapper(new MapperConfiguration(cfg => { }));

                // Map<JumpTestResult> builds a new destination object from this one.
                result = mapper.Map<JumpTestResult>(this);
            }
            catch (Exception ex){
                // Any failure in building or mapping is logged as a warning with only the
                // exception message, and the method then returns null.
                var logger = IoC.Get<Castle.Core.Logging.ILogger>();
                logger.Warn(ex.Message);
            }


            return result;
        }
    }
}
