/*
 * Holds one tapping trial's cycle, side, target position, size, amplitude, difficulty and timing
 * values as plain auto-properties with no change notification. A result is attached to its
 * TappingTest at construction or through ChangeOwner. It takes values from another tapping result
 * through Update and removes itself through the application data manager, which is resolved from
 * the IoC container.
 */
using System;
using System.ComponentModel;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Tools;

namespace Privivia.ObdeRex.Domain.Entities.TestResults
{
    [Serializable]
    public class TappingTestResult : ITestResult, IResultsSource
    {
        #region Autoproperties

        public float TotalLoad { get; set; }
        /// <summary>
        /// Within this class Test is assigned only by the TappingTest constructor and by
        /// ChangeOwner.
        /// </summary>
        public ITestBase Test { get; private set; }
        [Description("SideString")]
        public string SideUi => Side.ToString();
        public DateTime Taken { get; set; }
        public int Cycle { get; set; }
        [Description("Side")]
        public TestSide Side { get; set; }
        public int PositionX { get; set; }
        public int PositionY { get; set; }
        public float Size { get; set; }
        public float Amplitude { get; set; }
        public float LevelOfDifficulty { get; set; }
        public int FlightTime { get; set; }
        public int TotalTime { get; set; }
        public bool IsSelected { get; set; }
        public int Start { get; set; }
        public int End { get; set; }
        public float ExternalLoad { get; set; }
        public Guid LinkId { get; set; }
        public bool SoftSensor { get; set; }
        public float UserWeight { get; set; }

        #region Id's

        [TestResultId]
        public int TappingTestResultId { get; private set; }
        public Guid UniversalId { get; set; }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        ///     Updates values of test result
        /// </summary>
        /// <param name="testResult"></param>
        public void Update(ITestResult testResult)
        {
            // Same hard cast as the speed result: a null argument returns early and another result
            // type throws. Unlike the speed result, IsSelected is copied too, while Start, End,
            // the loads, the weight and the identifiers keep their own values.
            var temp = (TappingTestResult)testResult;
            if (temp == null) return;

            Cycle = temp.Cycle;
            Side = temp.Side;
            PositionX = temp.PositionX;
            PositionY = temp.PositionY;
            Size = temp.Size;
            Amplitude = temp.Amplitude;
            LevelOfDifficulty = temp.LevelOfDifficulty;
            FlightTime = temp.FlightTime;
            TotalTime = temp.TotalTime;
            IsSelected = temp.IsSelected;
        }


        /// <summary>
        ///     Changes the test that owns this result
        /// </summary>
        /// <param name="test"></param>
        public void ChangeOwner(ITestBase test)
        {
            Test = test;
        }


        /// <summary>
        ///     Deletes test result from database
        /// </summary>
        public void DeleteFromDb()
        {
            // The Caliburn.Micro container must be configured before this is called.
            IoC.Get<IAppDataManager>().Delete(this);
        }

        #endregion

        #region Constructors

        public TappingTestResult()
        {
        }

        public TappingTestResult(TappingTest test)
        {
            Test = test;
        }

        #endregion
    }
}
