/*
 * Summarises a tapping test. Every result becomes a row in the events list, selected results count
 * as passes, and flight times are summed into a mean. Size, amplitude and level of difficulty show
 * the values of the last result. A null test returns after InitializeComponent, leaving every
 * figure at its default and the list unbound.
 */
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Privivia.ObdeRex.Reports
{
    /// <summary>
    /// Interaction logic for TappingTestReport.xaml
    /// </summary>
    public partial class TappingTestReport : UserControl
    {
        public class TappingEvent
        {
            public int Cycle { get; set; }
            public int Time { get; set; }
            public int DTime { get; set; }
            public bool Pass { get; set; }
            public double PositionX { get; set; }
            public double PositionY { get; set; }

        }

        /// <summary>
        /// Running sum of FlightTime over all results, divided by the result count to give Mean.
        /// </summary>
        private readonly float _flight;
        public TestBase Test { get; private set; }
        public float Size { get; private set; }
        public float Amplitude { get; private set; }
        public float LevelOfDifficulty { get; private set; }
        public double Mean { get; private set; }
        public double Percent { get; private set; }
        public int Passes { get; private set; }
        public readonly List<TappingEvent> Events = new List<TappingEvent>();

        public TappingTestReport(TestBase test)
        {
            InitializeComponent();

            if (test == null)
                return;
            Test = test;

            foreach (TappingTestResult ttr in from result in test.Results select new { r = result, tr = result as TappingTestResult } into c select c.r)
            {
                Size = ttr.Size;
                Amplitude = ttr.Amplitude;
                LevelOfDifficulty = ttr.LevelOfDifficulty;
                _size.Text = ttr.Size.ToString("F0");
                _amplitude.Text = ttr.Amplitude.ToString("F0");
                _levelOfDifficulty.Text = ttr.LevelOfDifficulty.ToString("F2");
                if (ttr.IsSelected)
                    Passes ++;
                _flight += ttr.FlightTime;
                // PositionY is shifted by 66.75 and rounded to a whole number, so 100 becomes 33.
                Events.Add(new TappingEvent
                {
                    Cycle = ttr.Cycle,
                    DTime = ttr.FlightTime,
                    Time = ttr.TotalTime,
                    Pass = ttr.IsSelected,
                    PositionX = ttr.PositionX,
                    PositionY = System.Math.Round(ttr.PositionY-66.75)
                });
            }
            // Mean is rounded to 3 decimals but shown with 2; flight times summing to 5000 over 10
            // results give 500.
            Mean = System.Math.Round(_flight/test.Results.Count, 3);
            // Share of passes as a whole percent: 8 passes out of 10 results give 80.
            Percent = System.Math.Round((float)Passes / test.Results.Count * 100);

            _mean.Text = Mean.ToString("F2");
            _percent.Text = Percent.ToString("F1");

            _results.ItemsSource = Events;
        }
    }
}
