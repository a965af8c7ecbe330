/*
 * Summarises a contact-time test as a report row: count, total time, frequency and average contact
 * time, each captioned, plus the individual contact times.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Interfaces.Report;

namespace Privivia.ObdeRex.Domain.Entities.Reports.DataEntities
{
    public class ContactTimeRd : IReportDataContainer
    {
        [Description("ContNum")] 
        public int ContactsNumber { get; set; }

        [Description("Tt,Sec")] 
        public double TotalTime { get; set; }

        [Description("Freq,Hertz")] 
        public double Frequency { get; set; }

        [Description("Avg_tc,ms")] 
        public double AverageContactTime { get; set; }

        /// <summary>
        /// This list has no caption and holds int and double pairs; it starts empty rather than
        /// null.
        /// </summary>
        public List<KeyValuePair<int, double>> ContactTimes { get; set; } = new List<KeyValuePair<int, double>>();
    }
}
