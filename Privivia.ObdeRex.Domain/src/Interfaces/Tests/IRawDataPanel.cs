/*
 * Declares a panel of raw data for one template unit, or for one channel of a combined unit chosen
 * by Variable. Rows are object arrays in several read-only lists, and DataDescription names the
 * columns. A panel also carries trigger-split data and must be released with Dispose.
 */
using System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Interfaces.Template;

namespace Privivia.ObdeRex.Domain.Interfaces.Tests
{
    public interface IRawDataPanel
    {
        object Header { get; set; }
        int SampleRate { get; set; }
        string DataTitle { get; set; }
        /// <summary>
        /// These lists have no setters, so callers fill or read them in place but cannot swap them.
        /// </summary>
        List<object[]> Data { get; }
        List<object[]> MrmsData { get; }
        List<object[]> DataPercent { get; }
        List<object[]> MrmsDataPercent { get; }
        List<object[]> FftData { get; }

        #region NexSetDlls

        List<List<object[]>> RawSegmentsData { get; }

        #endregion NexSetDlls

        /// <summary>
        /// <para> Contains the unit that produced this data </para>
        /// </summary>
        ITemplateUnit TemplateSensor { get; set; }
        /// <summary>
        /// Specifies one of the channels to use from a combined template unit
        /// </summary>
        Variable Variable { get; set; }

        /// <summary>
        /// <para> Percentage of normalized EMG </para>
        /// </summary>
        float EmgNormValue { get; set; }
        /// <summary>
        /// SortedList keeps its int keys in ascending order, so enumeration follows key order; each
        /// value pairs a string with its rows.
        /// </summary>
        SortedList<int, KeyValuePair<string, List<object[]>>> TriggerData { get; }
        bool SingleUnit { get; }
        bool CombinedUnit { get; }
        string[] DataDescription { get; set; }

        // Updates DataDescription with proper channel amount (+1 for timestamp)
        void UpdateDataDescription();

        /// <summary>
        /// Declared directly instead of through IDisposable, so a using statement cannot release a
        /// panel typed as IRawDataPanel; callers must call Dispose themselves.
        /// </summary>
        void Dispose();
    }
}
