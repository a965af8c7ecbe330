/*
 * Declares one stored test result: its side, taken time, start and end marks, loads and its owning
 * test. It extends IResultsSource and adds selection, link and universal ids, and database
 * deletion.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Interfaces.TestResults
{
    public interface ITestResult : IResultsSource
    {
        TestSide Side { get; set; }
        string SideUi { get; }
        DateTime Taken { get; set; }
        int Start { get; set; }
        int End { get; set; }
        float ExternalLoad { get; set; }
        float TotalLoad { get; set; }
        ITestBase Test { get; }
        bool IsSelected { get; set; }
        Guid LinkId { get; set; }
        bool SoftSensor { get; set; }
        /// <summary>
        /// Only used for filtered test results from database
        /// </summary>
        float UserWeight { get; set; }
        Guid UniversalId { get; set; }

        /// <summary>
        /// Test has no setter, so ChangeOwner is the declared way to move a result to another
        /// ITestBase; Update takes another ITestResult as input.
        /// </summary>
        void Update(ITestResult testResult);
        void ChangeOwner(ITestBase test);
        void DeleteFromDb();
    }
}
