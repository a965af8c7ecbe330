/*
 * Builds the chart definitions that printed test reports draw, one public method per kind of
 * chart, each turning a test's recorded rows into a Model.Chart.Chart. Every method asks the
 * shared ReportData provider for its rows, builds the X axis from one column and adds one Axis per
 * plotted series to YAxles, setting colour, line width, smoothing, labels and legend text; drawing
 * happens elsewhere from these definitions. Unit text in axis names comes from the distance and
 * velocity converters. The force-velocity methods share three static colour fields:
 * CreateFvCoverGraph overwrites them for each result entry before calling CreateFvYaxis, then
 * restores the defaults through ResetFactory, so a later CreateFvGraph starts from the startup
 * colours. AlignAxisZero changes the tick ranges of two series so their zero lines sit at the same
 * height.
 */
using System.Drawing;
using System.Globalization;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports.DataEntities;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Report;
using Privivia.ObdeRex.Reports.Enums;
using Privivia.ObdeRex.Reports.Model.Chart;
using Privivia.ObdeRex.Reports.Model.Chart.Styles;
using ScottPlot;
using Color = System.Drawing.Color;
using LineStyle = Privivia.ObdeRex.Reports.Model.Chart.Styles.LineStyle;
using MarkerShape = Privivia.ObdeRex.Reports.Enums.MarkerShape;
using Axis = Privivia.ObdeRex.Reports.Model.Chart.Axis;
using Edge = ScottPlot.Edge;

namespace Privivia.ObdeRex.Reports.ReportServices.Chart
{
    /// <summary>
    /// All state lives in static fields set once by the static constructor, so every method shares
    /// the same provider, converters and force-velocity colour fields.
    /// </summary>
    public static class ChartFactory
    {
        #region Fields

        /// <summary>
        /// One provider instance serves every method; it supplies all rows the charts plot, and the
        /// methods here only reshape what it returns into axes and series.
        /// </summary>
        private static readonly ReportsDataProviderService ReportData;

