/*
 * Holds a manually entered result: optional distance, duration and cycle count, plus side, load,
 * sample window and timing. The three measured values are nullable, so an unset value stays
 * distinct from zero. The owning test comes from the constructor or ChangeOwner, Update leaves the
 * result unchanged, and DeleteFromDb passes it to the data manager resolved from the
 * Caliburn.Micro container.
 */
using System;
using System.ComponentModel;
using AutoMapper;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
    [Serializable]
    public class ManualTestResult : ITestResult, IResultsSource
    {
        [TestResultId]
        public int ManualTestResultId { get; private set; }

        public Guid UniversalId { get; set; }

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

        [VariableReference(Variable.Distance)]
        public float? Distance { get; set; }

        /// <summary>
        /// Duration here is a nullable float, unlike the TimeSpan Duration on jump results.
        /// </summary>
        [VariableReference(Variable.TotalTime)]
        public float? Duration { get; set; }

        [VariableReference(Variable.NumberOfTimes)]
        public int? Cycles { get; set; }

        public TestSide Side { get; set; }

        public int Start { get; set; }

        public int End { get; set; }

        public float ExternalLoad { get; set; }

        public Guid LinkId { get; set; }

        public bool SoftSensor { get; set; }

        public float UserWeight { get; set; }

        /// <summary>
        /// The parameterless constructor is private, so outside code must create results through
        /// the constructor that takes the owning ManualTest.
        /// </summary>
        private ManualTestResult()
        {
        }

        public ManualTestResult(ManualTest test)
        {
            Test = test;
        }


        /// <summary>
        /// Nothing is copied, whatever result is passed.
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
