/*
 * Defines event argument types for status reports, test data tables, test selection, navigation,
 * filters, sensor swaps and message boxes. Most are plain property bags, while DynaStatusEventArgs
 * and WpfMessageBoxEventArgs fix their main values at construction.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventArgs
{
    public class DynaStatusEventArgs : global::System.EventArgs
    {
        public string MainStatusName => _mainStatusName;
        public string StatusName => _statusName;
        public int StatusValue => _statusValue;
        public string StatusDescription => _statusDescription;

        /// <summary>
        /// These fields are written only by the constructor, so the status is read-only to
        /// subscribers.
        /// </summary>
        private string _mainStatusName;
        private string _statusName;
        private int _statusValue;
        private string _statusDescription;

        public DynaStatusEventArgs(string mainStatusName, string statusName, int statusValue, string statusDescription)
        {
            _mainStatusName = mainStatusName;
            _statusName = statusName;
            _statusValue = statusValue ;
            _statusDescription = statusDescription;
        }
    }

    /// <summary>
    /// Each constructor fills only one source, Result or dataSource, and leaves the other null, so
    /// handlers must check which one is set; Data is assigned separately.
    /// </summary>
    public class TestDataTableEventArgs : global::System.EventArgs 
    {
        public ITestResult Result => _result;
        public Entities.TestResults.ResultInfoContainer dataSource => _dataSource;

        private readonly ITestResult _result;
        private Entities.TestResults.ResultInfoContainer _dataSource;

        public ITestBase Data { get; set; }

        public TestDataTableEventArgs(ITestResult results) 
        {
            _result = results;
        }

        public TestDataTableEventArgs(Entities.TestResults.ResultInfoContainer dataSource)
        {
            _dataSource = dataSource;
        }
    }

    public class TestSelectionChangedEventArgs : global::System.EventArgs
    {
        public int TestsSelected { get; set; }
        /// <summary>
        /// Not set by the constructor, so it stays false unless assigned.
        /// </summary>
        public bool FvAvailable { get; set; }

        public TestSelectionChangedEventArgs(int testsSelected)
        {
            TestsSelected = testsSelected;
        }
    }

    public class NavMenuButtonPressedEventArgs : global::System.EventArgs
    {
        public NavMenuTags PressedButton { get; set; }
    }

    /// <summary>
    /// A struct and not an EventArgs subclass, so it is passed by value.
    /// </summary>
    public struct FilterChangedEventArgs 
    {
        public bool Selected { get; set; }
        public FilterTypes FilterType { get; set; }
    }

    /// <summary>
    /// Nothing here requires either sensor to be set, so both properties can be null.
    /// </summary>
    public class SensorChangedEventArgs : global::System.EventArgs
    {
        /// <summary>
        /// Gets or sets the previous sensor that triggered the event.
        /// </summary>
        public Interfaces.Sensors.ISensor OldSensor { get; set; }
        /// <summary>
        /// Gets or sets the current sensor that triggered the event.
        /// </summary>
        public Interfaces.Sensors.ISensor NewSensor { get; set; }
    }

    public class WpfMessageBoxEventArgs : global::System.EventArgs
    {
        public MessageBoxAction Action { get; }
        /// <summary>
        /// The progress values can be set after construction, so one instance can carry repeated
        /// progress updates while Action stays fixed.
        /// </summary>
        public double ProgressValue { get; set; }
        public double MaxProgressValue { get; set; }

        public WpfMessageBoxEventArgs(MessageBoxAction action)
        {
            Action = action;
        }
    }
}
