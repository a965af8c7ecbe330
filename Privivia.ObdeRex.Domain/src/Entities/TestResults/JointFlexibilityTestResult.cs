/*
 * Holds one joint flexibility measurement, the minimum and maximum angle reached, with attachment
 * point, side, load, sample window and a primary-result flag. Its owning test is set at
 * construction or through ChangeOwner, and Taken feeds two formatted date and time labels. Update
 * is empty, so values from another result are never copied in. DeleteFromDb passes the object to
 * the data manager resolved from the Caliburn.Micro container.
 */
using System;
using System.ComponentModel;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
    [Serializable]
    public class JointFlexibilityTestResult : ITestResult, IResultsSource, IReportDataContainer
    {
        [TestResultId]
        public int JointFlexibilityTestResultId { get; private set; }

        public Guid UniversalId { get; set; }

        //Generic

        [Description("AttP")]
        public string AttachmentPoint { get; set; }

        //Load

        public float TotalLoad { get; set; }


        // Navigational

        public ITestBase Test { get; private set; }

        // Additional

        public bool IsSelected { get; set; }


        [Description("SideString")]
        public string SideUi
        {
            get { return Side.ToString(); }
        }

        // Additional for generic

        public DateTime Taken { get; set; }

        [Description("Date")]
        public string DateOnly
        {
            // Formats a two-digit day, the abbreviated month name and a four-digit year, with
            // month names taken from the current culture.
            get { return Taken.ToString("dd MMM yyyy"); }
        }

        [Description("Time")]
        public string TimeOnly
        {
            // The T standard format is the current culture's long time pattern, so the text
            // differs between locales.
            get { return Taken.ToString("T"); }
        }

        [Description("Side")]
        public TestSide Side { get; set; }

        public int Start { get; set; }

        public int End { get; set; }

        public float ExternalLoad { get; set; }

        /// <summary>
        /// Both angles are stored as short, so they hold whole numbers of degrees.
        /// </summary>
        [VariableReference(Variable.MinAngle)]
        [Description("MinAng,deg")]
        public short MinAngle { get; set; }

        [VariableReference(Variable.MaxAngle)]
        [Description("MaxAng,deg")]
        public short MaxAngle { get; set; }

        public bool PrimaryResult { get; set; }

        public Guid LinkId { get; set; }

        public bool SoftSensor { get; set; }

        public float UserWeight { get; set; }

        /// <summary>
        /// With the parameterless constructor private, outside code has to supply the owning
        /// JointFlexibilityTest.
        /// </summary>
        private JointFlexibilityTestResult()
        {
        }

        public JointFlexibilityTestResult(JointFlexibilityTest test)
        {
            Test = test;
        }

        /// <summary>
        /// Whatever result is passed, this does nothing, so a refresh from another result leaves
        /// every value unchanged.
        /// </summary>
        public void Update(ITestResult testResult)
        {
        }

        public void ChangeOwner(ITestBase test)
        {
            Test = test;
        }

        public void DeleteFromDb()
        {
            var dataManager = IoC.Get<IAppDataManager>();
            dataManager.Delete(this);
        }
    }
}