        /// <summary>
        /// Palette for CreateFvCoverGraph, where the result entry at position n takes entry n for
        /// all of its series; with six colours, that chart can colour at most six entries.
        /// </summary>
        private static readonly List<Color> ColorList;
        /// <summary>
        /// Both converters are called only with a value of 0, to get unit text for axis names;
        /// plotted values are never passed through them here.
        /// </summary>
        private static readonly VelocityConverter VelocityConverter;
        private static readonly DistanceConverter DistanceConverter;

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once before the first member is used; the three force-velocity colours it sets are
        /// the same defaults ResetFactory restores, so both places must change together.
        /// </summary>
        static ChartFactory()
        {
            ReportData = new ReportsDataProviderService();
            VelocityConverter = new VelocityConverter();
            DistanceConverter = new DistanceConverter();

            ColorList = new List<Color>
            {
                Color.SteelBlue,
                Color.ForestGreen,
                Color.OrangeRed,
                Color.MidnightBlue,
                Color.SaddleBrown,
                Color.Crimson
            };


            _fvForceColor = Color.LimeGreen;
            _fvPowerColor = Color.Red;
            _fvResultColor = Color.Blue;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sprint velocity graph for short sprint testV.2
        /// </summary>
        /// <param name="testItem">IReportItem test</param>
        /// <returns>Chart graph</returns>
        public static Model.Chart.Chart CreateSprintVelocityChart(TestBase testItem)
        {
            // The test condition decides the axis layout and which extra series are added; the
            // chain from ProtocolStep through Template to Condition must be non-null, or this
            // throws before any data is read.
            var conditionId = testItem.ProtocolStep.Template.Condition.TestConditionId;
            // Returns two row lists: index 0 holds per-interval samples that share the X axis
            // built below, and index 1 holds gate samples that carry their own distances, so the
            // result needs at least two entries.
            var data = ReportData.GetVelocityGraphDataVer2(testItem);


            var intervalData = data[0];
            var gateData = data[1];

            // The "onlyunits" parameter asks for the unit text alone; the value 0 plays no part,
            // and the result only ends up inside the axis name.
            var distanceUnit = DistanceConverter.Convert(0, null, "onlyunits",
                null);
            var velUnit = VelocityConverter.Convert(0, null, "onlyunits",
                null);


            // Interval distances are the X values; every series below without its own XValues is
            // paired with them by index, so its Values must follow the same length and order as
            // intervalData.
            var chart = new Model.Chart.Chart(new Axis
            {
                Name = $"Distance[{distanceUnit}]",
                Values = intervalData.Select(c => c.IntervalDistance).ToArray()
            })
            { Title = "Velocity", Type = ChartType.Line };


            // Shuttle sprints put the Y scale on the right and let it float instead of pinning it
            // to the left edge.
            if (conditionId == TestConditionCode.ShuttleSprint)
            {
                chart.YAxisAlignment = AxisAlignment.Right;
                chart.FloatingY = true;
            }

            // A series whose samples are all zero counts as absent and is left out; the raw
            // velocity is drawn in light gray so the coloured series stand out over it.
            if (intervalData.Any(vd => vd.DynaVelocity != 0))
            {
                var velocityAxis = new Axis()
                {
                    Name = $"Velocity[{velUnit}]",
                    Values = intervalData.Select(c => c.DynaVelocity).ToArray(),
                    Color = Color.LightGray,
                    LineStyle = new LineStyle()
                    {
                        LineWidth = 0.7F,
                        Smooth = true
                    }
                };
                chart.YAxles.Add(velocityAxis);
            }

            // The smoothed velocity is the main green line; for shuttle sprints this series also
            // gets its own floating, adjustable Y setting on top of the chart-level right
            // alignment.
            if (intervalData.Any(vd => vd.DynaSmoothedVelocity != 0))
            {
                var velocityAxis = new Axis()
                {
                    Name = $"Velocity[{velUnit}]",
                    Values = intervalData.Select(c => c.DynaSmoothedVelocity).ToArray(),
                    Color = Color.Green,
                    LineStyle = new LineStyle()
                    {
                        LineWidth = 0.7F,
                        Smooth = true
                    }
                };
                if (conditionId == TestConditionCode.ShuttleSprint)
                {
                    chart.YAxisAlignment = AxisAlignment.Right;
                    velocityAxis.FloatingY = true;
                    velocityAxis.FloatingYAdjustable = true;
                }

                chart.YAxles.Add(velocityAxis);
            }

            // Gate rows come first and carry their own XValues, so their count may differ from the
            // interval rows; only when there are no gate rows does the short-sprint branch below
            // plot CalculatedVelocity, and only if some value is above zero.
            if (gateData.Any()) //For gate based intervals data
            {
                var velocityAxisGates = new Axis
                {
                    Name = $"Velocity[{velUnit}]",
                    XValues = gateData.Select(c => c.IntervalDistance).ToArray(),
                    Values = gateData.Select(c => c.CalculatedVelocity).ToArray(),
                    Color = Color.Red,
                    LineStyle = new LineStyle()
                    {
                        LineWidth = 0.7F,
                        Smooth = true
                    }
                };
                chart.YAxles.Add(velocityAxisGates);
            }

            else if (conditionId == TestConditionCode.ShortSprint && intervalData.Select(vd => vd.CalculatedVelocity).Any(cv => cv > 0)) //For test without sprint interval indexes
            {
                // Red like the gate series because both show calculated velocity, but these values
                // are paired by index with the interval distances on the shared X axis.
                var velocityAxisGates = new Axis
                {
                    Name = $"Velocity[{velUnit}]",
                    Values = intervalData.Select(c => c.CalculatedVelocity).ToArray(),
                    Color = Color.Red,
                    LineStyle = new LineStyle()
                    {
                        LineWidth = 0.7F,
                        Smooth = true
                    }
                };
                chart.YAxles.Add(velocityAxisGates);
            }

            // Reactive conditions add the resistance each interval was run against, on the same X
            // distances; its unit is fixed in the name and not taken from a converter.
            if (conditionId == TestConditionCode.IndependentReactive ||
                conditionId == TestConditionCode.CommonReactive)
            {
                var resistanceAxis = new Axis
                {
                    Name = "Resistance[Kg]",
                    Values = intervalData.Select(c => c.Resistance).ToArray(),
                    Color = Color.DodgerBlue,

                    LineStyle = new LineStyle
                    {
                        LineWidth = 0.7F,
                        Smooth = true
                    }
                };
                chart.YAxles.Add(resistanceAxis);
            }



            return chart;
        }

        /// <summary>
        /// Sprint multiaxis graph for short sprint test
        /// The X Axis values interpreted as calculated velocity
        /// The Y Axis values contains force and power graph values
        /// </summary>
        /// <param name="testItem">IReportItem test</param>
        /// <returns>Chart graph</returns>
        public static Model.Chart.Chart CreateSprintFvChart(TestBase testItem)
        {
            // FV rows supply both the X values (calculated velocity) and the two Y series, so all
            // three arrays come from the same rows in the same order.
            var data = ReportData.GetFvGraphData(testItem);
            var velocityUnitObj = VelocityConverter.Convert(0, null, "onlyunits",
                null);
            var chart = new Model.Chart.Chart(new Axis { Name = $"Velocity[{velocityUnitObj}]", Values = data.Select(c => c.CalculatedVelocity).ToArray() })
            { Title = "Force/Velocity", Type = ChartType.Line };

            // Force and power get the same axis name, so they share one scale and are told apart
            // only by colour: blue for force, red for power.
            var forceAxis = new Axis
            {
                Name = "Force[N] & Power[W]",
                Values = data.Select(c => c.CalculatedForce).ToArray(),
                Color = Color.DodgerBlue,

                LineStyle = new LineStyle
                {
                    LineWidth = 0.7F,
                    Smooth = true
                }
            };
            chart.YAxles.Add(forceAxis);
            var powerAxis = new Axis
            {
                Name = "Force[N] & Power[W]",
                Values = data.Select(c => c.CalculatedPower).ToArray(),
                Color = Color.Red,
                LineStyle = new LineStyle
                {
                    LineWidth = 0.7F,
                    Smooth = true
                }
            };
            chart.YAxles.Add(powerAxis);

            return chart;
        }

        /// <summary>
        /// Sprint multigraph graph for short sprint test
        /// The X Axis values interpreted as Time measured [s]
        /// The Y Axis values contains fore and power graph values
        /// </summary>
        /// <param name="testItem">IReportItem test</param>
        /// <returns>Chart graph</returns>
        public static Model.Chart.Chart CreateSprintPowerChart(TestBase testItem)
        {
            // The time values come from the power rows while both Y series come from the FV rows;
            // they are paired by index, so each time only gets a value if the FV rows have a row
            // at that position.
            var fvData = ReportData.GetFvGraphData(testItem);
            var powerData = ReportData.GetPowerGraphData(testItem);

            // An empty title leaves the chart without a heading of its own.
            var chart = new Model.Chart.Chart(new Axis { Name = "Time[s]", Values = powerData.Select(c => c.Time).ToArray() })
            { Title = "", Type = ChartType.Line };
            var forceAxis = new Axis
            {
                Name = "Force[N] & Power[W]",
                Values = fvData.Select(c => c.CalculatedForce).ToArray(),
                Color = Color.DodgerBlue,

                LineStyle = new LineStyle
                {
                    LineWidth = 0.7F,
                    Smooth = true
                }
            };
            chart.YAxles.Add(forceAxis);
            var powerAxis = new Axis
            {
                Name = "Force[N] & Power[W]",
                Values = fvData.Select(c => c.CalculatedPower).ToArray(),
                Color = Color.Red,
                LineStyle = new LineStyle
                {
                    LineWidth = 0.7F,
                    Smooth = true
                }
            };
            chart.YAxles.Add(powerAxis);

            return chart;
        }

        /// <summary>
        /// Shuttle sprint graph
        /// The X Axis values interpreted as distance measured [m]
        /// The Y Axis values contains time series for each measured distance
        /// </summary>
        /// <param name="testItem">TestBase test</param>
        /// <returns>Chart graph</returns>
        public static Model.Chart.Chart CreateTgSprintTimeChart(TestBase testItem)
        {
            // Time rows give one bar per measured distance.
            var data = ReportData.GetTimeGraphData(testItem);

            var som = testItem.ProtocolStep.Template.SoM;

            // Appending "ownSom*" with the template's SoM as an integer asks for the unit matching
            // that template, unlike the plain "onlyunits" calls elsewhere, which pass no SoM.
            var distanceUnit = DistanceConverter.Convert(0, null,
                $"onlyunits|ownSom*{(int)som}",
                null);

            // A bar chart: each distance gets one dark-orange bar, outlined in black, whose height
            // is that interval's time.
            var chart = new Model.Chart.Chart(new Axis { Name = $"Distance[{distanceUnit}]", Values = data.Select(c => c.Distance).ToArray() })
            {
                Title = "Intervals time",
                Type = ChartType.Bars
            };

            var timeAxis = new Axis
            {
                Name = "Time[s]",
                Values = data.Select(c => c.Time).ToArray(),
                LineStyle = new LineStyle
                {
                    FillColor = Color.DarkOrange,
                    LineColor = Color.Black,
                    LineWidth = 0.3F
                }
            };
            chart.YAxles.Add(timeAxis);


            return chart;
        }

        /// <summary>
        /// Sprint multiaxis graph for shuttle sprint test
        /// The X Axis values interpreted as distance measured [m]
        /// The Y Axis values contains time count interval velocity
        /// </summary>
        /// <param name="testItem">IReportItem test</param>
        /// <returns>Chart graph</returns>
        public static Model.Chart.Chart CreateSprintTgVelocityChart(TestBase testItem)
        {
            // Same two-list shape as in CreateSprintVelocityChart: interval rows at index 0, gate
            // rows at index 1.
            var data = ReportData.GetVelocityGraphDataVer2(testItem);
            var intervalData = data[0];
            var gateData = data[1];
            var som = testItem.ProtocolStep.Template.SoM;

            var distanceUnit =
                DistanceConverter.Convert(0, null, $"onlyunits|ownSom*{(int)som}",
                    null);
            var velUnit = VelocityConverter.Convert(0, null, "onlyunits",
                null);

            // No title is set here, unlike the other sprint velocity chart.
            var chart = new Model.Chart.Chart(new Axis { Name = $"Distance[{distanceUnit}]", Values = intervalData.Select(c => c.IntervalDistance).ToArray() })
            {
                Type = ChartType.Line
            };

            // IntervalVelocity forms the green line and is always added, even when every value is
            // zero, because this method has no all-zero check.
            var velocityAxis = new Axis
            {
                Name = $"Velocity[{velUnit}]",
                Values = intervalData.Select(c => c.IntervalVelocity).ToArray(),
                Color = Color.Green,
                LineStyle = new LineStyle
                {
                    LineWidth = 0.7F,
                    Smooth = true
                }
            };
            chart.YAxles.Add(velocityAxis);

            if (gateData.Any()) //For gate based intervals data
            {
                // The gate series reuses the velocityAxis variable; like the other gate series it
                // carries the gate distances as its own XValues.
                velocityAxis = new Axis
                {
                    Name = $"Velocity[{velUnit}]",
                    XValues = gateData.Select(c => c.IntervalDistance).ToArray(),
                    Values = gateData.Select(c => c.CalculatedVelocity).ToArray(),
                    Color = Color.Red,
                    LineStyle = new LineStyle()
                    {
                        LineWidth = 0.7F,
                        Smooth = true
                    }
                };
                chart.YAxles.Add(velocityAxis);
            }

            chart.YAxles.Add(velocityAxis);
            return chart;
        }

        /// <summary>
        /// Formed chart for jump test
        /// </summary>
        /// <param name="item">Test item</param>
        /// <param name="graphType">Passed graph type value</param>
        /// <returns>Chart with jump stages graph</returns>
        public static async Task<Model.Chart.Chart> CreateJumpFpChart(TestBase item, JumpGraphType graphType)
        {
            // The results go in as an array together with a flag that is true only for dual
            // graphs; the method awaits the provider, so callers receive the chart as a Task.
            var data = await ReportData.GetJumpTestGraphData(item, item.Results.ToArray(), graphType == JumpGraphType.Dual);
            // The X axis holds only its name; every series brings its own XValues from the rows
            // where its side has data.
            var graph = new Model.Chart.Chart(new Axis { Name = "Time [s]" })
            { Type = ChartType.Line, LegendStyle = { ShowLegend = true } };

            // Values and XValues use the same null filter, so each force stays paired with its own
            // time even when one side is missing at some rows; colours are lime green for Both,
            // red for Left and deep sky blue for Right, as in CreateForceChart.
            if (data.Any(d => d.BothData != null))
            {
                var forceYAxis = new Axis
                {
                    Name = "Force[N]",
                    Values = data.Where(d => d.BothData != null).Select(d => (double)d.BothData.Value).ToArray(),
                    XValues = data.Where(d => d.BothData != null).Select(d => (double)d.Time).ToArray(),

                    LineStyle = new LineStyle()
                    {
                        LineWidth = 0.7F,
                        Smooth = true,
                        LegendText = "Both"
                    },
                    Color = Color.LimeGreen
                };
                graph.YAxles.Add(forceYAxis);
            }

            if (data.Any(d => d.LeftData != null))
            {
                var forceYAxis = new Axis
                {
                    Name = "Force[N]",
                    Values = data.Where(d => d.LeftData != null).Select(d => (double)d.LeftData.Value).ToArray(),
                    XValues = data.Where(d => d.LeftData != null).Select(d => (double)d.Time).ToArray(),

                    LineStyle = new LineStyle()
                    {
                        LineWidth = 0.7F,
                        Smooth = true,
                        LegendText = "Left"
                    },
                    Color = Color.Red
                };
                graph.YAxles.Add(forceYAxis);
            }

            if (data.Any(d => d.RightData != null))
            {
                var forceYAxis = new Axis
                {
                    Name = "Force[N]",
                    Values = data.Where(d => d.RightData != null).Select(d => (double)d.RightData.Value).ToArray(),
                    XValues = data.Where(d => d.RightData != null).Select(d => (double)d.Time).ToArray(),

                    LineStyle = new LineStyle()
                    {
                        LineWidth = 0.7F,
                        Smooth = true,
                        LegendText = "Right"
                    },
                    Color = Color.DeepSkyBlue
                };
                graph.YAxles.Add(forceYAxis);
            }

            return graph;
        }

        /// <summary>
        /// Same series layout as CreateJumpFpChart, but the caller passes the data function, which
        /// receives the test, its results array and the dual flag; the legend is smaller and sits
        /// upper right.
        /// </summary>
        public static Model.Chart.Chart CreateForceChart(
            Func<TestBase, object[], bool, List<IReportDataContainer>> function,
            TestBase item, JumpGraphType graphType)
        {
            var graph = new Model.Chart.Chart(new Axis { Name = "Time [s]" })
            {
                Type = ChartType.Line,
                LegendStyle =
                {
                    ShowLegend = true,
                    FontSize = 6F,
                    LegendPosition = Alignment.UpperRight
                }
            };

            // The function is called synchronously, and the list it returns alone decides which
            // series appear.
            var rawData = function(item, item.Results.ToArray(), graphType == JumpGraphType.Dual);

            // Series are added only when every container is a ForceDataContainer; any other type
            // leaves the chart with an X axis and no series, and an empty list passes All but also
            // yields no series.
            if (rawData.All(r => r is ForceDataContainer))
            {
                var data = rawData.Cast<ForceDataContainer>().ToList();
                // Series are added Left, Right, Both here, so the legend order differs from
                // CreateJumpFpChart, which adds Both first.
                if (data.Any(d => d.LeftData.HasValue))
                {
                    var forceYAxis = new Axis
                    {
                        Name = "Force[N]",
                        Values = data.Where(d => d.LeftData.HasValue).Select(d => (double)d.LeftData.Value).ToArray(),
                        XValues = data.Where(d => d.LeftData.HasValue).Select(d => (double)d.Time).ToArray(),

                        LineStyle = new LineStyle
                        {
                            LineWidth = 0.7F,
                            Smooth = true,
                            LegendText = "Left"
                        },
                        Color = Color.Red
                    };
                    graph.YAxles.Add(forceYAxis);
                }

                if (data.Any(d => d.RightData.HasValue))
                {
                    var forceYAxis = new Axis
                    {
                        Name = "Force[N]",
                        Values = data.Where(d => d.RightData.HasValue).Select(d => (double)d.RightData.Value).ToArray(),
                        XValues = data.Where(d => d.RightData.HasValue).Select(d => (double)d.Time).ToArray(),

                        LineStyle = new LineStyle
                        {
                            LineWidth = 0.7F,
                            Smooth = true,
                            LegendText = "Right"
                        },
                        Color = Color.DeepSkyBlue
                    };
                    graph.YAxles.Add(forceYAxis);
                }

                if (data.Any(d => d.BothData.HasValue))
                {
                    var forceYAxis = new Axis
                    {
                        Name = "Force[N]",
                        Values = data.Where(d => d.BothData.HasValue).Select(d => (double)d.BothData.Value).ToArray(),
                        XValues = data.Where(d => d.BothData.HasValue).Select(d => (double)d.Time).ToArray(),

                        LineStyle = new LineStyle
                        {
                            LineWidth = 0.7F,
                            Smooth = true,
                            LegendText = "Both"
                        },
                        Color = Color.LimeGreen
                    };
                    graph.YAxles.Add(forceYAxis);
                }
            }

            return graph;
        }

        /// <summary>
        /// Jump height chart per repetition
        /// The X Axis values interpreted as repetition number
        /// The Y Axis values contains jump height [cm]
        /// </summary>
        /// <param name="item">Test item</param>
        /// <param name="graphType">Specification of jump type - right, left or dual</param>
        /// <returns>Jump CG chart</returns>
        public static Model.Chart.Chart CreateJumpCgChart(TestBase item, JumpGraphType graphType = JumpGraphType.Dual)
        {
            // This overload takes only the dual flag and returns synchronously one row per
            // repetition, with a Number and optional Both, Left and Right heights.
            var data = ReportData.GetJumpTestGraphData(item, graphType == JumpGraphType.Dual);
            // The title only separates dual from every other graph type, so both left and right
            // graphs are titled Unilateral.
            var graphTitle = graphType == JumpGraphType.Dual ? "Bilateral" : "Unilateral";
            
            // Repetition numbers form the X values while the axis name and tick labels are hidden;
            // TickStep 1 keeps one tick per repetition.
            var graph = new Model.Chart.Chart(new Axis { Values = data.Select(c => (double)c.Number).ToArray(), TextStyle = {IsVisible = false}, TickStyle = {LabelIsVisible = false, TickStep = 1}})
            {
                Title = graphTitle,
                Type = ChartType.Bars,
                LegendStyle =
                {
                    ShowLegend = true,
                    LegendPosition = Alignment.LowerRight,
                    FontSize = 6F,
                    OutlineWidth = 0.5F,
                    SymbolWidth = 5F,
                    Padding = new PixelPadding(2F)
                }
            };


            // Dual graphs plot only the Both heights; rows without a Both value are skipped, and
            // the remaining heights are paired by index with the X repetition numbers.
            if (graphType == JumpGraphType.Dual)
            {
                if (data.Any(cd => cd.BothData.HasValue))
                {
                    // The label format "00.0" prints at least two integer digits and one decimal,
                    // so 5 shows as "05.0" and 12.34 as "12.3"; each label sits 0.5 above its bar.
                    var forceAxis = new Axis
                    {
                        Name = "Height[cm]",
                        Values = data.Where(c => c.BothData.HasValue).Select(c => (double)c.BothData.Value).ToArray(),
                        TickStyle = { FontSize = 6 },
                        LineStyle = new LineStyle
                        {
                            FillColor = Color.LimeGreen,
                            LineColor = Color.Black,
                            LineWidth = 0.3F,
                            LabelFormat = "00.0",
                            LabelIsVisible = true,
                            LabelFontSize = 8.0f,
                            LabelOffset = 0.5f,
                            LegendText = "Both"
                        }
                    };
                    graph.YAxles.Add(forceAxis);
                }
            }
            else
            {
                // Left and right each carry XValues made of their own repetition numbers, so a
                // repetition missing on one side leaves a gap there and does not shift that side's
                // later bars.
                if (data.Any(cd => cd.LeftData.HasValue))
                {
                    var forceAxis = new Axis
                    {
                        Name = "Height[cm]",
                        XValues = data.Where(c => c.LeftData.HasValue).Select(c => (double)c.Number).ToArray(),
                        Values = data.Where(c => c.LeftData.HasValue).Select(c => (double)c.LeftData.Value).ToArray(),
                        TickStyle = { FontSize = 6 },
                        LineStyle = new LineStyle
                        {
                            FillColor = Color.Red,
                            LineColor = Color.Black,
                            LineWidth = 0.3F,
                            LabelFormat = "00.0",
                            LabelIsVisible = true,
                            LabelFontSize = 8.0f,
                            LabelOffset = 0.5f,
                            LegendText = "Left"
                        }
                    };
                    graph.YAxles.Add(forceAxis);
                }

                if (data.Any(cd => cd.RightData.HasValue))
                {
                    var forceAxis = new Axis
                    {
                        Name = "Height[cm]",
                        XValues = data.Where(c => c.RightData.HasValue).Select(c => (double)c.Number).ToArray(),
                        Values = data.Where(c => c.RightData.HasValue).Select(c => (double)c.RightData.Value).ToArray(),
                        TickStyle = { FontSize = 6 },
                        LineStyle = new LineStyle
                        {
                            FillColor = Color.DeepSkyBlue,
                            LineColor = Color.Black,
                            LineWidth = 0.3F,
                            LabelFormat = "00.0",
                            LabelIsVisible = true,
                            LabelFontSize = 8.0f,
                            LabelOffset = 0.5f,
                            LegendText = "Right"
                        }
                    };
                    graph.YAxles.Add(forceAxis);
                }
            }

            return graph;
        }

        /// <summary>
        /// Jump height chart
        /// The X Axis values interpreted as repetition
        /// The Y Axis values contains height in [cm] between jump
        /// </summary>
        /// <param name="item">Test item</param>
        /// <returns>Graph chart</returns>
        public static Model.Chart.Chart CreateJumpHeightGraph(TestBase item)
        {
            // Hopping rows, one per repetition; the three hopping charts below read the same rows
            // and differ only in the plotted column, title and colour.
            var data = ReportData.GetHoppingChartData(item);

            var graph = new Model.Chart.Chart(new Axis
            {
                Values = data.Select(d => d.Repetition).ToArray()
            })
            {
                Title = "Jump height[cm]",
                Type = ChartType.Bars
            };
            // The axis name is hidden and the repetition numbers stay as small tick labels; the
            // unit is given in the title.
            graph.XAxis.TextStyle.IsVisible = false;
            graph.XAxis.TickStyle.FontSize = 6;

            // Height is nullable and read with .Value, so a row without a height throws
            // InvalidOperationException; ContactTime and PowerPerKgBw in the next two charts
            // follow the same rule.
            var yAxis = new Axis
            {

                Values = data.Select(c => (double)c.Height.Value).ToArray(),
                TickStyle = { FontSize = 6 },
                LineStyle = new LineStyle
                {
                    FillColor = Color.LimeGreen,
                    LineColor = Color.Black,
                    LineWidth = 0.3F
                }
            };
            graph.YAxles.Add(yAxis);
            return graph;
        }

        public static Model.Chart.Chart CreateJumpContactTimeGraph(TestBase item)
        {
            // Same hopping rows as CreateJumpHeightGraph, plotted as contact time in deep-sky-blue
            // bars.
            var data = ReportData.GetHoppingChartData(item);

            var graph = new Model.Chart.Chart(new Axis
            {
                Values = data.Select(d => d.Repetition).ToArray()
            })
            {
                Title = "Contact time[ms]",
                Type = ChartType.Bars
            };
            graph.XAxis.TextStyle.IsVisible = false;
            graph.XAxis.TickStyle.FontSize = 6;

            var yAxis = new Axis
            {
                Values = data.Select(c => (double)c.ContactTime.Value).ToArray(),
                TickStyle = { FontSize = 6 },
                LineStyle = new LineStyle
                {
                    FillColor = Color.DeepSkyBlue,
                    LineColor = Color.Black,
                    LineWidth = 0.3F
                }
            };
            graph.YAxles.Add(yAxis);
            return graph;
        }

        public static Model.Chart.Chart CreateJumpPowerGraph(TestBase item)
        {

            // Same hopping rows again, plotted as PowerPerKgBw in red bars under a W/Kg title.
            var data = ReportData.GetHoppingChartData(item);

            var graph = new Model.Chart.Chart(new Axis
            {
                Values = data.Select(d => d.Repetition).ToArray()
            })
            {
                Title = "Power[W/Kg]",
                Type = ChartType.Bars
            };
            graph.XAxis.TextStyle.IsVisible = false;
            graph.XAxis.TickStyle.FontSize = 6;

            var yAxis = new Axis
            {
                Values = data.Select(c => (double)c.PowerPerKgBw.Value).ToArray(),
                TickStyle = { FontSize = 6 },
                LineStyle = new LineStyle()
                {
                    FillColor = Color.Red,
                    LineColor = Color.Black,
                    LineWidth = 0.3F,
                }
            };
            graph.YAxles.Add(yAxis);
            return graph;
        }

        /// <summary>
        /// Drop displacement chart
        /// The X Axis values interpreted as repetition
        /// The Y Axis values contains displacement
        /// </summary>
        /// <param name="item">Test item</param>
        /// <returns>Graph chart</returns>
        public static Model.Chart.Chart CreateDstDisplacementGraph(TestBase item)
        {
            // The Cast requires every returned container to be a DstResultDataContainer; any other
            // type throws InvalidCastException when ToList runs.
            var data = ReportData.GetEndGraphData(item).Cast<DstResultDataContainer>().ToList();

            // TickStep 1 gives one tick per repetition, at font size 5.
            var graph = new Model.Chart.Chart(new Axis
            {
                Values = data.Select(d => (double)d.Repetition).ToArray(),
                TickStyle = { FontSize = 5, TickStep = 1 }
            })
            {
                Title = "Displacement[cm]",
                Type = ChartType.Bars
            };
            graph.XAxis.TextStyle.IsVisible = false;
            graph.XAxis.TickStyle.FontSize = 5;

            // Displacement values pair with the repetitions by index and are drawn as lime-green
            // bars.
            var yAxis = new Axis
            {
                Values = data.Select(c => c.Displacement).ToArray(),
                TickStyle = { FontSize = 5 },
                LineStyle = new LineStyle
                {
                    FillColor = Color.LimeGreen,
                    LineColor = Color.Black,
                    LineWidth = 0.3F
                }
            };
            graph.YAxles.Add(yAxis);
            return graph;
        }

        /// <summary>
        /// Drop average power chart
        /// The X Axis values interpreted as repetition
        /// The Y Axis values contains eccentric and concentric average power values
        /// </summary>
        /// <param name="item">Test item</param>
        /// <returns>Graph chart</returns>
        public static Model.Chart.Chart CreateDstPowerGraph(TestBase item)
        {
            // Same rows as the displacement chart, but here each repetition is drawn as a
            // hand-built pair of bars instead of a Y series.
            var data = ReportData.GetEndGraphData(item).Cast<DstResultDataContainer>().ToList();

            var graph = new Model.Chart.Chart(new Axis
            {
                Values = data.Select(d => (double)d.Repetition).ToArray(),
                TickStyle = { FontSize = 5, TickStep = 1 }
            })
            {
                Title = "Average power[W]",
                Type = ChartType.Bars,
                TickStyle = { FontSize = 5 }
            };
            graph.XAxis.TextStyle.IsVisible = false;
            graph.XAxis.TickStyle.FontSize = 6;
            // The legend is horizontal in the upper right, with a transparent background and
            // shadow so it can sit over the bars.
            graph.LegendStyle.ShowLegend = true;
            graph.LegendStyle.LegendPosition = Alignment.UpperRight;
            graph.LegendStyle.Orientation = Orientation.Horizontal;
            graph.LegendStyle.ShadowColor = Colors.Transparent;
            graph.LegendStyle.BackGroundColor = Colors.Transparent;
            graph.LegendStyle.FontSize = 6F;
            graph.LegendStyle.OutlineWidth = 0.5F;
            graph.LegendStyle.SymbolWidth = 5F;
            graph.LegendStyle.Padding = new PixelPadding(2F);

            // Bars and ticks are built by hand because each repetition needs two bars side by
            // side; no Y series is added to this chart.
            var plotBars = new List<Bar>();
            var ticks = new List<Tick>();
            // Since the bars are not series, the legend gets two fixed entries whose colours match
            // the eccentric and concentric bars.
            var legendItems = new List<LegendItem>
            {
                new() { LabelText = "Eccentric", FillColor = Colors.OrangeRed },
                new() { LabelText = "Concentric", FillColor = Colors.DodgerBlue }
            };

            // num is the last used slot, and each bar takes the next one; lastNum collects the two
            // positions of a pair so its tick can be centred.
            var num = 0;
            var lastNum = 0;

            foreach (var val in data)
            {
                // The eccentric bar takes position num + 1, and the post-increment moves num onto
                // that slot.
                var bar1 = new Bar()
                {
                    Position = 1 + num++,
                    Value = val.AveragePowerEcon,
                    FillColor = Colors.OrangeRed
                };

                plotBars.Add(bar1);

                // After the increment num equals the first bar's position, so lastNum starts from
                // it.
                lastNum = num;

                var bar2 = new Bar()
                {
                    Position = 1 + num++,
                    Value = val.AveragePowerCon,
                    FillColor = Colors.DodgerBlue
                };

                plotBars.Add(bar2);

                // Adding the second bar's position makes lastNum the sum of both positions in the
                // pair.
                lastNum += num;

                // Half the sum is the midpoint of the pair: for the first repetition the bars sit
                // at 1 and 2, lastNum is 3 and the tick is at 1.5; the second repetition gets bars
                // 4 and 5 and a tick at 4.5, labelled with its repetition.
                var tick = new Tick(lastNum / (double)2, val.Repetition.ToString());
                ticks.Add(tick);
                // The extra step leaves one empty slot between pairs, at positions 3, 6 and so on.
                num++;
            }

            // The hand-built bars, ticks and legend entries go on the chart directly.
            graph.Bars = plotBars.ToArray();
            graph.Ticks = ticks.ToArray();
            graph.ManualLegendItems = legendItems;

            return graph;
        }

        /// <summary>
        /// Running eco velocity verification graph
        /// The X Axis values interpreted as velocity repetition [0-9]
        /// The Y Axis values contains velocity values
        /// </summary>
        /// <param name="item">Test item</param>
        /// <returns>Graph chart</returns>
        public static Model.Chart.Chart CreateRunEcoVelocityChart(TestBase item)
        {
            // The rows are tuples: Item1 is the X position and Item2 the velocity, while Item3 and
            // Item4 of the first row give the average and the Std. value for the title, so the
            // list must not be empty.
            var resultData = ReportData.GetRunningEcoGraphData(item);
            var averageVelocity = resultData[0];
            // The title shows the average through TruncateDouble with 2 places and the Std. value
            // with 3; the m/s unit is fixed text.
            var title =
                $"Average Velocity {averageVelocity.Item3.TruncateDouble(2)} [m/s], Std. {averageVelocity.Item4.TruncateDouble(3)}";
            var graph = new Model.Chart.Chart(new Axis
            {
                Values = resultData.Select(c => (double)c.Item1).ToArray(),
                TickStyle = { FontSize = 6, TickStep = 1 }
            })
            {
                Title = title,
                Type = ChartType.Scatter
            };
            // The chart-level tick font is set to 6 as well, to match the X axis tick font.
            graph.TickStyle.FontSize = 6;
            var yAxis = new Axis
            {
                Name = "Velocity [m/s]",
                Values = resultData.Select(c => c.Item2).ToArray(),
                TickStyle = { FontSize = 6 },
                LineStyle = new LineStyle
                {
                    LineColor = Color.OrangeRed,
                    MarkerColor = Color.Blue,
                    LineWidth = 0.7F
                }
            };
            graph.YAxles.Add(yAxis);
            return graph;
        }

        /// <summary>
        /// Joint Flexibility gauge graph
        /// The X Axis values contains the passed minAngle and maxAngle
        /// The range of motion is shown as annotation
        /// </summary>
        /// <param name="item">Test item</param>
        /// <returns>Graph chart</returns>
        public static Model.Chart.Chart CreateJointFlexChart(ITestResult item)
        {
            // The chart is created before the type check, so a result that is not a
            // JointFlexibilityTestResult yields an empty radial gauge, never null.
            var graph = new Model.Chart.Chart { Type = ChartType.RadialGauge };
            if (item is not JointFlexibilityTestResult jointItem) return graph;
            // The gauge gets the minimum and maximum angle as its two X values.
            var axis = new Axis
            {
                Values = new double[] { jointItem.MinAngle, jointItem.MaxAngle }
            };

            graph.XAxis = axis;
            // A new LegendStyle replaces the chart's existing one outright, so only the three
            // properties set here differ from LegendStyle's own defaults.
            graph.LegendStyle = new LegendStyle
            {
                LegendPosition = Alignment.LowerCenter,
                Orientation = Orientation.Horizontal,
                ShowLegend = true
            };

            // The range is the arc between both angles, so an arc from -10 to 120 gives 130 and
            // one from 10 to 120 gives 110.
            var range = jointItem.MaxAngle - jointItem.MinAngle;

            // The range is formatted with default double formatting and centred on the gauge.
            var annotations = new AnnotationStyle
            {
                Text = $"Range: {range}",
                Alignment = Alignment.MiddleCenter
            };
            graph.Annotations.Add(annotations);

            return graph;
        }

        /// <summary>
        /// Sway COP graph
        /// The X Axis values interpreted as COP Ap & Ml axis values
        /// The Y Axis values contains COP Ap & Ml axis values
        /// </summary>
        /// <param name="item">Test item</param>
        /// <returns>Graph chart</returns>
        public static Model.Chart.Chart CreateSwayCopChart(TestBase item)
        {
            // FloatingX is set on the X axis here and on the chart itself once data is present.
            var graph = new Model.Chart.Chart(new Axis { FloatingX = true })
            {
                Title = "COP",
                Type = ChartType.FloatingXY
            };

            var data = ReportData.GetCopGraphData(item);
            // Without rows the chart keeps its title and an empty X axis and gets no series.
            if (data.Any())
            {
                // X and Y use the same filter over the same rows, so each CopX stays paired with
                // its CopY; rows of other types are dropped, and plotting Y against X draws the
                // sway path.
                var xData = data.Where(gd => gd is CopRd)
                    .Cast<CopRd>()
                    .Select(cd => cd.CopX)
                    .ToList<double>();
                var yData = data.Where(gd => gd is CopRd)
                    .Cast<CopRd>()
                    .Select(cd => cd.CopY)
                    .ToList<double>();

                graph.XAxis.Values = xData.ToArray();
                var axisY = new Axis
                {
                    Values = yData.ToArray(),
                    Color = Color.OrangeRed,
                    FloatingY = true
                };

                // The chart is frameless with floating axes, and the path is drawn in orange-red.
                graph.FloatingX = true;
                graph.IsFrameless = true;
                graph.YAxles.Add(axisY);
            }

            return graph;
        }

        /// <summary>
        /// The X axis holds only its name; every series brings velocity XValues from CreateFvYaxis,
        /// coloured from the current static colour fields.
        /// </summary>
        public static Model.Chart.Chart CreateFvGraph(List<ITestResult> items)
        {
            var graph = new Model.Chart.Chart(new Axis { Name = "Velocity [m/s]" })
            { Type = ChartType.Line };
            // Rows that are not FvGraphRd are dropped before grouping, so the casts inside
            // CreateFvYaxis succeed; each DataType becomes one series.
            CreateFvYaxis(
                ReportData.GetFvGraphData(items).Where(r => r is FvGraphRd).GroupBy(r => ((FvGraphRd)r).DataType)
                    .ToDictionary(g => g.Key, g => g.ToList<IReportDataContainer>()), graph);
            return graph;
        }

        /// <summary>
        /// Shuttle sprint velocity graph for items
        /// The X Axis values interpreted as Distance [m]
        /// The Y Axis contains velocity over distance throw shuttle sprint line
        /// </summary>
        /// <param name="item">Test item</param>
        /// <returns>Graph chart</returns>
        public static Model.Chart.Chart CreateCodVelocityChart(TestBase item)
        {
            // Rows carry a Distance and a Velocity; both unit labels come from the converters'
            // unit text.
            var data = ReportData.GetCodVelocityData(item);
            var distanceUnit = DistanceConverter.Convert(0, null, "onlyunits",
                null);
            var velUnit = VelocityConverter.Convert(0, null, "onlyunits",
                null);


            var chart = new Model.Chart.Chart(new Axis { Name = $"Distance[{distanceUnit}]", Values = data.Select(c => c.Distance).ToArray() })
                { Title = "Velocity", Type = ChartType.Line };


            // If every velocity is zero the chart keeps its X axis and gets no series.
            if (data.Any(vd => vd.Velocity != 0))
            {
                var velocityAxis = new Axis
                {
                    Name = $"Velocity[{velUnit}]",
                    Values = data.Select(c => c.Velocity).ToArray(),
                    Color = Color.Green,
                    LineStyle = new LineStyle
                    {
                        LineWidth = 0.7F,
                        Smooth = true
                    }
                };
                chart.YAxles.Add(velocityAxis);
            }


            return chart;
        }

        /// <summary>
        /// Sprint contact time graph for sprint test
        /// The X Axis values interpreted as contact index values
        /// The Y Axis values contains contact time values
        /// </summary>
        /// <param name="item">Test item</param>
        /// <returns>Graph chart</returns>
        public static Model.Chart.Chart CreateContactTimeGraph(TestBase item)
        {
            // Returns null unless the provider gives a ContactTimeRd, so callers must handle a
            // null chart.
            var graphData = ReportData.GetDataForContactTimeTest(item);
            Model.Chart.Chart graph = null;
            if (graphData is ContactTimeRd val)
            {
                var data = val;

                // The ContactTimes keys become the X values and its values the bar heights, both
                // read in the collection's enumeration order.
                graph = new Model.Chart.Chart(new Axis { Values = data.ContactTimes.Select(d => (double)d.Key).ToArray() })
                {
                    Title = "Contact time[ms]",
                    Type = ChartType.Bars
                };
                graph.XAxis.TextStyle.IsVisible = false;
                graph.XAxis.TickStyle.FontSize = 6;
                // Contact times are drawn as deep-sky-blue bars with a blue outline.
                var yAxis = new Axis
                {
                    Values = data.ContactTimes.Select(d => d.Value).ToArray(),
                    TickStyle = { FontSize = 6 },
                    LineStyle = new LineStyle
                    {
                        FillColor = Color.DeepSkyBlue,
                        LineColor = Color.Blue,
                        LineWidth = 0.3F
                    }
                };
                graph.YAxles.Add(yAxis);
            }

            return graph;
        }

        /// <summary>
        /// Takes one list of results per group; the provider turns these into FvCoverGraphRd
        /// entries, each with DataPoints and a Legend.
        /// </summary>
        public static Model.Chart.Chart CreateFvCoverGraph(List<List<ITestResult>> items)
        {
            
            var transformedResults = ReportData.GetFvCoverGraphData(items);
            Model.Chart.Chart graph = null;
            // At least two transformed entries are needed; with zero or one the method returns
            // null, and the colours are still reset.
            if (transformedResults.Any() && transformedResults.Count > 1)
            {
                // The X axis stays empty because every series brings its own velocity XValues from
                // CreateFvYaxis; the legend sits on the right edge.
                graph = new Model.Chart.Chart(new Axis())
                {
                    Title = "Force/Velocity",
                    Type = ChartType.Line,
                    LegendStyle = new LegendStyle
                    {
                        Edge = Edge.Right,
                        FontSize = 6,
                        Padding = new PixelPadding(2F)
                    }
                };


                // num indexes the palette, and markerNum picks the marker shape for each entry.
                var num = 0;
                var markerNum = 1;

                foreach (var res in transformedResults.Cast<FvCoverGraphRd>())
                {
                    // Grouping by DataType lets CreateFvYaxis make one series per type for this
                    // entry.
                    var groupedData = res.DataPoints.GroupBy(r => r.DataType).ToDictionary(g => g.Key,
                        g => g.Cast<IReportDataContainer>().ToList());

                    // All three colours take the same palette entry, so force, power and the
                    // result marker of one entry share a colour and entries differ from each
                    // other; num indexes the six-entry ColorList, starting over after the sixth.
                    _fvForceColor = ColorList[num % ColorList.Count];
                    _fvPowerColor = ColorList[num % ColorList.Count];
                    _fvResultColor = ColorList[num % ColorList.Count];

                    // The colour fields set just above are read inside CreateFvYaxis, which is why
                    // they must be set before this call.
                    CreateFvYaxis(groupedData, graph);

                    // CreateFvYaxis marks a Result series with LineWidth 0, and earlier entries'
                    // Result series already have legend text, so this finds the one just added;
                    // Last throws if this entry had no Result group.
                    var lastAxis = graph.YAxles.Last(y =>
                        y.LineStyle.LineWidth == 0 && y.LineStyle.LegendText.IsNullOrEmpty());
                    // Only the marker series gets legend text, so each entry appears once in the
                    // legend.
                    lastAxis.LineStyle.LegendText = res.Legend;
                    lastAxis.LineStyle.MarkerSize = 7;
                    // Shapes step through the odd enum values 1, 3, 5 and so on, so entries differ
                    // by marker shape as well as colour.
                    lastAxis.LineStyle.MarkerShape = (MarkerShape)markerNum;
                    num++;
                    markerNum += 2;
                }
            }

            // Restores the startup colours so a later CreateFvGraph does not use the last entry's
            // colour; this also runs when the graph is null.
            ResetFactory();
            return graph;
        }

        /// <summary>
        /// The current force-velocity colours read by CreateFvYaxis; the static constructor and
        /// ResetFactory set them, and CreateFvCoverGraph overwrites them per entry.
        /// </summary>
        private static Color _fvForceColor;
        private static Color _fvPowerColor;
        private static Color _fvResultColor;


        /// <summary>
        /// Each dictionary entry becomes one series with velocity as XValues and Value as Values;
        /// every container must be an FvGraphRd or the cast throws, and series are added in
        /// dictionary order.
        /// </summary>
        private static void CreateFvYaxis(
            Dictionary<FVGraphDataType, List<IReportDataContainer>> dataGroups,
            Model.Chart.Chart chart)
        {
            foreach (var group in dataGroups)
            {
                var yAxis = new Axis
                {
                    TickStyle = { FontSize = 6 },
                    LineStyle = new LineStyle
                    {
                        LineWidth = 0.7F,
                        Smooth = true
                    },
                    XValues = group.Value.Select(r => ((FvGraphRd)r).Velocity).ToArray(),
                    Values = group.Value.Select(r => ((FvGraphRd)r).Value).ToArray()
                };
                // Force and power share one axis name and so one scale; a key outside the three
                // cases keeps the default name and colour.
                switch (group.Key)
                {


                    case FVGraphDataType.Force:
                        yAxis.Name = "Force[N] & Power[W]";
                        yAxis.Color = _fvForceColor;
                        break;

                    case FVGraphDataType.Power:
                        yAxis.Name = "Force[N] & Power[W]";
                        yAxis.Color = _fvPowerColor;
                        break;


                    // Result points are drawn as markers only: LineWidth 0 hides the line, and
                    // CreateFvCoverGraph relies on that width to find this series; the colour goes
                    // to MarkerColor, not Color.
                    case FVGraphDataType.Result:
                        yAxis.Name = "Force[N] & Power[W]";

                        yAxis.LineStyle.LineWidth = 0F;
                        yAxis.LineStyle.MarkerColor = _fvResultColor;
                        yAxis.LineStyle.MarkerSize = 3F;
                        break;
                }

                chart.YAxles.Add(yAxis);
            }
        }

        /// <summary>
        /// Create the ADA power-velocity graph
        /// </summary>
        /// <param name="item">Item test</param>
        /// <returns>Graph chart</returns>
        public static Model.Chart.Chart CreateAdaPowerVelocityChart(TestBase item)
        {
            // Rows carry Distance, DynaSmoothedVelocity and CalculatedPower; the distance unit is
            // fixed as metres rather than taken from a converter.
            var data = ReportData.GetPowerVelocityGraphData(item);
            var graph = new Model.Chart.Chart(new Axis { Name = "Distance[m]", Values = data.Select(c => c.Distance).ToArray() })
            {
                Type = ChartType.Line,
                LegendStyle = new LegendStyle()
                {
                    Edge = Edge.Right,
                    FontSize = 6F,
                    OutlineWidth = 0.5F,
                    SymbolWidth = 5F,
                    Padding = new PixelPadding(2F)

                }
            };

            // Both axes stay null unless their series is added, so zero alignment runs only when
            // velocity and power both exist.
            Axis velocityAxis = null;
            // An all-zero column is treated as missing, and its series is left out.
            if (data.Any(vd => vd.DynaSmoothedVelocity != 0))
            {
                velocityAxis = new Axis
                {
                    Name = "Velocity[m/s]",
                    Values = data.Select(c => c.DynaSmoothedVelocity).ToArray(),
                    Color = Color.Green,
                    LineStyle = new LineStyle
                    {
                        LineWidth = 0.7F,
                        Smooth = true,
                        LegendText = "Velocity"
                    }
                };
                graph.YAxles.Add(velocityAxis);
            }

            Axis powerAxis = null;
            if (data.Any(vd => vd.CalculatedPower != 0))
            {
                powerAxis = new Axis
                {
                    Name = "Power[W]",

                    Values = data.Select(c => c.CalculatedPower).ToArray(),
                    Color = Color.Red,
                    LineStyle = new LineStyle
                    {
                        LineWidth = 0.7F,
                        Smooth = true,
                        LegendText = "Power"
                    }
                };
                graph.YAxles.Add(powerAxis);
            }

            // Velocity and power have very different scales, so their zero lines are aligned to
            // put both zeros at the same height.
            if (velocityAxis != null && powerAxis != null) AlignAxisZero(velocityAxis, powerAxis);

            return graph;
        }

        /// <summary>
        /// Create power chart with datatable about total power difference
        /// </summary>
        /// <param name="testItem">Test item</param>
        /// <returns>Graph chart</returns>
        public static Model.Chart.Chart CreateAdaPowerChart(TestBase testItem)
        {
            // At least two rows are needed: the row at index 0 gives the acceleration bar and the
            // row at index 1 the deceleration bar, each placed at its own Distance.
            var data = ReportData.GetPowerDataAccDec(testItem);
            var graph = new Model.Chart.Chart(new Axis()
            {
                TickStyle = new AxisTickStyle { LabelIsVisible = false, IsVisible = false }
            })
            { Type = ChartType.Bars };
            // A null power becomes 0.
            var accPowerNum = (double?)data[0].AccPowerPrKgBw ?? 0;


            // Positive values get an explicit plus sign; zero and negative values use
            // invariant-culture ToString, which already carries the minus sign.
            var accPowerText = accPowerNum > 0
                ? $"+{accPowerNum.TruncateDouble(3)}"
                : accPowerNum.TruncateDouble(3).ToString(CultureInfo.InvariantCulture);

            // The bar height is the absolute value, so the bar always rises from zero and the sign
            // shows only in the custom label: -1.5 draws a bar of 1.5 labelled with its negative
            // value.
            var calculatedAccPowerAxis = new Axis
            {
                Name = "Power[W/kg]",
                XValues = new[] { data[0].Distance },
                Values = new[] { Math.Abs(accPowerNum) },
                LineStyle = new LineStyle
                {
                    FillColor = Color.DeepSkyBlue,
                    LineColor = Color.Black,
                    LineWidth = 0.3F,
                    LabelFormat = "0.00",
                    LabelIsVisible = true,
                    LabelFontSize = 8.0f,
                    LabelOffset = 0.5f,
                    CustomLabels = new[] { accPowerText }
                }
            };

            graph.YAxles.Add(calculatedAccPowerAxis);

            // The deceleration row gets the same sign handling, drawn as a red bar.
            var decPowerNum = (double?)data[1].DecPowerPrKgBw ?? 0;

            var decPowerText = decPowerNum > 0
                ? $"+{decPowerNum.TruncateDouble(3)}"
                : decPowerNum.TruncateDouble(3).ToString(CultureInfo.InvariantCulture);

            var calculatedDecPowerAxis = new Axis
            {
                Name = "Power[W/kg]",
                XValues = new[] { data[1].Distance },
                Values = new[] { Math.Abs(decPowerNum) },
                LineStyle = new LineStyle
                {
                    FillColor = Color.Red,
                    LineColor = Color.Black,
                    LineWidth = 0.3F,
                    LabelFormat = "0.00",
                    LabelIsVisible = true,
                    LabelFontSize = 8.0f,
                    LabelOffset = 0.5f,
                    CustomLabels = new[] { decPowerText }
                }
            };

            graph.YAxles.Add(calculatedDecPowerAxis);

            return graph;
        }

        /// <summary>
        /// Shuttle sprint time graph for items
        /// The X Axis values interpreted as Distance [m]
        /// The Y Axis contains interval time for each distance
        /// </summary>
        /// <param name="testItem">Test item</param>
        /// <returns>Graph chart</returns>
        public static Model.Chart.Chart CreateA180TimeChart(TestBase testItem)
        {
            // The Cast requires every row to be a SpeedTestShuttleTableData; any other type throws
            // InvalidCastException.
            List<SpeedTestShuttleTableData> data =
                ReportData.GetShsTimeGraphData(testItem).Cast<SpeedTestShuttleTableData>().ToList();

            var som = testItem.ProtocolStep.Template.SoM;

            // The distance unit follows the template's SoM, as in CreateTgSprintTimeChart.
            var distanceUnit = DistanceConverter.Convert(0, null,
                $"onlyunits|ownSom*{(int)som}",
                null);

            var graph = new Model.Chart.Chart(new Axis { Name = $"Distance[{distanceUnit}]", Values = data.Select(c => c.Distance).ToArray() })
            {
                Title = "Intervals time",
                Type = ChartType.Bars
            };
            // Interval times are drawn as lime-green bars labelled with "0.00", so 1.234 shows as
            // "1.23".
            var timeAxis = new Axis
            {
                Name = "Time[s]",
                Values = data.Select(c => c.IntervalTime).ToArray(),
                LineStyle = new LineStyle
                {
                    FillColor = Color.LimeGreen,
                    LineColor = Color.Black,
                    LineWidth = 0.3F,
                    LabelFormat = "0.00",
                    LabelIsVisible = true,
                    LabelFontSize = 8.0f,
                    LabelOffset = 0.5f
                }
            };
            graph.YAxles.Add(timeAxis);


            return graph;
        }

        /// <summary>
        /// Reset factory static fields to the default value
        /// </summary>
        private static void ResetFactory()
        {
            // These are the same values the static constructor sets, so later charts start from
            // the startup colours again.
            _fvForceColor = Color.LimeGreen;
            _fvPowerColor = Color.Red;
            _fvResultColor = Color.Blue;
        }


        /// <summary>
        /// Aligns the zero grid line of two provided axes by altering their ranges.
        /// </summary>
        /// <param name="firstAxis">The primary axis to be aligned.</param>
        /// <param name="secondAxis">The secondary axis to be aligned with the zero grid line.</param>
        private static void AlignAxisZero(Axis firstAxis, Axis secondAxis)
        {
            // Returns first when it is non-zero; a zero becomes 1, or -1 when second is negative,
            // so multiplying by a ratio still gives a non-zero bound on the side second points to.
            double AlterZeroNumber(double first, double second)
            {
                if (first != 0) return first;
                switch (second < 0)
                {
                    case true:
                        return first = -1;
                    default:
                        return first = 1;
                }
            }

            // Bounds are rounded outward to whole numbers, Ceiling for the max and Floor for the
            // min; Max and Min throw on empty Values, and the caller only passes series with a
            // non-zero value.
            var maxZero = Math.Ceiling(firstAxis.Values.Max());
            var minZero = Math.Floor(firstAxis.Values.Min());

            var maxOne = Math.Ceiling(secondAxis.Values.Max());
            var minOne = Math.Floor(secondAxis.Values.Min());

            // The ratio of positive to negative extent for each axis; when the min is 0 the max
            // itself is used, which avoids dividing by zero.
            var rangeOneZero = minZero == 0 ? maxZero : Math.Abs(maxZero / minZero);
            var rangeTwoZero = minOne == 0 ? maxOne : Math.Abs(maxOne / minOne);

            // The inverse ratio, negative extent over positive; when the max is 0 the min itself
            // is used.
            var rangeOneOne = maxZero == 0 ? minZero : Math.Abs(minZero / maxZero);
            var rangeTwoOne = maxOne == 0 ? minOne : Math.Abs(minOne / maxOne);

            // Both axes start from their rounded bounds, and the switches below widen one bound of
            // one axis.
            firstAxis.TickStyle.Max = maxZero;
            firstAxis.TickStyle.Min = minZero;
            secondAxis.TickStyle.Max = maxOne;
            secondAxis.TickStyle.Min = minOne;

            // The larger positive-to-negative ratio becomes the target, and the other axis's max
            // is set to its own non-zero max times that ratio.
            switch (rangeOneZero > rangeTwoZero)
            {
                case true:
                {
                    secondAxis.TickStyle.Max = AlterZeroNumber(maxOne, maxZero) * rangeOneZero;
                    break;
                }
                case false:
                {
                    firstAxis.TickStyle.Max = AlterZeroNumber(maxZero, maxOne) * rangeTwoZero;
                    break;
                }
            }

            // The same for the min. Example: first 0..8, second -200..1000 give ratios 8 and 5, so
            // second.Max becomes 8000; inverse ratios 0 and 0.2 give first.Min =
            // AlterZeroNumber(0, -200) * 0.2 = -0.2, and zero then sits at 0.2/8.2 and 200/8200 of
            // each axis's height.
            switch (rangeOneOne > rangeTwoOne)
            {
                case true:
                {
                    secondAxis.TickStyle.Min = AlterZeroNumber(minOne, minZero) * rangeOneOne;
                    break;
                }
                case false:
                {
                    firstAxis.TickStyle.Min = AlterZeroNumber(minZero, minOne) * rangeTwoOne;
                    break;
                }
            }
        }

        #endregion
    }
}
