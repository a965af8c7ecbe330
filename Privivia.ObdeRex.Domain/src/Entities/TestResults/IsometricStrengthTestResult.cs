/*
 * Holds one isometric strength measurement: peak force, time to peak, rate of force development
 * and time to failure. Each is kept as a combined value with left and right variants, alongside
 * the sample window, side, load and timing of the recording. The owning test is set by the
 * constructor or ChangeOwner, and the RFD display properties read their settings from that test's
 * protocol step template, returning empty text while the test is null. IsSelected and TestNumber
 * raise PropertyChanged for bound views. Update pulls values in from another isometric result, and
 * DeleteFromDb hands the object to the data manager.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Properties;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
    [Serializable]
    public class IsometricStrengthTestResult : ITestResult, IResultsSource, INotifyPropertyChanged
    {
        private int _testNumber;
        private bool _selected;

        #region PropertyChanged Eventhandling

        /// <summary>
        /// The attribute targets the compiler-generated delegate field, so serializing a result
        /// does not try to serialize the objects subscribed to the event.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        [TestResultId]
        public int IsometricStrengthTestResultId { get; private set; }

        public Guid UniversalId { get; set; }
        public float TotalLoad { get; set; }

        /// <summary>
        /// Private setter: after construction the owning test can only change through ChangeOwner.
        /// </summary>
        public ITestBase Test { get; private set; }

        public TestSide Side { get; set; }

        public DateTime Taken { get; set; }

        public bool IsSelected
        {
            get { return _selected; }
            set
            {
                // The equality check stops an assignment of the same value from raising
                // PropertyChanged, and CallerMemberName supplies IsSelected as the property name.
                if (_selected != value)
                {
                    _selected = value;
                    NotifyOnPropertyChanged();
                }
            }
        }

        public int Start { get; set; }

        public int End { get; set; }

        public int TestNumber
        {
            get { return _testNumber; }
            set
            {
                // This uses the same change-only notification as IsSelected, and Update also goes
                // through this setter, so copying in a different TestNumber notifies bound views.
                if (_testNumber != value)
                {
                    _testNumber = value;
                    NotifyOnPropertyChanged();
                }
            }
        }
        public float ExternalLoad { get; set; }
        public int TimestampOffset { get; set; }

        [VariableReference(Variable.MaximalForce)]
        [Description("mF,N")]
        public double MaximumForce { get; set; }

        [Description("mFLeft,N")]
        public double MaximumForceLeft { get; set; }

        [Description("mFRight,N")]
        public double MaximumForceRight { get; set; }

        [VariableReference(Variable.TimeToMaximalForce)]
        [Description("TtM,Sec")]
        public double TimeToMaximumForce { get; set; }

        [Description("TtMLeft,Sec")]
        public double TimeToMaximumForceLeft { get; set; }

        [Description("TtMRight,Sec")]
        public double TimeToMaximumForceRight { get; set; }

        [VariableReference(Variable.Rfd)]
        [Description("RFD")]
        public double Rfd { get; set; }

        [Description("RFDLeft")]
        public double RfdLeft { get; set; }

        [Description("RFDRight")]
        public double RfdRight { get; set; }

        [VariableReference(Variable.TimeToDrop)]
        public int TimeToDrop { get; set; }

        [VariableReference(Variable.TimeToFailure)]
        [Description("Tt,Sec")]
        public double TimeToFailure { get; set; }

        [Description("TtLeft,Sec")]
        public double TimeToFailureLeft { get; set; }

        [Description("TtRight,Sec")]
        public double TimeToFailureRight { get; set; }

        public bool SoftSensor { get; set; }

        public float UserWeight { get; set; }

        public Guid LinkId { get; set; }

        //UI Bindings

        [Description("SideString")]
        public string SideUi 
        {
            get
            {
                // Only soft-sensor results get the prefix, and only for a single side. Left with
                // SoftSensor shows as Dual Left, Both stays Both, and without SoftSensor the plain
                // enum name is used.
                if (SoftSensor)
                {
                    return Side != TestSide.Both ? $"Dual {Side}" : Side.ToString();
                }
                return Side.ToString();
            }
        }

        public string RfdType
        {
            get
            {
                string rfdType = "";
                // Test is null for objects made through the private constructor, so the guard
                // returns an empty string instead of dereferencing it.
                if (Test != null)
                    rfdType = Test.ProtocolStep.Template.Rfd;
                
                return rfdType;
            }
        }

        public string RfdPercent
        {
            get
            {
                string rfdPercent = "";
                if (Test != null)
                {
                    var from = Test.ProtocolStep.Template.GetProperty("RfdFrom");
                    var to = Test.ProtocolStep.Template.GetProperty("RfdTo");
                    // The range text appears only when RfdFrom has a value, and RfdTo itself is
                    // not checked; with RfdFrom 20 and RfdTo 80 it reads 20 - 80.
                    if (!from.IsNullOrEmpty()) rfdPercent = from + " - " + to;
                }
                return rfdPercent;
            }
        }

        public string RfdWindow
        {
            get
            {
                var rfdWindow = "";
                if (Test != null)
                    rfdWindow = Test.ProtocolStep.Template.GetProperty("RfdWindow");
                
                return rfdWindow;
            }
        }

        private IsometricStrengthTestResult()
        {
        }

        public IsometricStrengthTestResult(IsometricStrengthTest test)
        {
            Test = test;
        }

        public void Update(ITestResult testResult)
        {
            var tr = testResult as IsometricStrengthTestResult;
            // Any other result type, or null, is ignored without error.
            if (tr == null) return;

            // Only the side, window bounds, four combined values and test number are copied. The
            // left and right variants, TimeToDrop, loads, Taken and the owning test keep their
            // current values.
            Side = tr.Side;
            Start = tr.Start;
            End = tr.End;
            MaximumForce = tr.MaximumForce;
            TimeToMaximumForce = tr.TimeToMaximumForce;
            Rfd = tr.Rfd;
            TimeToFailure = tr.TimeToFailure;
            TestNumber = tr.TestNumber;
        }

        public void ChangeOwner(ITestBase test)
        {
            Test = test;
        }

        public void DeleteFromDb()
        {
            // The data manager is resolved from the Caliburn.Micro service locator at call time,
            // so IoC must be set up before a result is deleted.
            var dataManager = IoC.Get<IAppDataManager>();
            dataManager.Delete(this);
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional invoke skips raising the event when nothing has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
