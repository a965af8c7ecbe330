/*
 * Carries one bundle of measurement, command, message and export data between components as a
 * mutable property bag. CopyContainer gives a copy that owns its own TemplateUnits and RawDataList
 * lists but shares every other reference with the source. Dispose empties those two lists and
 * drops the test result, so disposing a copy leaves the source's lists intact.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;

namespace Privivia.ObdeRex.Domain.Entities.Shared
{
    public class CommonStructures
    {
        public class RoutingDataContainer : IDisposable
        {
            public List<ITemplateUnit> TemplateUnits { get; set; } = new List<ITemplateUnit>();

            public int Timestamp { get; set; }

            public float ForceTotal { get; set; }

            public float ForceLeft { get; set; }

            public float ForceRight { get; set; }

            public IEnumerable<double> XDoubles { get; set; }

            public IEnumerable<double> YDoubles { get; set; }

            public TestSide Side { get; set; }

            public TestConditionCode TestCondition { get; set; }

            public ITestResult TestResult { get; set; }

            public IResultsSource ResultsSource { get; set; }

            public SensorVariant SensorVariant { get; set; }

            public SensorType SensorType { get; set; }

            public byte CustomCommand { get; set; }

            public Dictionary<RdCommand, bool> LogicalCommands { get; set; }

            public List<DataReceivedEventArgs> RawDataList { get; set; }

            public SprintStarterEvent StarterEvent { get; set; }

            public TriggerEdge Edge { get; set; }

            public string MessageTitle { get; set; }

            public string MessageText { get; set; }

            public MessageType MessageType { get; set; }

            public IExportOptions ExportOptions { get; set; }

            /// <summary>
            /// LogicalCommands, RawDataList and both coordinate sequences start as empty
            /// collections, so they can be enumerated without null checks until a caller assigns
            /// null.
            /// </summary>
            public RoutingDataContainer()
            {
                LogicalCommands = new Dictionary<RdCommand, bool>();
                RawDataList = new List<DataReceivedEventArgs>();
                XDoubles = new List<double>();
                YDoubles = new List<double>();
            }

            public RoutingDataContainer CopyContainer()
            {
                // MemberwiseClone copies every property by reference, so LogicalCommands,
                // XDoubles, YDoubles and TestResult stay shared with the source.
                var copy = (RoutingDataContainer)MemberwiseClone();
                // The new lists hold the same elements, so adding or removing entries on one
                // container does not change the other.
                copy.TemplateUnits = new List<ITemplateUnit>(TemplateUnits);
                copy.RawDataList = new List<DataReceivedEventArgs>(RawDataList);
                return copy;
            }

            public void Dispose()
            {
                TestResult = null;
                // Clear only empties the lists; if a caller set either list to null, this throws
                // NullReferenceException.
                TemplateUnits.Clear();
                RawDataList.Clear();
            }
        }
    }
}
