/*
 * Draws a questionnaire's five subscale results as one line series on a 0–100 chart once the view
 * loads, computing the results first when a KOOS questionnaire has none. The constructor passes
 * the data to the base Report and hooks Loaded, and the handler unhooks itself so the chart is set
 * up only once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Privivia.ObdeRex;
using Privivia.ObdeRex.Tests;
using Privivia.ObdeRex.Units;

namespace Privivia.ObdeRex.Reports
{
    /// <summary>
    /// Interaction logic for QuestionnaireKoos.xaml
    /// </summary>
    public partial class QuestionnaireKoos : Report
    {
        public QuestionnaireKoos(IHasData data, double start, double end)
            : base(data, start, end)
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(OnLoaded);
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Removing an equal delegate detaches the handler, so loading the view again does not
            // add a second series.
            this.Loaded -= new RoutedEventHandler(OnLoaded);

            if (Data == null)
                throw new NullReferenceException("Data must not be null when creating a report");

            var q = Data as Questionnaire;

            if (q == null)
                return;

            // Scores are computed only when none are stored and the type code is KOOS; stored
            // results are used as they are.
            if (q.Results.Count == 0 && q.QuestionnaireType.Code == "KOOS")
                Tests.QuestionnaireKoos.Calculate(q);


            _chart.HideLegend();
            _chart.HideMarkers();
            _chart.AddSeries("Score", "LineSymbols", 0xffa300);
            _chart.MinY = 0;
            _chart.MaxY = 100;
            _chart.AxisXTitle = "";
            _chart.AxisYTitle = "Mean KOOS Score";
            _chart.ItemNames = new[] { "", "Pain", "Symptoms", "ADL", "Sports", "QOL", "" };

            // The NaN points at positions 0 and 6 sit under blank labels, which keeps the five
            // scores away from the chart edges.
            _chart.AddValue(0, 0, double.NaN);
            _chart.AddValue(0, 1, (double)q.Results["pain"]);
            _chart.AddValue(0, 2, (double)q.Results["symptom"]);
            _chart.AddValue(0, 3, (double)q.Results["adl"]);
            _chart.AddValue(0, 4, (double)q.Results["sport"]);

            _chart.AddValue(0, 5, (double)q.Results["qol"]);
            _chart.AddValue(0, 6, double.NaN);
        }
    }

}
