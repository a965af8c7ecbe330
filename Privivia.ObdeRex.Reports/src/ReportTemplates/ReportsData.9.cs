/*
 * Builds the data sources that report templates bind to. Each select method takes a test, a
 * protocol report or a list of results and returns a DataTable, typed list or container whose
 * column or property names the template reads. GetCommonData supplies the shared header row, and
 * the other methods shape one section each for sway, endurance, isometric, jump, running, speed,
 * gait, poling, flexibility and force-velocity results. The protocol methods filter the report's
 * SourceTable by the parameter at report.Index and record on the report which graphs were filled
 * or left empty. Several methods change their inputs by loading data, recalculating results or
 * setting fields on results, and static helpers size, fade or render bitmaps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Controls.Converters;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extentions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services;
using Privivia.ObdeRex.Domain.Services.Calc;
using LiveCharts.Wpf;
using Telerik.Reporting.Drawing;
using Application = System.Windows.Application;
using Image = System.Drawing.Image;
using ITemplate = Privivia.ObdeRex.Domain.Interfaces.Template.ITemplate;
using Point = System.Windows.Point;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    /// <summary>
    /// [DataObject] and the [DataObjectMethod(Select)] attributes expose the class and its methods
    /// as selectable data sources. The class declares no constructor, so callers can create it
    /// through the implicit parameterless one before calling the instance methods.
    /// </summary>
    [DataObject]
    public class ReportsData
    {
        /// <summary>  
        /// Takes the parameter elements of one side from the list, the even positions for the left side
        /// and the odd positions for the right side, and returns them together with their count
        /// </summary>
        /// <param name="leftSide">Determines whether the elements are taken for the left test or right test</param>
        /// <param name="groupParams">Holds the list of test parameter elements</param>
        /// <returns></returns> 
        private static (List<TestParameterObj> groupList, int groupCounter) CompareCurrentAndLastToString(bool leftSide, ref (string tempString, List<TestParameterObj> tempList) groupParams)
        {
            // Only tempList is read. With five elements a, b, c, d, e, the left side gets a, c, e
            // (count 3) and the right side gets b, d (count 2). An empty list gives an empty list
            // and a count of 0 for either side.
            var elementGroupList = new List<TestParameterObj>();
            if (leftSide)
            {
                elementGroupList.AddRange(groupParams.tempList.Where((value, index) => index % 2 == 0).ToList());
            }
            else
            {
                elementGroupList.AddRange(groupParams.tempList.Where((value, index) => index % 2 == 1).ToList());
            }

            return (elementGroupList, elementGroupList.Count);
        }

        /// <summary>
        /// A name and value pair, both held as text. This is the element type that
        /// CompareCurrentAndLastToString splits into left and right sides.
        /// </summary>
        public class TestParameterObj
        {
            public string Parameter { get; set; }

            public string ParameterValue { get; set; }
        }

        /// <summary>
        /// Builds a one-row table holding the person, date and time, template, load and
        /// per-test-type header fields for the report heading. Values that do not apply to the test
        /// keep their defaults: 0 for numbers and an empty string for text.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetCommonData(TestBase test, string organization)
        {
            var dataTable = new DataTable();
      
            var person = test.Person;
            var template = test.ProtocolStep.Template;
            var conditionCode = template.Condition.Code;
            var testTypeId = template.TestType.TestTypeId;
            // The metronome text is built only when MetronomePeriod is present. For example, a
            // period of "1.5" and a hertz value of "0.67" with no reps value give "1.5/0.67".
            var metronome = template.GetProperty("MetronomePeriod");
            var metronomeString = string.Empty;
            if (!string.IsNullOrEmpty(metronome))
            {
                // TryParse uses the current culture and leaves 0 on failure, so an unparsable
                // period prints as "0". Output uses the invariant culture, so the decimal
                // separator is always a dot.
                double.TryParse(metronome, out var metronomeValue);
                metronomeString = metronomeValue.ToString(CultureInfo.InvariantCulture);

                // The hertz and reps-per-minute values are appended only inside the period branch.
                // If the period is missing, they are ignored even when they are set.
                metronome = template.GetProperty("MetronomeHertz");
                if (!string.IsNullOrEmpty(metronome))
                {
                    double.TryParse(metronome, out metronomeValue);
                    metronomeString += "/" + metronomeValue.ToString(CultureInfo.InvariantCulture);
                }

                metronome = template.GetProperty("MetronomeRepsPerMin");
                if (!string.IsNullOrEmpty(metronome))
                {
                    double.TryParse(metronome, out metronomeValue);
                    metronomeString += "/" + metronomeValue.ToString(CultureInfo.InvariantCulture);
                }
            }

            var testType = template.TestType.TestTypeId;
            var testTypeName = template.TestType.Name;
            var condition = template.Condition.Name;
            var conditionShortName = template.Condition.Code;
            var description = template.Description;
            var side = test.TestSide.ToString();
            var comment = test.Comment;
            var taken =test.Taken;
            // The short date and time strings follow the current culture of the machine that
            // builds the report. TestTaken also carries the raw DateTime for templates that format
            // it themselves.
            var takenDate = test.Taken.ToShortDateString();
            var takenTime = test.Taken.ToShortTimeString();
            // If ExecutionTime is missing or not an integer, TryParse leaves testDuration at 0,
            // and the TestDuration column shows 0.
            int.TryParse(template.GetProperty("ExecutionTime"), out var testDuration);
            var isBothTest = template.LoadType == TestLoadType.BothLegs;
            var usedweight = test.UsedWeight;
            var bodyWeight = template.BodyWeightIncluded;
            // Combines the body-weight percentage with the weight it represents. With
            // BodyWeightIncluded 50 and UsedWeight 80, this gives 50% / 40Kg, rounded to one
            // decimal.
            var percString = $"{bodyWeight}% / {Math.Round(usedweight * bodyWeight / 100f, 1)}Kg";

            // Both loads stay 0 for a BothLegs template. For other templates, with ExternalLoad
            // 20, UsedWeight 80, BodyWeightPercentage 10 and BodyWeightIncluded 50, externalLoad
            // is 20 + 8 = 28 and totalLoad is 28 + 40 = 68.
            var externalLoad = 0f;
            var totalLoad = 0d;
            if (!isBothTest)
            {
                externalLoad = test.ExternalLoad + usedweight * template.BodyWeightPercentage / 100;
                totalLoad = externalLoad + usedweight * bodyWeight / 100;
            }

            var numberOfSteps = 0;
            var startMode = String.Empty;
            var totalDistance = String.Empty;
            var totalTime = String.Empty;
            var poleLength = String.Empty;
            var dynaControlMode = String.Empty;
            var pullingLoad = 0;
            var startLoad = String.Empty;
            var maxVelLoad = String.Empty;

            if (test is RunningEconomyTest)
            {
                // The step count is the result count minus about 10% trimmed from each end, the
                // same trim GetRunningGraphData applies. Math.Round rounds halves to even: 25
                // results give 2.5, which rounds to 2, so 25 - 4 = 21. 35 results give 3.5, which
                // rounds to 4, so 35 - 8 = 27.
                var resultCount = test.Results.Count;
                var steps = Math.Round((resultCount * 10) / 100.0, 0);
                numberOfSteps = resultCount - (int)steps * 2;
            }
            else if (test is SpeedTest)
            {
                if (testTypeId == TypeOfTest.SpeedStaticMethods ||
                    testTypeId == TypeOfTest.SpeedDynamicMethods)
                {
                    // Condition codes pick which speed fields are filled. SST and SHS fill start
                    // mode, distance, time and pulling load. RBAS, OBAS, RA1 and OA1 fill final
                    // distance, control mode and load strings. Any other code leaves every speed
                    // field empty.
                    if (conditionCode == "SST" ||
                        conditionCode == "SHS")
                    {
                        int.TryParse(template.GetProperty("TotalDistance"), out var resultTotalDistance);
                       
                        // Unlike the TryParse calls around it, int.Parse throws when StartMode is
                        // missing or not an integer string, so these conditions require the
                        // property to be set.
                        var resultStartMode =
                            (StartModes) int.Parse(template.GetProperty("StartMode"));

                        // Inserts a space wherever a lowercase letter is followed by an uppercase
                        // one. For example, an enum name AbCd becomes "Ab Cd".
                        startMode = Regex.Replace(resultStartMode.ToString(), "([a-z])([A-Z])", "$1 $2");
                        totalDistance = resultTotalDistance.ToString();
                       
                      // Total time is the sum of every result's IntervalTime, formatted with the
                      // invariant culture. It assumes every result in this test is a
                      // SpeedTestResult, because Cast throws on any other type.
                      totalTime = test.Results.Cast<SpeedTestResult>().Sum(t => t.IntervalTime).ToString(CultureInfo.InvariantCulture);
                        var resultPullingLoad = test.GetProperty("PullingLoad");
                        if (!string.IsNullOrEmpty(resultPullingLoad))
                        {
                            // The pulling load is parsed as a float and truncated to a whole
                            // number, so "12.9" becomes 12. A missing or unparsable value leaves
                            // it at 0.
                            float.TryParse(resultPullingLoad, out var load);
                            pullingLoad = (int)load;
                        }
                    }
                    else if (conditionCode == "RBAS" ||
                             conditionCode == "OBAS" ||
                             conditionCode == "RA1" ||
                             conditionCode == "OA1")
                    {
                        if (test.Results.Any())
                        {
                            // Uses the distance of the last result in list order, not the largest
                            // distance, formatted with two decimals in the current culture. With
                            // no results, totalDistance stays empty.
                            totalDistance = test.Results.Cast<SpeedTestResult>().Last().Distance.ToString("0.00");
                        }

                        dynaControlMode = template.DynaVelocityControl ? "Velocity" : "Distance";

                        if (template.DynaSelectableLoad)
                        {
                            var startLoadK = test.GetProperty("StartLoadK");
                            var startLoadP = test.GetProperty("StartLoadP");
                            // The strings are joined without checking the properties, so missing
                            // values give text such as " Kg |  % of BW". The max-velocity load is
                            // added only when velocity control is also on.
                            startLoad = startLoadK + " Kg | " + startLoadP + " % of BW";
                            if (template.DynaVelocityControl)
                            {
                                var maxVelLoadK = test.GetProperty("MaxVelLoadK");
                                var maxVelLoadP = test.GetProperty("MaxVelLoadP");
                                maxVelLoad = maxVelLoadK + " Kg | " + maxVelLoadP + " % of BW";
                            }
                        }
                    }
                }
            }
            else if (test is PolingTest)
            {
                // Takes the pole length of the first result. With no results, the ?. and ??
                // operators leave an empty string.
                poleLength = test.Results.Cast<PolingTestResult>().FirstOrDefault()?.PoleLength.ToString() ?? String.Empty;
            }


            // Rows.Add below fills the columns by position, so any column added, removed or moved
            // here must be matched at the same position in that argument list.
            dataTable.Columns.Add("Logo", typeof(Uri));
            dataTable.Columns.Add("PersonName", typeof(string));
            dataTable.Columns.Add("PersonPid", typeof(string));
            dataTable.Columns.Add("PersonFid", typeof(string));
            dataTable.Columns.Add("PersonAge", typeof(int));
            dataTable.Columns.Add("PersonGender", typeof(string));
            dataTable.Columns.Add("TestTaken", typeof(DateTime));
            dataTable.Columns.Add("TestDate", typeof(string));
            dataTable.Columns.Add("TestTime", typeof(string));
            dataTable.Columns.Add("Metronome", typeof(string));
            dataTable.Columns.Add("Exercise", typeof(string));
            dataTable.Columns.Add("TestTypeId", typeof(int));
            dataTable.Columns.Add("TestType", typeof(string));
            dataTable.Columns.Add("TestCondition", typeof(string));
            dataTable.Columns.Add("TestConditionCode", typeof(string));
            dataTable.Columns.Add("TestDescription", typeof(string));
            dataTable.Columns.Add("Comment", typeof(string));
            dataTable.Columns.Add("Side", typeof(string));
            dataTable.Columns.Add("TestDuration", typeof(int));
            dataTable.Columns.Add("ExternalLoad", typeof(double));
            dataTable.Columns.Add("PercentageLoad", typeof(double));
            dataTable.Columns.Add("PercentageLoadString", typeof(string));
            dataTable.Columns.Add("TotalLoad", typeof(double));
            dataTable.Columns.Add("Organization", typeof(string));
            dataTable.Columns.Add("NumberOfSteps", typeof(string));
            dataTable.Columns.Add("StartMode", typeof(string));
            dataTable.Columns.Add("TotalDistance", typeof(string));
            dataTable.Columns.Add("TotalTime", typeof(string));
            dataTable.Columns.Add("PoleLength", typeof(string));
            dataTable.Columns.Add("DynaControlMode", typeof(string));
            dataTable.Columns.Add("PullingLoad", typeof(int));
            dataTable.Columns.Add("StartLoad", typeof(string));
            dataTable.Columns.Add("MaxVelLoad", typeof(string));
            dataTable.Columns.Add("NoComment", typeof(bool));

            // The logo is a relative pack URI, not an image. The final NoComment flag is true when
            // the comment is null or empty, so the template can hide the comment area.
            dataTable.Rows.Add(new Uri("/Privivia.ObdeRex;component/Images/close.png", UriKind.Relative),
                person.Name,
                person.Pid,
                person.Fid,
                person.Age,
                person.Gender.ToString(),
                taken,
                takenDate,
                takenTime,
                metronomeString,
                template.Name,
                testType,
                testTypeName,
                condition,
                conditionShortName,
                description,
                comment,
                side,
                testDuration,
                externalLoad,
              bodyWeight,
                percString,
                totalLoad,
                organization,
                numberOfSteps,
                startMode,
                totalDistance,
                totalTime,
                poleLength,
                dynaControlMode,
                    pullingLoad,
                    startLoad,
                    maxVelLoad,
                    string.IsNullOrEmpty(comment));

           
            return dataTable;
        }

        /// <summary>
        /// Returns x/y centre-of-pressure pairs for a plot. Unlike GetCopAreaData, this method does
        /// not call test.GetData(), so it reads whatever test.Data already holds. If no matching
        /// data set exists, the table is returned with columns but no rows.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetCopData(TestBase test)
        {
            var dataTable = new DataTable();
         
            dataTable.Columns.Add("CopX-Values", typeof(double));
            dataTable.Columns.Add("CopY-Values", typeof(double));

            // Picks the first data set whose template unit is primary and of type CenterOfBalance,
            // and takes its RawData.
            var data = test.Data
                .FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int)UnitTypes.CenterOfBalance)?.RawData;

            if (data != null)
            {
                // Samples are sorted by element 0, then reduced to elements 0, 6, 7 and 8 in that
                // order. This is the narrower shape passed to GetAreaValues here and in
                // GetMaxScale.
                var results = data.Select(t => t.Value).OrderBy(d => d[0]).ToList()
                    .Select(t => new object[]
                    {
                        t[0],
                        t[6],
                        t[7],
                        t[8]
                    }).ToList();

                // Elements 1 and 2 of each row returned by GetAreaValues become the X and Y
                // columns. Element 0 is not copied.
                var copData = PosturalSwayTest.GetAreaValues(results);
                foreach (var copValues in copData)
                {
                    // Logs every pair through the container-resolved ILogger, so the log grows by
                    // one entry per sample plotted.
                    IoC.Get<ILogger>().InfoFormat("x-cop: {0}  y-cop: {1}", copValues[1], copValues[2]);
                    dataTable.Rows.Add(copValues[1], copValues[2]);
                }
    
            }

            return dataTable;
        }

        /// <summary>
        /// Builds the area-plot points from the same CenterOfBalance data as GetCopData. It loads
        /// the test data itself first and passes the full sample arrays instead of the four-element
        /// projection.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetCopAreaData(TestBase test)
        {    
            var dataTable = new DataTable();
            
            dataTable.Columns.Add("CopAreaX-Values", typeof(double));
            dataTable.Columns.Add("CopAreaY-Values", typeof(double));

            // GetData is called before the lookup so that test.Data is populated when the report
            // calls this method first.
            test.GetData();
            var data = test.Data
                .FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int)UnitTypes.CenterOfBalance);

            if (data != null)
            {
                var areaResults = data.RawData
                    .Select(t =>t.Value).OrderBy(d => d[0]).ToList();
                
                // Drops the first 1000 sorted samples only when there are more than 1000. For 1500
                // samples, GetRange(1000, 500) keeps samples 1000 to 1499. For 800 or exactly 1000
                // samples, all are kept.
                var results = areaResults.Count > 1000 ? areaResults.ToList().GetRange(1000, areaResults.Count - 1000) : areaResults.ToList();

                // The two null arguments and the final true select a different GetAreaValues mode
                // from the one-argument call in GetCopData. As there, elements 1 and 2 of each
                // returned row are plotted.
                var copData = PosturalSwayTest.GetAreaValues(results, null, null, true);
                foreach (var copValues in copData)
                {
                    dataTable.Rows.Add(copValues[1],copValues[2]);
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Outputs one row of summary sway measures per PosturalSwayTestResult. Any other test type
        /// gives the column layout with no rows.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetSway2DData(TestBase test)
        {
            var dataTable = new DataTable();
     
            dataTable.Columns.Add("Area", typeof(double));
            dataTable.Columns.Add("Alignment", typeof(double));
            dataTable.Columns.Add("Path", typeof(double));
            dataTable.Columns.Add("MeanCopDist", typeof(double));
            dataTable.Columns.Add("StdCopDist", typeof(double));
            dataTable.Columns.Add("PathVel", typeof(double));
       
            if (test is PosturalSwayTest posturalSwayTest)
            {
                var results = posturalSwayTest.Results.Cast<PosturalSwayTestResult>().ToList();

                foreach (var result in results)
                {
                    dataTable.Rows.Add(result.Area, result.Alignment, result.PathLength,
                        result.MeanCopDistance, result.StdCopDistance, result.MeanPathVelocity);
                }
            }

            return dataTable;
        }
        
        /// <summary>
        /// Returns the sway results as a typed list for a table. Any test that is not a
        /// PosturalSwayTest gives an empty list.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<PosturalSwayTestResult> GetSwayTableData(TestBase test)
        {     
            var swayTableList = new List<PosturalSwayTestResult>();
            
            if (test is PosturalSwayTest posturalSwayTest)
            {
                swayTableList = posturalSwayTest.Results.Cast<PosturalSwayTestResult>().ToList();
            }

            return swayTableList;
        }

        /// <summary>
        /// Gives a symmetric axis limit for the CoP plot. It is the integer part of the largest
        /// absolute X or Y value, plus 1. When there is no CenterOfBalance data, it falls back to
        /// 10.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static int GetMaxScale(TestBase test)
        {
            const int defaultMax = 10;
            var maxAxis = defaultMax;

            var data = test.Data
                .FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == (int)UnitTypes.CenterOfBalance);

            if (data != null)
            {
                var results = PosturalSwayTest.GetAreaValues(data.RawData
                    .Select(t => t.Value).OrderBy(d => d[0]).ToList()
                    .Select(t => new object[]
                    {
                        t[0],
                        t[6],
                        t[7],
                        t[8]
                    }).ToList()).ToList();

                var maxX = results.Max(t => Math.Abs(t[1]));
                var maxY = results.Max(t => Math.Abs(t[2]));

                // For a maximum |X| of 3.7 and a maximum |Y| of 2.1, maxX is larger, so the result
                // is (int)3.7 + 1 = 4. When the two are equal, the Y branch gives the same value.
                maxAxis = maxX > maxY ? (int)maxX + 1 : (int)maxY +1;
            }
            return maxAxis;
        }

        /// <summary>
        /// Outputs one row per valid repetition, ordered by start time and numbered from 1, so
        /// invalid repetitions leave no gaps in the numbering.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetEnduranceGraphData(TestBase test)
        {
      
            var dataTable = new DataTable();
         
            dataTable.Columns.Add("Repetition", typeof(int));
            dataTable.Columns.Add("Displacement", typeof(double));
            dataTable.Columns.Add("AveragePowerEcon", typeof(double));
            dataTable.Columns.Add("AveragePowerCon", typeof(double));

            var counter = 1;
            foreach (var result in test.Results.Cast<DynamicStrengthTestResult>().Where(t => t.Valid)
                .OrderBy(t => t.Start))
            {
                // The Displacement column gets the concentric displacement. AveragePowerEcon gets
                // the eccentric power average, and AveragePowerCon gets the concentric one.
                dataTable.Rows.Add(counter, 
                    result.ConcentricDisplacement, 
                    result.EccentricPowerAverage, 
                    result.ConcentricPowerAverage);
                counter ++;
            }

            return dataTable;
        }

        /// <summary>
        /// Builds a one-row summary of a dynamic strength test. Other test types still run
        /// CalculateResults but get an empty table.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetEnduranceSummaryData(TestBase test)
        {
            var dataTable = new DataTable();

            dataTable.Columns.Add("NumberOfReps", typeof(int));
            dataTable.Columns.Add("TotalTime", typeof(double));
            dataTable.Columns.Add("MaxDisplacement", typeof(double));
            dataTable.Columns.Add("TotalWork", typeof(double));
            dataTable.Columns.Add("TotalPower", typeof(double));
            dataTable.Columns.Add("Frequency", typeof(double));
            dataTable.Columns.Add("FatigueWs", typeof(string));
            dataTable.Columns.Add("FatigueWrep", typeof(string));

            // Recalculates the aggregate properties on the test before they are read, so the
            // summary reflects the current results.
            test.CalculateResults();

            if (test is DynamicStrengthTest dynamicStrengthTest)
            {
                // Each fatigue cell joins an absolute rate and a percentage rate in one string,
                // both rounded to one decimal. For example, 12.34 and 1.26 give "12.3 W/s"
                // followed by the spacing and "1.3 %/s".
                var wsString =
                    $"{Math.Round(dynamicStrengthTest.FatigueWs, 1)} W/s           {Math.Round(dynamicStrengthTest.FatiguePs, 1)} %/s";
                var wrepString =
                    $"{Math.Round(dynamicStrengthTest.FatigueWRep, 1)} W/Rep       {Math.Round(dynamicStrengthTest.FatiguePRep, 1)} %/Rep";
                
                var result = dynamicStrengthTest;
                dataTable.Rows.Add(result.NumberOfReps,
                    Math.Round(result.TotalTime,2),
                    Math.Round(result.MaxDisplacement, 1),
                    Math.Round(result.TotalWork, 0),
                    Math.Round(result.TotalPower, 1),
                    Math.Round(result.Frequency, 2),
                    wsString,
                    wrepString);
            }

            return dataTable;
        }

        /// <summary>
        /// testSide arrives as an int and is cast to TestSide. The test arrives as object and must
        /// be a DynamicStrengthTest, otherwise the cast throws. Results are filtered by side before
        /// being cast to DynamicStrengthTestResult.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<DynamicStrengthTestResult> GetDstTableData(int testSide, object test)
        {
            var side = (TestSide)testSide;
            var params1 = (DynamicStrengthTest)test;
            var dilmans = params1.Results.Where(t => t.Side == side).Cast<DynamicStrengthTestResult>();

            var list = new List<DynamicStrengthTestResult>(dilmans.ToList());

            return list;
        }

        /// <summary>
        /// A null array gives an empty list. Every element must be an IsometricStrengthTestResult
        /// for Cast to succeed.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<IsometricStrengthTestResult> GetIsoTestTableData(object[] results)
        {
            var list = new List<IsometricStrengthTestResult>();
            if (results != null)
            {
                list.AddRange(results.Cast<IsometricStrengthTestResult>());
            }

            return list;
        }

        /// <summary>
        /// Merges the samples of each isometric result into one time series keyed by seconds since
        /// that result's TimestampOffset. Left, right and both-sides values that fall at the same
        /// computed time share one IsoTestDataContainer, so a chart can draw them as aligned
        /// series.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<ReportObjects.IsoTestDataContainer> GetIsoTestGraphData(TestBase test, object[] results)
        {
            var combined = false;

            var dataContainer = new Dictionary<float, ReportObjects.IsoTestDataContainer>();


            // Data counts as combined when the template lists any primary combined unit type. The
            // source data set is then chosen per side from MultiTestData entries instead of taking
            // the first data set.
            if (test.ProtocolStep.Template.CombinedUnitTypes != null &&
                test.ProtocolStep.Template.CombinedUnitTypes.Any(t => t.IsPrimary))
            {
                combined = true;
            }

            // Loads the test's data before test.Data is read for each result.
            test.GetData();

            var resultCollection = new List<IsometricStrengthTestResult>();
            if (results != null)
            {
                resultCollection.AddRange(results.Cast<IsometricStrengthTestResult>());
            }

            foreach (var result in resultCollection)
            {
                var start = result.Start;
                var end = result.End;


                // In the combined case, the data set must have no TemplateUnit, a primary
                // CombinedTemplateUnit and the same side as the result. A result with no matching
                // data set is skipped.
                var primaryData =
                    !combined
                        ? test.Data.FirstOrDefault()
                        : test.Data.FirstOrDefault(t => t.TemplateUnit == null &&
                                                        ((MultiTestData)t).CombinedTemplateUnit.IsPrimary &&
                                                        ((MultiTestData)t).CombinedTemplateUnit.Side == result.Side);

                if (primaryData == null)
                {
                    continue;
                }



                // Combined data sets have no TemplateUnit, so their unit type falls to 0. That
                // value selects the combined branch of the switch below.
                var unitTypeId = primaryData.TemplateUnit?.UnitTypeMseId ?? 0;

                var offset = result.TimestampOffset;
                // Keeps only samples whose key lies between the result's Start and End, with both
                // ends included, ordered by key. Their values are the sample arrays read below.
                var samples =
                    primaryData.RawData.Where(t => t.Key >= start && t.Key <= end).OrderBy(t => t.Key)
                        .Select(t => t.Value)
                        .ToList();

                switch (unitTypeId)
                {

                    // Because these switches sit inside the foreach, continue skips to the next
                    // result when the range holds no samples. Unit types that match no case add
                    // nothing.
                    case (int)UnitTypes.CenterOfBalance:
                        if (!samples.Any())
                            continue;

                        switch (result.Side)
                        {
                            case TestSide.Both:
                                foreach (var item in samples)
                                {
                                    // Time is the sample's element 0 minus the result's offset, in
                                    // seconds. For example, 12500 with offset 10000 gives 2.5.
                                    var time = ((int)item[0] - offset) / 1000f;
                                    var loadBoth = (float)item[9];

                                    // Containers are found by a linear scan for an exactly equal
                                    // float key. When IsDefault() reports no entry, a new
                                    // container is added. Otherwise only this side's field is
                                    // overwritten, so a later sample at the same time replaces the
                                    // earlier value.
                                    var loadBothContainer = dataContainer.FirstOrDefault(t => t.Key == time);
                                    if (loadBothContainer.IsDefault())
                                    {
                                        dataContainer.Add(time, new ReportObjects.IsoTestDataContainer { Time = time, BothData = loadBoth });
                                    }
                                    else
                                    {
                                        loadBothContainer.Value.BothData = loadBoth;

                                    }
                                }

                                break;
                            case TestSide.Left:
                                foreach (var item in samples)
                                {
                                    var time = ((int)item[0] - offset) / 1000f;
                                    var loadLeft = (float)item[9];

                                    var loadLeftContainer = dataContainer.FirstOrDefault(t => t.Key == time);
                                    if (loadLeftContainer.IsDefault())
                                    {
                                        dataContainer.Add(time, new ReportObjects.IsoTestDataContainer { Time = time, LeftData = loadLeft });
                                    }
                                    else
                                    {
                                        loadLeftContainer.Value.LeftData = loadLeft;
                                    }
                                }

                                break;
                            case TestSide.Right:
                                foreach (var item in samples)
                                {
                                    var time = ((float)(int)item[0] - (float)offset) / 1000f;
                                    var loadRight = (float)item[9];
                                    var loadRightContainer = dataContainer.FirstOrDefault(t => t.Key == time);
                                    if (loadRightContainer.IsDefault())
                                    {
                                        dataContainer.Add(time, new ReportObjects.IsoTestDataContainer { Time = time, RightData = loadRight });
                                    }
                                    else
                                    {
                                        loadRightContainer.Value.RightData = loadRight;
                                    }
                                }

                                break;
                        }

                        break;
                    // combined data has no template unit
                    case 0:
                        if (!samples.Any())
                            continue;

                        var test1 = primaryData as MultiTestData;
                        // Picks which element of a combined sample holds the value: 1 for combined
                        // unit type 1, 2 for type 2, and 0 for any other type.
                        var forceProperty = 0;
                        if (test1.CombinedTemplateUnit.CombinedUnitTypeId == 1)
                        {
                            forceProperty = 1;
                        }
                        else if (test1.CombinedTemplateUnit.CombinedUnitTypeId == 2)
                        {
                            forceProperty = 2;
                        }

                        switch (result.Side)
                        {
                            case TestSide.Both:
                                foreach (var item in samples)
                                {
                                    var time = ((float)(int)item[0] - offset) / 1000f;
                                    var loadBoth = (float)(object)item[forceProperty];

                                    var loadBothContainer = dataContainer.FirstOrDefault(t => t.Key == time);
                                    if (loadBothContainer.IsDefault())
                                    {
                                        dataContainer.Add(time, new ReportObjects.IsoTestDataContainer { Time = time, BothData = loadBoth });
                                    }
                                    else
                                    {
                                        loadBothContainer.Value.BothData = loadBoth;
                                    }
                                }

                                break;
                            case TestSide.Left:
                                foreach (var item in samples)
                                {
                                    var time = ((float)(int)item[0] - offset) / 1000f;
                                    var loadLeft = (float)(object)item[forceProperty];

                                    var loadLeftContainer = dataContainer.FirstOrDefault(t => t.Key == time);
                                    if (loadLeftContainer.IsDefault())
                                    {
                                        dataContainer.Add(time, new ReportObjects.IsoTestDataContainer { Time = time, LeftData = loadLeft });
                                    }
                                    else
                                    {
                                        loadLeftContainer.Value.LeftData = loadLeft;
                                    }
                                }

                                break;
                            case TestSide.Right:
                                foreach (var item in samples)
                                {
                                    var time = ((float)(int)item[0] - offset) / 1000f;
                                    var loadRight = (float)(object)item[forceProperty];

                                    var loadRightContainer = dataContainer.FirstOrDefault(t => t.Key == time);
                                    if (loadRightContainer.IsDefault())
                                    {
                                        dataContainer.Add(time, new ReportObjects.IsoTestDataContainer { Time = time, RightData = loadRight });
                                    }
                                    else
                                    {
                                        loadRightContainer.Value.RightData = loadRight;
                                    }
                                }

                                break;
                        }

                        break;
                    // Both recorder unit types read the value from element 1 of each sample.
                    // Otherwise they follow the same side handling and time keys as the cases
                    // above.
                    case (int)UnitTypes.MseRecorderBand:
                    case (int)UnitTypes.MseRecorderFoot:
                        if (!samples.Any())
                            continue;

                        switch (result.Side)
                        {
                            case TestSide.Both:
                                foreach (var item in samples)
                                {
                                    var time = ((int)item[0] - offset) / 1000f;
                                    var loadBoth = (float)item[1];

                                    var loadBothContainer = dataContainer.FirstOrDefault(t => t.Key == time);
                                    if (loadBothContainer.IsDefault())
                                    {
                                        dataContainer.Add(time, new ReportObjects.IsoTestDataContainer { Time = time, BothData = loadBoth });
                                    }
                                    else
                                    {
                                        loadBothContainer.Value.BothData = loadBoth;

                                    }
                                }

                                break;
                            case TestSide.Left:
                                foreach (var item in samples)
                                {
                                    var time = ((int)item[0] - offset) / 1000f;
                                    var loadLeft = (float)item[1];

                                    var loadLeftContainer = dataContainer.FirstOrDefault(t => t.Key == time);
                                    if (loadLeftContainer.IsDefault())
                                    {
                                        dataContainer.Add(time, new ReportObjects.IsoTestDataContainer { Time = time, LeftData = loadLeft });
                                    }
                                    else
                                    {
                                        loadLeftContainer.Value.LeftData = loadLeft;
                                    }
                                }

                                break;
                            case TestSide.Right:
                                foreach (var item in samples)
                                {
                                    var time = (float)((int)item[0] - offset) / 1000f;
                                    var loadRight = (float)item[1];
                                    var loadRightContainer = dataContainer.FirstOrDefault(t => t.Key == time);
                                    if (loadRightContainer.IsDefault())
                                    {
                                        dataContainer.Add(time, new ReportObjects.IsoTestDataContainer { Time = time, RightData = loadRight });
                                    }
                                    else
                                    {
                                        loadRightContainer.Value.RightData = loadRight;
                                    }
                                }

                                break;
                        }

                        break;
                }
            }

            // Returns the containers as the dictionary enumerates them. They are not sorted by
            // time here, and sides without data keep their default values.
            return dataContainer.Select(t => t.Value).ToList();
        }

        /// <summary>
        /// Outputs one row per valid jump, ordered by start and numbered from 1. The AveragePower
        /// column gets the power per kg of body weight.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetHoppingGraphData(TestBase test)
        {
            var dataTable = new DataTable();
        
            dataTable.Columns.Add("Repetition", typeof(int));
            dataTable.Columns.Add("JumpHeight", typeof(double));
            dataTable.Columns.Add("ContactTime", typeof(double));
            dataTable.Columns.Add("AveragePower", typeof(double));

            var counter = 1;
            foreach (var result in test.Results.Cast<JumpTestResult>().Where(t => t.Valid)
                .OrderBy(t => t.Start))
            {
                dataTable.Rows.Add(counter,
                    result.Height,
                    result.ContactTime,
                    result.PowerPerKgBw);

                counter ++;
            }

            return dataTable;
        }

        /// <summary>
        /// Builds a one-row jump summary after recalculating the test. Any test that is not a
        /// JumpTest gives an empty table.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetHoppingSummaryData(TestBase test)
        {
            var dataTable = new DataTable();
         
            dataTable.Columns.Add("NumberOfJumps", typeof(int));
            dataTable.Columns.Add("TotalTime", typeof(double));
            dataTable.Columns.Add("JumpRatio", typeof(double));
            dataTable.Columns.Add("Frequency", typeof(double));
            dataTable.Columns.Add("FatigueTc", typeof(double));
            dataTable.Columns.Add("FatigueHcg", typeof(double));
            dataTable.Columns.Add("Stiffness", typeof(double));
            dataTable.Columns.Add("Rsi", typeof(double));

            test.CalculateResults();

            if (test is JumpTest jumpTest)
            {
                // Stiffness is averaged over every result, valid or not, unlike the valid-only
                // rows in GetHoppingGraphData. Average needs at least one result.
                var stiffness =jumpTest.Results.Cast<JumpTestResult>().Average(t => t.Stiffness);
                // Values are rounded to two decimals, except the average RSI, which is rounded to
                // a whole number.
                dataTable.Rows.Add(jumpTest.NumberOfJumps,
                    Math.Round(jumpTest.TotalTime, 2),
                    Math.Round(jumpTest.JumpCoefficient, 2),
                    Math.Round(jumpTest.Frequency, 2),
                    Math.Round(jumpTest.FatigueContactTimePs, 2),
                    Math.Round(jumpTest.FatigueJumpHeightPs, 2),
                    Math.Round(stiffness, 2),
                    Math.Round(jumpTest.AverageRsi, 0));
            }

            return dataTable;
        }

        /// <summary>
        /// Returns one side's jumps and fills in missing Taken times by changing the result objects
        /// themselves. The int side is cast to TestSide, and the object must be a JumpTest.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<JumpTestResult> GetJumpTableData(int testSide, object test)
        {
            var side = (TestSide)testSide;
            var params1 = (JumpTest)test;
            // The list is sorted by Taken before missing times are filled. Jumps still holding
            // DateTime.MinValue therefore stay at the front, in their original order.
            var testList = params1.Results.Where(t => t.Side == side).Cast<JumpTestResult>()
                .OrderBy(t => t.Taken).ToList();

            // The reference timestamp is the earliest Start across both sides, not only the
            // requested side. First needs the test to have at least one result.
            var firstTimestamp = params1.Results.Cast<JumpTestResult>().OrderBy(t => t.Start).First().Start;
          
            foreach (var item in testList)
            {
                var taken = item.Taken;

                //If true there are no timestamp correlating to the jump test from the server so it is calculated based on the first timestamp.
                if(taken == DateTime.MinValue) 
                {
                    // For a test taken at 10:00:00.000, a first Start of 5000 and this jump's
                    // Start of 7500, Taken becomes 10:00:02.500.
                    item.Taken = params1.Taken.AddMilliseconds(item.Start - firstTimestamp);
                }
            }

            var list = new List<JumpTestResult>(testList);
            return list;
        }

        /// <summary>
        /// Wraps the test in a RunningEconomyDataObject, which computes the table values.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public RunningEconomyDataObject GetTableData(TestBase test)
        {
            return new RunningEconomyDataObject(test);
        }

        /// <summary>
        /// Outputs per-stride velocity after trimming about 10% of strides from each end. The same
        /// rounding is used for the step count in GetCommonData.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetRunningGraphData(TestBase test)
        {
            var table = new DataTable();
            table.Columns.Add("StrideNumber", typeof(int));
            table.Columns.Add("Velocity", typeof(double));
            table.Columns.Add("VelocityAvg", typeof(double));
            table.Columns.Add("VelocityStd", typeof(double));

            var data = new RunningEconomyDataObject(test);

            var results = test.Results.Cast<RunningEconomyTestResult>().OrderBy(t => t.Stride).ToList();

            // With 25 results, Math.Round(2.5) rounds half to even and gives 2, so two strides are
            // removed from each end, leaving 21 rows. With 15 results, Math.Round(1.5) gives 2,
            // leaving 11.
            var steps = Math.Round((test.Results.Count * 10) / 100.0, 0);

            for (var i = 0; i < steps; i++)
            { 
                results.RemoveAt(0);
                results.RemoveAt(results.Count - 1);
            }

            var counter = 1;
            foreach (var item in results)
            {
                // Only the first row carries the overall average and standard deviation,
                // presumably so a chart can read them once. Later rows put 0 in those columns.
                if (counter == 1)
                {
                    table.Rows.Add(counter,item.Velocity,  data.VelocityTotAvg, data.VelocityTotStd);
                }
                else
                {
                    table.Rows.Add(counter,item.Velocity, 0, 0);
                }
                counter++;
            }

            return table;
        }

        //SST
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<SpeedTestResult> GetSstTableData(TestBase test)
        {
            // Lists the basic speed results. A null test gives an empty list, and Cast needs every
            // result to be a SpeedTestResult.
            var result = new List<SpeedTestResult>();
            if (test != null)
            {
                result = new List<SpeedTestResult>(test.Results.Cast<SpeedTestResult>().Where(r => r.Basic).ToList());
            }

            return result;
        }

        /// <summary>
        /// Only a SpeedTest is passed to the generator. Any other test gets a new, empty
        /// SpeedTestDataContainer.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public ReportObjects.SpeedTestDataContainer GetFvTableData(TestBase test)
        {
            var result = new ReportObjects.SpeedTestDataContainer();
            if (test is SpeedTest)
            {
                var dataProcessor = new ReportObjects.SpeedTestDataGenerator(test as SpeedTest);
                result =dataProcessor.GenerateFvTableData();
            }

            return result;
        }
        
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<SpeedTestResult> GetAnalysisTableData(TestBase test)
        {
            // The analysis table lists results that are not basic and are marked Selected. A null
            // test gives an empty list.
            var result = new List<SpeedTestResult>();
            if (test != null)
            {
                result = new List<SpeedTestResult>(test.Results.Cast<SpeedTestResult>().Where(r => !r.Basic  && r.Selected).ToList());
            }

            return result;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public ReportObjects.SpeedTestDataContainer GetAnalysisAvgTableData(TestBase test)
        {
            // The `as` cast passes null to the generator when the test is not a SpeedTest. The
            // generator gets no type check here, unlike in GetFvTableData.
            var dataProcessor = new ReportObjects.SpeedTestDataGenerator(test as SpeedTest);
            return dataProcessor.GenerateAnalysisAvgData();
        }

        //SST   
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<ReportObjects.SpeedTestDataContainer> GetVelocityGraphData(TestBase test)
        {
            // Each graph method creates its own generator from the test, so no generated state is
            // shared between the velocity, resistance, time, force-velocity and power series.
            var dataProcessor = new ReportObjects.SpeedTestDataGenerator(test as SpeedTest);
            return dataProcessor.GenerateVelocityData();
        }
        
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<ReportObjects.SpeedTestDataContainer> GetResistanceGraphData(TestBase test)
        {
            var dataProcessor = new ReportObjects.SpeedTestDataGenerator(test as SpeedTest);
            return dataProcessor.GenerateResistanceData();
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<ReportObjects.SpeedTestDataContainer> GetTimeGraphData(TestBase test)
        {
            var dataProcessor = new ReportObjects.SpeedTestDataGenerator(test as SpeedTest);
            return dataProcessor.GenerateTimeData();
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<ReportObjects.SpeedTestDataContainer> GetFvGraphData(TestBase test)
        {
            var dataProcessor = new ReportObjects.SpeedTestDataGenerator(test as SpeedTest);
            return dataProcessor.GenerateFvData();
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<ReportObjects.SpeedTestDataContainer> GetPowerGraphData(TestBase test)
        {
            var dataProcessor = new ReportObjects.SpeedTestDataGenerator(test as SpeedTest);
            return dataProcessor.GeneratePowerData();
        }
        
        /// <summary>
        /// Returns the minimum and maximum RunTime as [min, max], for example to set an axis range.
        /// Any test that is not a SpeedTest gets [0, 0]. Min and Max need at least one result.
        /// </summary>
        public static double[] GetMinMaxValueY(TestBase test)
        {
            var retVal = new double[2];

            if (!(test is SpeedTest speedTest))
            {
                return retVal;
            }

            retVal[0] = speedTest.Results.Cast<SpeedTestResult>().Min(t => t.RunTime);
            retVal[1] = speedTest.Results.Cast<SpeedTestResult>().Max(t => t.RunTime);

            return retVal;
        }

        /// <summary>
        /// Builds the shuttle table through a new generator. GetShsVelocityGraphData below returns
        /// the same data for the graph.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<ReportObjects.SpeedTestShuttleTableData> GetShsTableData(TestBase test)
        {
            var dataProcessor =
                new ReportObjects.SpeedTestShuttleTableDataGenerator(test as SpeedTest);
            return dataProcessor.GenerateTableData();
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<ReportObjects.SpeedTestShuttleTableData> GetShsVelocityGraphData(TestBase test)
        {
            var dataProcessor =
                new ReportObjects.SpeedTestShuttleTableDataGenerator(test as SpeedTest);
            return dataProcessor.GenerateTableData();
        }

        /// <summary>
        /// Returns the first result when it is a GaitPhasesTestResult. It returns null when there
        /// are no results or the first result is another type.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public GaitPhasesTestResult GetGaitPhasesResult(TestBase test)
        {
            if (test.Results.Any())
            {
                return test.Results[0] as GaitPhasesTestResult;
            }

            return null;
        }

        /// <summary>
        /// Pairs gait cycles into rows, with the first left and the first right cycle of each pair
        /// sharing one row. The test must be a GaitPhasesTest, otherwise the cast throws.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetGaitPhasesList(TestBase test)
        {
            var dataTable = new DataTable();
           
            var allGaitCycles = ((GaitPhasesTest)test).GetAllGaitCycles();
            var doneLeft = false;
            var doneRight = false;
            DataRow currentRow = null;

            dataTable.Columns.Add("LoadResponseLeft", typeof(double));
            dataTable.Columns.Add("FlatFootLeft", typeof(double));
            dataTable.Columns.Add("PreSwingLeft", typeof(double));
            dataTable.Columns.Add("SwingLeft", typeof(double));
            dataTable.Columns.Add("LoadResponseRight", typeof(double));
            dataTable.Columns.Add("FlatFootRight", typeof(double));
            dataTable.Columns.Add("PreSwingRight", typeof(double));
            dataTable.Columns.Add("SwingRight", typeof(double));


            // A new row starts only when neither side is pending, and extra cycles of a side that
            // is already filled are ignored. For the sequence L, L, R, one row is made from the
            // first L and the R. A final unpaired cycle is never added.
            foreach (var testSide in allGaitCycles)
            {
                var side = testSide.Side;
                if (!doneLeft && !doneRight)
                {
                    currentRow = dataTable.NewRow();
                }

                if (side == TestSide.Left && !doneLeft)
                {
                    currentRow["LoadResponseLeft"] = testSide.LoadResponse;
                    currentRow["FlatFootLeft"] = testSide.FlatFoot;
                    currentRow["PreSwingLeft"] = testSide.PreSwing;
                    currentRow["SwingLeft"] = testSide.Swing;
                    doneLeft = true;
                }

                if (side == TestSide.Right && !doneRight)
                {
                    currentRow["LoadResponseRight"] = testSide.LoadResponse;
                    currentRow["FlatFootRight"] = testSide.FlatFoot;
                    currentRow["PreSwingRight"] = testSide.PreSwing;
                    currentRow["SwingRight"] = testSide.Swing;
                    doneRight = true;
                }

                if (doneLeft && doneRight)
                {
                    dataTable.Rows.Add(currentRow);
                    doneLeft = false;
                    doneRight = false;
                }
            }

            return dataTable;
        }

        
        
        /// <summary>
        /// Lists every report parameter name with all '*' characters removed, so "Abc*" becomes
        /// "Abc".
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetProtocolTestData(ProtocolTestReport report)
        {
            var dataTable = new DataTable();

            dataTable.Columns.Add("ParameterName", typeof(string));

            foreach (var param in report.ParametersList)
            {
                dataTable.Rows.Add(param.Replace("*", ""));
            }


            return dataTable;
        }

        /// <summary>
        /// Outputs the both-sides values over time for the parameter at report.Index. Rows whose
        /// Both cell is DBNull are skipped.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetBothTableData(ProtocolTestReport report)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("Index", typeof(int));
            dataTable.Columns.Add("BothTime", typeof(DateTime));
            dataTable.Columns.Add("BothValue", typeof(double));

            var index = report.Index;

            var param = report.ParametersList[index];

            // The filter uses the text before the first '*' and doubles single quotes so the
            // DataTable.Select expression stays valid. For example, a'b becomes 'a''b'.
            var filter = string.Format("VariableString = '{0}'", param.Split('*')[0].Replace("'", "''"));

            foreach (var t in report.SourceTable.Select(filter))
            {
                if (t["Both"] == DBNull.Value)
                    continue;

                dataTable.Rows.Add(t["TestNumber"], t["BothTime"], t["Both"]);
            }

            // Marks graph 1 as built and records in EmptyGraphsCollection under key 1 whether it
            // has no rows. The other three graph methods use keys 2, 3 and 4.
            report.Graph1Updated = true;
            report.EmptyGraphsCollection.Add(1, dataTable.Rows.Count <= 0);

            return dataTable;
        }

        /// <summary>
        /// Expresses each both-sides value as a percentage of the first one, using GetProgress.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetBothProgressTableData(ProtocolTestReport report)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("Index", typeof(int));
            dataTable.Columns.Add("BothProgressValue", typeof(double));

            var index = report.Index;

            var param = report.ParametersList[index];

            var filter = string.Format("VariableString = '{0}'", param.Split('*')[0].Replace("'", "''"));

            var tempTable = report.SourceTable.Select(filter).Where(t => t["Both"] != DBNull.Value).ToArray();

            // For the values 50, 60 and 45, the rows are (1, 100), (2, 120) and (3, 90). A single
            // value breaks at i = 0 before any row is added, so the table stays empty.
            for (var i = 0; i < tempTable.Length; i++)
            {
                if (i == tempTable.Length - 1)
                    break;

                if (i == 0)
                {
                    dataTable.Rows.Add(i + 1, 100);
                }

                // A baseline of 0 makes every later point 100, because GetProgress returns 100 for
                // a zero original.
                var baseline = (double)tempTable[0]["Both"];
                var newNumber = (double)tempTable[i + 1]["Both"];

                var value = GetProgress(baseline, newNumber, false);

                dataTable.Rows.Add(i + 2, value);
            }

            report.Graph2Updated = true;
            report.EmptyGraphsCollection.Add(2, dataTable.Rows.Count <= 0);

            return dataTable;
        }

        /// <summary>
        /// Outputs right and left values over time for the parameter at report.Index. A row is kept
        /// when either side has a value, and the missing side's cells stay DBNull.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetRightLeftTableData(ProtocolTestReport report)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("Index", typeof(int));
            dataTable.Columns.Add("RightTime", typeof(DateTime));
            dataTable.Columns.Add("RightValue", typeof(double));
            dataTable.Columns.Add("LeftTime", typeof(DateTime));
            dataTable.Columns.Add("LeftValue", typeof(double));

            var index = report.Index;

            var param = report.ParametersList[index];

            var filter = string.Format("VariableString = '{0}'", param.Split('*')[0].Replace("'", "''"));

            foreach (var t in report.SourceTable.Select(filter))
            {
                var row = dataTable.NewRow();

                if(t["Left"] == DBNull.Value && t["Right"] == DBNull.Value)
                    continue;

                row["Index"] = t["TestNumber"];
                row["LeftTime"] = t["LeftTime"];
                row["LeftValue"] = t["Left"];
                row["RightTime"] = t["RightTime"];
                row["RightValue"] = t["Right"];

               dataTable.Rows.Add(row);
            }

            report.Graph3Updated = true;
            report.EmptyGraphsCollection.Add(3, dataTable.Rows.Count <= 0);

            return dataTable;
        }

        /// <summary>
        /// Builds right and left progress and their percentage difference on one shared index,
        /// leaving cells empty where a side has no value.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetRightLeftProgressTableData(ProtocolTestReport report)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("Index", typeof(double));
            dataTable.Columns.Add("RightProgressValue", typeof(double));
            dataTable.Columns.Add("LeftProgressValue", typeof(double));
            dataTable.Columns.Add("RlDifferenceValue", typeof(double));

            var index = report.Index;

            var param = report.ParametersList[index];

            var filter = string.Format("VariableString = '{0}'", param.Split('*')[0].Replace("'", "''"));

            var tempTable = report.SourceTable.Select(filter);

            var rightValues = new List<KeyValuePair<int, double>>();
            var leftValues = new List<KeyValuePair<int, double>>();

            var leftRightDifferenceDictionary = new Dictionary<int, double>();
            var indecies = new List<int>();

            // The counter numbers only source rows that have at least one side value. Rows with
            // neither are skipped without using up an index.
            var counter = 1;
            for (var i = 0; i < tempTable.Length; i++)
            {
                var right = tempTable[i]["Right"];
                var left = tempTable[i]["Left"];

                var increaseCounter = false;
                if (right != DBNull.Value)
                {
                    rightValues.Add(new KeyValuePair<int, double>(counter, (double)right));
                    increaseCounter = true;
                }

                if (left != DBNull.Value)
                {
                    leftValues.Add(new KeyValuePair<int, double>(counter, (double)left));
                    increaseCounter = true;
                }

                if (right != DBNull.Value && left != DBNull.Value)
                {
                    // The difference is |(left - right) / right * 100|. For right 50 and left 40,
                    // the result is 20. It is recorded only when both sides are present.
                    leftRightDifferenceDictionary.Add(counter, Math.Abs(GetProgress((double)right, (double)left, true)));
                    indecies.Add(counter);
                    increaseCounter = true;
                }

                if (increaseCounter)
                    counter++;
            }

            var rightProgressDictionary = new Dictionary<int, double>();
            var leftProgressDictionary= new Dictionary<int, double>();

            // Each side's progress is relative to that side's first value, and the first value
            // gets 100. A side with a single value gets no progress entries, because the loop body
            // never runs.
            for (var i = 0; i < rightValues.Count - 1; i++)
            {
                if (i == rightValues.Count - 1)
                    break;

                if (i == 0)
                {
                    rightProgressDictionary.Add(rightValues[i].Key, 100);
                    if(!indecies.Contains(rightValues[i].Key))
                        indecies.Add(rightValues[i].Key);
                }

                var newProgress = GetProgress(rightValues[0].Value, rightValues[i + 1].Value, false);

                rightProgressDictionary.Add(rightValues[i + 1].Key, newProgress);

                if (!indecies.Contains(rightValues[i + 1].Key))
                    indecies.Add(rightValues[i + 1].Key);
            }

            for (var i = 0; i < leftValues.Count - 1; i++)
            {
                if (i == leftValues.Count - 1)
                    break;

                if (i == 0)
                {
                    leftProgressDictionary.Add(leftValues[i].Key, 100);
                    if (!indecies.Contains(leftValues[i].Key))
                        indecies.Add(leftValues[i].Key);
                }

                var newProgress = GetProgress(leftValues[0].Value, leftValues[i + 1].Value, false);

                leftProgressDictionary.Add(leftValues[i + 1].Key, newProgress);

                if (!indecies.Contains(leftValues[i + 1].Key))
                    indecies.Add(leftValues[i + 1].Key);
            }

            // Example: source rows (R50, L40), (L44), (R55) give indices 1, 2 and 3. Row 1 holds R
            // 100, L 100 and difference 20. Row 2 holds L 110, and row 3 holds R 110.
            foreach (var i in indecies.OrderBy(t => t).ToList())
            {
                var newValues = dataTable.NewRow();
                newValues["Index"] = i;

                if (rightProgressDictionary.TryGetValue(i, out var rightValue))
                    newValues["RightProgressValue"] = rightValue;
                if (leftProgressDictionary.TryGetValue(i, out var leftValue))
                    newValues["LeftProgressValue"] = leftValue;
                
                if (leftRightDifferenceDictionary.TryGetValue(i, out var lrDifferenceValue))
                    newValues["RlDifferenceValue"] = lrDifferenceValue;

                dataTable.Rows.Add(newValues);
            }

            report.Graph4Updated = true;
            report.EmptyGraphsCollection.Add(4, dataTable.Rows.Count <= 0);

            return dataTable;
        }

        /// <summary>
        /// Lists an icon, type name and step name for each protocol step whose template was
        /// conducted. A null protocol or an empty conducted list gives an empty table, and each
        /// step must be a TemplateProtocolStep.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetProtocolContent(ProtocolMainPageReport report)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("Image", typeof(Bitmap));
            dataTable.Columns.Add("TestType", typeof(string));
            dataTable.Columns.Add("TestName", typeof(string));
            
            
            var protocol = report.Protocol;
            var conductedTests = report.ConductedTests;

            if (protocol != null && conductedTests.Any())
            {
                foreach (var step in protocol.Steps)
                {
                    var template = ((TemplateProtocolStep)step).Template;

                    if (!conductedTests.Contains(template.TemplateId))
                        continue;

                    Bitmap icon = null;
                    // The default logo stream is opened for every step and kept as the icon when
                    // no case below replaces it.
                    var stream = Application.GetResourceStream(
                        new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/logo.png"));
                    var logo = stream;

                    // Test types not listed here keep the logo. So do SpeedStaticMethods with
                    // codes other than SST or LFV, and VO2Methods with codes other than FA or TMA.
                    switch (template.TestType.TestTypeId)
                    {

                        case TypeOfTest.StrengthIsometricMethods:
                            stream = Application.GetResourceStream(
                                new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Barbell.png"));
                            break;
                        case TypeOfTest.StrengthStaticDynamicMethods:
                            stream = Application.GetResourceStream(
                                new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Barbell.png"));
                            break;
                        case TypeOfTest.JumpTest:
                            //Check if it is a squat or jump iso
                            var testCondition = template.Condition.Code;
                            // CMJ and SJ conditions get the squat image. Every other jump
                            // condition gets the jump image.
                            if (testCondition == "CMJ" ||
                                testCondition == "SJ")
                            {
                                stream = Application.GetResourceStream(
                                    new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Squat.png"));
                            }
                            else
                            {
                                stream = Application.GetResourceStream(
                                    new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Jump.png"));
                            }

                            break;
                        case TypeOfTest.StrengthDynamicMethods:
                            stream = Application.GetResourceStream(
                                new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Barbell.png"));
                            break;
                        case TypeOfTest.SpeedStaticMethods:
                            var speedCondition = template.Condition.Code;
                            switch (speedCondition)
                            {
                                case "SST":
                                    stream = Application.GetResourceStream(
                                        new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Sprint.png"));
                                    break;
                                case "LFV":
                                    stream = Application.GetResourceStream(
                                        new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Sprint.png"));
                                    break;
                            }

                            break;
                        case TypeOfTest.FlexibilityMethods:
                            stream = Application.GetResourceStream(
                                new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Flexibility.png"));
                            break;
                        case TypeOfTest.VO2Methods:
                            var testType = template.Condition.Code;
                            switch (testType)
                            {
                                case "FA":
                                    stream = Application.GetResourceStream(
                                        new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Run.png"));
                                    break;
                                case "TMA":
                                    stream = Application.GetResourceStream(
                                        new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_RunTreadmill.png"));
                                    break;
                            }

                            break;
                        case TypeOfTest.Walking:
                            stream = Application.GetResourceStream(
                                new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Walk.png"));
                            break;
                        case TypeOfTest.BalanceMethods:
                            stream = Application.GetResourceStream(
                                new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Balance.png"));
                            break;
                        case TypeOfTest.SpeedDynamicMethods:
                            stream = Application.GetResourceStream(
                                new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Sprint.png"));
                            break;
                        case TypeOfTest.VMaxMethods:
                            stream = Application.GetResourceStream(
                                new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Sprint.png"));
                            break;
                        case TypeOfTest.VFMethods:
                            stream = Application.GetResourceStream(
                                new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Sprint.png"));
                            break;
                        case TypeOfTest.CoordinationMethods:
                            stream = Application.GetResourceStream(
                                new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Coordination.png"));
                            break;

                    }

                    // If a case replaced the stream, the unused logo stream is disposed here.
                    // Otherwise it is disposed by the using block below.
                    if (logo != null && logo != stream) logo.Stream.Dispose();
                    // A GDI+ Bitmap built from a stream needs that stream for its lifetime, so the
                    // decoded image is copied into a new Bitmap before the resource stream is
                    // disposed.
                    if (stream != null)
                        using (var resourceStream = stream.Stream)
                        using (var decoded = new Bitmap(resourceStream))
                            icon = new Bitmap(decoded);

                    dataTable.Rows.Add(icon, template.TestType.Name, step.Name);


                }
            }



            return dataTable;
        }
        /// <summary>
        /// Returns a percentage. When rightLeft is true, it is the change from orgNumber, so 50 to
        /// 40 gives -20. Otherwise it is the ratio to orgNumber, so 50 to 60 gives 120. An
        /// orgNumber of 0 always gives 100.
        /// </summary>
        private double GetProgress(double orgNumber, double newNumber, bool rightLeft)
        {
            var retVal = 0.0;

            if (orgNumber == 0)
            {
                retVal = 100;
            }
            else if (rightLeft)
            {
                retVal = (newNumber - orgNumber) / orgNumber * 100;
            }
            else
            {
                retVal = (newNumber / orgNumber) * 100;
            }
  
            return retVal;
        }

        /// <summary>
        /// Builds a one-row force-velocity summary from all results. The results are sorted by
        /// external load, and the first result's test supplies the body weight and included
        /// percentage, so the list needs at least one result.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetFvSummaryData(List<DynamicStrengthTestResult> allResults)
        {
            var results = allResults.OrderBy(t => t.ExternalLoad).ToList();

            var test = results[0].Test;
            var dataTable = new DataTable();

            dataTable.Columns.Add("MaxPower", typeof(double));
            dataTable.Columns.Add("MaxPowExtLoad", typeof(double));
            dataTable.Columns.Add("MaxPowTotLoad", typeof(double));
            dataTable.Columns.Add("PowRatio", typeof(double));
            dataTable.Columns.Add("OneRipMaxExtLoad", typeof(double));
            dataTable.Columns.Add("OneRipMaxTotLoad", typeof(double));
            dataTable.Columns.Add("LoadRatio", typeof(double));
            dataTable.Columns.Add("SSFactor", typeof(double));
            dataTable.Columns.Add("CorrelCoeff", typeof(double));

            var load = test.UsedWeight;
            var bodyweightIncluded = test.ProtocolStep.Template.BodyWeightIncluded;

            var converter = new MassConverter();
            converter.Convert(test.ExternalLoad, null, null, null);

            var velocityAndForceCollection = new List<Point>();
            var velocityAndLoadCollection = new List<Point>();

            foreach (var result in results)
            {
                // Each result contributes two points with the same velocity on the X axis: one
                // with average concentric force and one with average concentric load.
                velocityAndForceCollection.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricForceAverage));
                velocityAndLoadCollection.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricLoadAverage));
            }

            // The profile is always built with the HalfSquat type, whatever the template. All
            // summary values come from its properties.
            var fvProfile = new ForceVelocityObj(velocityAndForceCollection,velocityAndLoadCollection,ForceVelocityTypes.HalfSquat, load, bodyweightIncluded);

            dataTable.Rows.Add(
                fvProfile.MaxPower,
                fvProfile.MaxPowExtLoad,
                fvProfile.MaxPowTotLoad,
                fvProfile.PowRatio,
                fvProfile.OneRipMaxExtLoad,
                fvProfile.OneRipMaxTotLoad,
                fvProfile.LoadRatio,
                fvProfile.SSFactor,
                fvProfile.CorrelCoeff);

            return dataTable;
        }

        /// <summary>
        /// Builds one force-velocity series per person, collection and side group in a single
        /// table. Every row sets Velocity and exactly one series column, leaving the others DBNull,
        /// so each series is drawn from its own rows.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetFvMultiGraphData(List<DynamicStrengthTestResult> allResults)
        {
            var results = allResults.GroupBy(r => new { r.Test.Person, r.Test.CollectionId, r.Side }, (key, grs) => grs).ToList();
            // GroupBy never yields an empty group, so max equals the number of groups and sets how
            // many Results, Force and Power column sets are added.
            var max = results.Count(grs => grs.ToList().Count > 0);
            var dataTable = new DataTable();

            dataTable.Columns.Add("Velocity", typeof(double));

            for (var i = 1; i <= max; i++)
            {
                dataTable.Columns.Add("Results" + i, typeof(double));
                dataTable.Columns.Add("Force" + i, typeof(double));
                dataTable.Columns.Add("Power" + i, typeof(double));              
            }
            
            var counter = 1;
            foreach (var reports in results)
            {
                var result = reports.ToList().OrderBy(t => t.ExternalLoad).ToList();
             
                if (result.Any())
                {
                    var test = result[0].Test;
                    var load = test.UsedWeight;
                    var bodyweightIncluded = test.ProtocolStep.Template.BodyWeightIncluded;

                    var velocityAndForceCollection = new List<Point>();
                    var velocityAndLoadCollection = new List<Point>();

                    foreach (var t in result)
                    {
                        // TotalLoad is written back onto each input result as its external load
                        // plus UsedWeight / 100 * BodyWeightIncluded, so callers see the changed
                        // values afterwards.
                        var body = (load / 100) * bodyweightIncluded;
                        var totLoad = t.ExternalLoad + body;
                        t.TotalLoad = totLoad;
                        velocityAndForceCollection.Add(new Point(t.ConcentricVelocityAverage, t.ConcentricForceAverage));
                        velocityAndLoadCollection.Add(new Point(t.ConcentricVelocityAverage, t.ConcentricLoadAverage));
                    }

                    // The value returned by CalculateCoeffsF is inserted as a zero-load point at
                    // the front of the velocity/load list for CalculateCoeffsL. The point is then
                    // removed, so the list holds only measured points again.
                    var polynomial = ForceVelocity.CalculateCoeffsF(velocityAndForceCollection, out var coeffs, out var vMax);
                    velocityAndLoadCollection.Insert(0, new Point(polynomial, 0));

                    ForceVelocity.CalculateCoeffsL(velocityAndLoadCollection, out _);
                    velocityAndLoadCollection.RemoveAt(0);

                    // The fitted curves are sampled from the same coefficients and value. results1
                    // gives force points and resultsP gives power points.
                    var results1 = ForceVelocity.CalculatePoints(coeffs, polynomial);
                    var resultsP = ForceVelocity.CalculatePointsP(coeffs, polynomial);

                    // The series number comes from counter, which advances only for groups with
                    // results, so the first group writes Results1, Force1 and Power1.
                    foreach (var item in velocityAndForceCollection)
                    {
                        var newResult = dataTable.NewRow();
                        newResult["Velocity"] = item.X;
                        newResult["Results" + counter] = item.Y;
                        dataTable.Rows.Add(newResult);
                    }

                    foreach (var item in results1)
                    {
                        var newResult = dataTable.NewRow();
                        newResult["Velocity"] = item.X;
                        newResult["Force" + counter] = item.Y;
                        
                        dataTable.Rows.Add(newResult);
                    }

                    foreach (var item in resultsP)
                    {

                        var newResult = dataTable.NewRow();
                        newResult["Velocity"] = item.X;
                        newResult["Power" + counter] = item.Y;
                        
                        dataTable.Rows.Add(newResult);
                    }

                    counter++;
                }
            }

            return dataTable;
        }
     
        /// <summary>
        /// This is the single-series form of GetFvMultiGraphData. It takes its curves from
        /// ForceVelocityObj instead of calling ForceVelocity directly, and it also writes TotalLoad
        /// onto each result.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetFvSingleGraphData(List<DynamicStrengthTestResult> allResults)
        {
            var results = allResults.OrderBy(t => t.ExternalLoad).ToList();

            var test = results[0].Test;
            var dataTable = new DataTable();

            dataTable.Columns.Add("Velocity", typeof(double));
            dataTable.Columns.Add("Results", typeof(double));
            dataTable.Columns.Add("Force", typeof(double));
            dataTable.Columns.Add("Power", typeof(double));

            var load = test.UsedWeight;
            var bodyweightIncluded = test.ProtocolStep.Template.BodyWeightIncluded;
     
            var velocityAndForceCollection = new List<Point>();
            var velocityAndLoadCollection = new List<Point>();

            foreach (var t in results)
            {
                var body = (load / 100) * bodyweightIncluded;
                var totLoad = t.ExternalLoad + body;
                t.TotalLoad = totLoad;
                velocityAndForceCollection.Add(new Point(t.ConcentricVelocityAverage, t.ConcentricForceAverage));
                velocityAndLoadCollection.Add(new Point(t.ConcentricVelocityAverage, t.ConcentricLoadAverage));
            }

            var fvProfile = new ForceVelocityObj(velocityAndForceCollection, velocityAndLoadCollection, ForceVelocityTypes.HalfSquat, load, bodyweightIncluded);

            // Measured force points go in Results, fitted force points in Force, and fitted power
            // points in Power, each on separate rows.
            foreach (var item in velocityAndForceCollection)
            {
                var newResult = dataTable.NewRow();
                newResult["Velocity"] = item.X;
                newResult["Results"] = item.Y;
                dataTable.Rows.Add(newResult);
            }

            foreach (var item in fvProfile.CoordsF)
            {
                var newResult = dataTable.NewRow();
                newResult["Velocity"] = item.X;
                newResult["Force"] = item.Y;

                dataTable.Rows.Add(newResult);
            }

            foreach (var item in fvProfile.CoordsP)
            {

                var newResult = dataTable.NewRow();
                newResult["Velocity"] = item.X;
                newResult["Power"] = item.Y;

                dataTable.Rows.Add(newResult);
            }
         
            return dataTable;
        }

        /// <summary>
        /// Returns the list unchanged, so the table shows the results in the order they were passed
        /// in.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<DynamicStrengthTestResult> GetFvTableData(List<DynamicStrengthTestResult> allResults)
        {
            return allResults;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<PolingTestResult> GetPoligGraphData(TestBase test)
        {    
            // Every result must be a PolingTestResult for Cast to succeed.
            return test.Results.Cast<PolingTestResult>().ToList();
        }

        /// <summary>
        /// Outputs one row per distinct velocity, in order of first appearance, with each force
        /// field averaged over the results at that exact velocity.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetPoligTableData(TestBase test)
        {
            var dataTable = new DataTable();
           
            dataTable.Columns.Add("Velocity", typeof(double));
            dataTable.Columns.Add("ForceLeft", typeof(float));
            dataTable.Columns.Add("ForceRight", typeof(float));
            dataTable.Columns.Add("FforceLeft", typeof(float));
            dataTable.Columns.Add("FforceRight", typeof(float));
            dataTable.Columns.Add("FindexLeft", typeof(float));
            dataTable.Columns.Add("FindexRight", typeof(float));
            
                foreach (var item in from item in test.Results.Cast<PolingTestResult>()
                    group item by item.Velocity )
                {
                    var row = dataTable.NewRow();
                    row["Velocity"] = item.Key;
                    row["ForceLeft"] = item.Average(t => t.ForceLeft);
                    row["ForceRight"] = item.Average(t => t.ForceRight);
                    row["FforceLeft"] = item.Average(t => t.ForwardForceLeft);
                    row["FforceRight"] = item.Average(t => t.ForwardForceRight);
                    row["FindexLeft"] = item.Average(t => t.FfIndexLeft);
                    row["FindexRight"] = item.Average(t => t.FfIndexRight);
                    dataTable.Rows.Add(row);
                }
           

            return dataTable;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<JointFlexibilityTestResult> GetJointFlexibilityData(ITestBase test)
        {
            // Every result must be a JointFlexibilityTestResult for Cast to succeed.
            return test.Results.Cast<JointFlexibilityTestResult>().ToList();
        }

        public static Bitmap GetLogo()
        {
            // Delegates to MlSettings.GetLogoImage, so the logo comes from the application
            // settings rather than from report data.
            return Domain.Entities.System.MlSettings.GetLogoImage();
        }

        /// <summary>
        /// Calculates the size of the logo in order to get it in good resolution in the print version.
        /// </summary>
        /// <param name="image">The logo</param>
        /// <param name="pictureBoxSize">The wanted size of the logo image.</param>
        /// <returns>SizeU element to set the size of the logo</returns>
        public static SizeU GetImageSize(Bitmap image, Telerik.Reporting.Drawing.SizeU pictureBoxSize)
        {
            const float cmTpix = 2.54f;
            const float pixInInch = 96f;

            // The box size is treated as centimetres and converted to pixels at 96 per inch. For a
            // 5 × 2 cm box, that gives about 189 × 76 px.
            var hResolution = pictureBoxSize.Width.Value / cmTpix * pixInInch;
            var vResolution = pictureBoxSize.Height.Value / cmTpix * pixInInch;
            float imgWidth = image.Width;
            float imgHeight = image.Height;

            var widthScaleFactor = hResolution / imgWidth;
            var heightScaleFactor = vResolution / imgHeight;

            // The smaller factor keeps the aspect ratio and fits the image within both limits. For
            // a 400 × 100 image in that box, the factor is about 0.47, giving 5 × 1.25 cm.
            var scaleFactor = Math.Min(widthScaleFactor, heightScaleFactor);

            imgWidth = imgWidth * scaleFactor / pixInInch * cmTpix;
            imgHeight = imgHeight * scaleFactor / pixInInch * cmTpix;

            return new SizeU(Unit.Cm(imgWidth), Unit.Cm(imgHeight));
        }


        /// <summary>
        /// Sets the opacity of a given bitmap
        /// </summary>
        /// <param name="image">The image which opacity is going to be changed</param>
        /// <param name="opacity">The image opacity e.g 0.3</param>
        /// <returns></returns>
        public static System.Drawing.Bitmap SetImageOpacity(Image image, float opacity)
        {
            try
            {
                // Draws the image onto a new bitmap of the same size through a colour matrix whose
                // only change is the alpha scale.
                var bmp = new Bitmap(image.Width, image.Height);
                using (var gfx = Graphics.FromImage(bmp))
                {
                    // Matrix33 multiplies alpha, so an opacity of 0.3 turns a fully opaque pixel
                    // (255) into about 76.
                    var matrix = new System.Drawing.Imaging.ColorMatrix { Matrix33 = opacity };
                    using var attributes = new System.Drawing.Imaging.ImageAttributes();
                    attributes.SetColorMatrix(matrix, System.Drawing.Imaging.ColorMatrixFlag.Default,
                        System.Drawing.Imaging.ColorAdjustType.Bitmap);

                    gfx.DrawImage(image, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                }
                return bmp;
            }
            catch (Exception ex)
            {
                // Any failure is shown in a message box, and the method returns null instead of
                // throwing.
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns a bitmap image for a gauge chart which displays the joint flexibility of a given test
        /// </summary>
        /// <param name="test">The ITestBase</param>
        /// <param name="primary">Bool that, if true get data from primary test result and if false get the data from non primary test result</param>
        /// <returns>Bitmap of the chart </returns>
        public static Bitmap GetJointFlexibilityGraphData(Domain.Interfaces.Tests.ITestBase test, bool primary = true)
        {
            // Gives null when there are no results. For primary, it uses the first primary result,
            // or the first result if none is primary. For non-primary, it uses the first
            // non-primary result only when a primary result also exists.
            var results = test.Results.Cast<JointFlexibilityTestResult>().ToList();

            Bitmap image = null;
            if (results.Any())
            {
                if (primary)
                {
                    var result = results.Any(t => t.PrimaryResult) ? results.First(t => t.PrimaryResult) : results.First();
                    image = CreateNewChartImage(result.MinAngle, result.MaxAngle);

                }
                else
                {
                    if (results.Any(t => t.PrimaryResult))
                    {
                        if (results.Any(t => !t.PrimaryResult))
                        {
                            var result = results.First(t => !t.PrimaryResult);

                            image = CreateNewChartImage(result.MinAngle, result.MaxAngle);
                        }
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Creates a new image for a LiveCharts gauge chart
        /// </summary>
        /// <param name="minValue">Min degree the joint an move to</param>
        /// <param name="maxValue">Max degree the joint an move to</param>
        /// <returns>The created image</returns>
        private static Bitmap CreateNewChartImage(int minValue, int maxValue)
        {
            // The gauge scale runs from -180 to 180 degrees. Animations are left enabled, but the
            // gauge is rendered to an image rather than shown.
            var gauge = new AngularGauge
            {
                Width = 250,
                Height = 250,
                DisableaAnimations = false,
                FromValue = -180,
                ToValue = 180,
                LabelsStep = 40,
                TicksStep = 10,
                Wedge = 300,
                TicksForeground = new SolidColorBrush(Colors.White),
                Foreground = new SolidColorBrush(Colors.White),
                FontWeight = FontWeights.Bold,
                NeedleFill = new SolidColorBrush(Colors.Transparent),
                SectionsInnerRadius = .5
            };


            var endSection = new AngularSection
            {
                FromValue = minValue,
                ToValue = maxValue,
                Fill = new SolidColorBrush(Colors.CornflowerBlue)
            };

            var restSection = new AngularSection
            {
                FromValue = -180,
                ToValue = 180,
                Fill = new SolidColorBrush(Colors.SeaGreen)
            };

           
         
            // The full-range green section is added first and the min-to-max blue section second,
            // so the blue range is drawn over the green.
            gauge.Sections.Add(restSection);
            gauge.Sections.Add(endSection);

            // The Viewbox is measured, arranged and updated so that the gauge gets a size before
            // EncodeVisual renders it outside any window.
            var view = new Viewbox {Child = gauge};

            view.Measure(gauge.RenderSize);
            view.Arrange(new Rect(new System.Windows.Point(0, 0), gauge.RenderSize));
            view.UpdateLayout();

            var pngImage = new PngBitmapEncoder();
           
           return EncodeVisual(gauge, pngImage);
        }

        private static Bitmap EncodeVisual(FrameworkElement visual, BitmapEncoder encoder)
        {
            Bitmap bitmap;
            using (var stream = new MemoryStream())
            {
                // The bitmap size comes from the element's ActualWidth and ActualHeight at 96 dpi,
                // so the element must already have been laid out.
                var renderTargetBitmap =
                    new RenderTargetBitmap(
                        (int)visual.ActualWidth,
                        (int)visual.ActualHeight,
                        96, // x DPI
                        96, // y DPI
                        PixelFormats.Pbgra32);
               
                renderTargetBitmap.Render(visual);
                encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                encoder.Save(stream);
                // The PNG is decoded from the memory stream and copied into a new Bitmap, so the
                // result stays valid after the stream is disposed.
                using (var source = new Bitmap(stream))
                {
                    bitmap = new Bitmap(source);
                }
            }
            return bitmap;
        }
    }
}
