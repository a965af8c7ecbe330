/*
 * Turns one completed test into the tables and lists that printed report templates bind to, and
 * each public method takes the test and returns one data source. GetCommonData flattens person,
 * template, metronome, load and exercise details into a single header row, and it picks which
 * exercise fields to fill by the concrete test type and condition code. GetCopData and GetMaxScale
 * select the same primary data set from test.Data and pass its ordered raw rows through
 * PosturalSwayTest.GetAreaValues in the same way, so the plotted trace and the axis length agree.
 * The sway and endurance methods copy result objects into rows or lists, and
 * GetEnduranceSummaryData recalculates the test's results before it reads them. The methods keep
 * no state between calls, so they can run in any order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using System.Text.RegularExpressions;
using Caliburn.Micro;
using Castle.Core.Logging;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    /// <summary>
    /// The reports data
    /// </summary>
    [DataObject]
    public partial class ReportsData
    {
        #region Fields

        private string _parameter;

        #endregion

        #region Public methods

        /// <summary>
        /// Select method to retrieve data source for the report
        /// </summary>
        /// <param name="test">Test object</param>
        /// <param name="organization">Organization</param>
        /// <returns>Datatable</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetCommonData(TestBase test, string organization)
        {
            var data = new DataTable();
            // test.Person and test.ProtocolStep.Template must be set, because their members are
            // read without any checks.
            var person = test.Person;
            var template = test.ProtocolStep.Template;

            var conditionCode = template.Condition.Code;
            TypeOfTest testType = template.TestType.TestTypeId;

            // Metronome
            var metronome = template.GetProperty("MetronomePeriod");
            // The metronome text joins the period, the hertz and the repetitions per minute with
            // slashes. It stays empty when no period is set, even if the other two are set. For
            // example, period "0.5", hertz "2" and reps "120" give "0.5/2/120". A value that fails
            // to parse shows as 0, because TryParse leaves dbl at 0.
            string sMetronome = string.Empty;
            if (!string.IsNullOrEmpty(metronome))
            {
                double dbl;
                double.TryParse(metronome, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dbl);
                sMetronome = dbl.ToString(CultureInfo.InvariantCulture);
                
                // Add Metronome Hz
                metronome = template.GetProperty("MetronomeHertz");
                if (!string.IsNullOrEmpty(metronome))
                {
                    double.TryParse(metronome, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dbl);
                    sMetronome += "/" + dbl.ToString(CultureInfo.InvariantCulture);
                }

                // Add Metronome Contr/Min
                metronome = template.GetProperty("MetronomeRepsPerMin");
                if (!string.IsNullOrEmpty(metronome))
                {
                    double.TryParse(metronome, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dbl);
                    sMetronome += "/" + dbl.ToString(CultureInfo.InvariantCulture);
                }
            }

            // Test
            var testTypeId = template.TestType.TestTypeId;
            var testTypeName = template.TestType.Name; 
            
            // Condition
            var conditionName = template.Condition.Name;
            var conditionCodeValue = template.Condition.Code;
            var templateDescr = template.Description;

            // Test
            var side = test.TestSide.ToString();
            var comment = test.Comment;
            var testTaken = test.Taken;
            var testDate = test.Taken.ToShortDateString();
            var testTime = test.Taken.ToShortTimeString();
            int duration = 0;
            // TestDuration stays 0 when ExecutionTime is missing or is not an integer.
            int.TryParse(template.GetProperty("ExecutionTime"), out duration);

            // External Load (offset)
            var isStat = (template.LoadType == TestLoadType.Statistic);
            var usedWeight = (float)test.UsedWeight;
            int loadOfBw = template.BodyWeightIncluded;
            // loadOfBw is a percentage of the used weight. With usedWeight 80 and loadOfBw 10 the
            // string reads "10% / 8Kg", with the kilograms rounded to one decimal.
            var loadOfBwString = string.Format("{0}% / {1}Kg", loadOfBw, Math.Round(usedWeight * loadOfBw / 100, 1));

            // Total load
            float externalLoadValue = 0;
            double totalLoad = 0;
            if (!isStat)
            {
                // External load is the test's own external load plus BodyWeightPercentage of the
                // used weight, and total load adds the loadOfBw share on top of that. With
                // ExternalLoad 20, usedWeight 80, BodyWeightPercentage 50 and loadOfBw 10: external
                // = 20 + 40 = 60 and total = 60 + 8 = 68.
                externalLoadValue = test.ExternalLoad + (usedWeight * template.BodyWeightPercentage) / 100;
                totalLoad = externalLoadValue + (usedWeight * loadOfBw) / 100;
            }

            // Exercise
            var added = 0;
            var startMode = string.Empty;
            var totalDistance = string.Empty;
            var totalTime = string.Empty;
            var poleLength = string.Empty;
            var dynaControlMode = string.Empty;
            var pullingLoad = 0;
            var startLoad = string.Empty;
            var maxVelLoad = string.Empty;

            // End Exercise
            if (test is RunningEconomyTest)
            {
                var reps = test.Results.Count;
                // added is the result count with a tenth taken off at each end. Math.Round uses
                // banker's rounding here, so 25 results give 2.5 → 2 and added = 25 − 4 = 21,
                // while 15 results give 1.5 → 2 and added = 11.
                var percent10 = Math.Round((float)reps * 10 / 100, 0);
                added = reps - ((int)percent10 * 2);
            }
            else if (test is SpeedTest)
            {
                // Only these three test types get exercise details. Other speed tests leave the
                // fields at their defaults.
                if (testType == TypeOfTest.DynamicStrengtFPK ||
                    testType == TypeOfTest.DynamicStrengtBO ||
                    testType == TypeOfTest.DynamicStrengtLBP)
                {
                    // Condition codes SST, SHS and A180 fill start mode, distance, time and
                    // pulling load. RBAS, OBAS, RA1 and OA1 fill distance, control mode and the
                    // load strings. Any other code leaves all of them empty.
                    if (conditionCode == "SST" || conditionCode == "SHS" || conditionCode == "A180")
                    {
                        var totalDistanceValue = 0F;
                        // StartMode must be present and a whole number, because int.Parse throws
                        // otherwise. The Regex inserts a space wherever a lowercase letter is
                        // followed by an uppercase one, so a camel-cased enum name prints as
                        // separate words.
                        var startModeValue = (StartModes)int.Parse(template.GetProperty("StartMode"));

                        float.TryParse(template.GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out totalDistanceValue);
                        startMode = Regex.Replace(startModeValue.ToString(), "([a-z])([A-Z])", "$1 $2");
                        totalDistance = totalDistanceValue.ToString();
                        // TotalTime is the sum of every result's IntervalTime, formatted with the
                        // invariant culture. The cast requires every result to be a
                        // SpeedTestResult.
                        totalTime = (test.Results.Cast<SpeedTestResult>().Sum(t => t.IntervalTime)).ToString(CultureInfo.InvariantCulture);

                        var loadStr = test.GetProperty("PullingLoad");
                        if (!string.IsNullOrEmpty(loadStr))
                        {
                            float pullingLoadFl;
                            float.TryParse(loadStr, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out pullingLoadFl);
                            // The pulling load is truncated toward zero, so 12.8 becomes 12. It
                            // stays 0 when the property is missing or does not parse.
                            pullingLoad = (int)pullingLoadFl;
                        }
                    }
                    else if (conditionCode == "RBAS" || conditionCode == "OBAS" || conditionCode == "RA1" || conditionCode == "OA1")
                    {
                        // TotalDistance takes the Distance of the last result in collection order,
                        // formatted with two decimals, and stays empty when there are no results.
                        if (test.Results.Any())
                        {
                            totalDistance = test.Results.Cast<SpeedTestResult>().Last().Distance.ToString("0.00");
                        }

                        dynaControlMode = template.DynaVelocityControl ? "Velocity" : "Distance";

                        if (template.DynaSelectableLoad)
                        {
                            // StartLoadK is copied as stored, while StartLoadP is reformatted to
                            // one decimal and left blank if it does not parse. K "40" with P "50"
                            // gives "40 Kg | 50.0 % of BW". The max-velocity load is filled only
                            // under velocity control, and it joins both of its properties as
                            // stored.
                            var startLoadKg = test.GetProperty("StartLoadK");
                            var startLoadOfBw = "";
                            float startLoadPValue;
                            if (float.TryParse(test.GetProperty("StartLoadP"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture,
                                   out startLoadPValue))
                            {
                                startLoadOfBw = startLoadPValue.ToString("0.0");
                            }
                            startLoad = startLoadKg + " Kg | " + startLoadOfBw + " % of BW";

                            if (template.DynaVelocityControl)
                            {
                                var maxVelLoadKg = test.GetProperty("MaxVelLoadK");
                                var maxVelLoadOfBw = test.GetProperty("MaxVelLoadP");
                                maxVelLoad = maxVelLoadKg + " Kg | " + maxVelLoadOfBw + " % of BW";
                            }
                        }
                    }
                }
            }
            else if (test is PolingTest)
            {
                // Pole length comes from the first result; a poling test without results leaves it
                // empty.
                poleLength = test.Results.Cast<PolingTestResult>().FirstOrDefault()?.PoleLength.ToString() ?? string.Empty;
            }

            // The column order must match the positional values in Rows.Add below. The later
            // values carry no inline names, so adding or moving a column means moving its value to
            // the same position.
            data.Columns.Add("Logo", typeof(Uri));
            data.Columns.Add("PersonName", typeof(string));
            data.Columns.Add("PersonPid", typeof(string));
            data.Columns.Add("PersonFid", typeof(string));
            data.Columns.Add("PersonAge", typeof(int));
            data.Columns.Add("PersonGender", typeof(string));
            data.Columns.Add("TestTaken", typeof(DateTime));
            data.Columns.Add("TestDate", typeof(string));
            data.Columns.Add("TestTime", typeof(string));
            data.Columns.Add("Metronome", typeof(string));
            data.Columns.Add("Exercise", typeof(string));
            data.Columns.Add("TestTypeId", typeof(int));
            data.Columns.Add("TestType", typeof(string));
            data.Columns.Add("TestCondition", typeof(string));
            data.Columns.Add("TestConditionCode", typeof(string));
            data.Columns.Add("TestDescription", typeof(string));
            data.Columns.Add("Comment", typeof(string));
            data.Columns.Add("Side", typeof(string));
            data.Columns.Add("TestDuration", typeof(int));
            // total load with body weight                       
            data.Columns.Add("ExternalLoad", typeof(double));
            data.Columns.Add("PercentageLoad", typeof(double));
            data.Columns.Add("PercentageLoadString", typeof(string));
            data.Columns.Add("TotalLoad", typeof(double));
            // organization
            data.Columns.Add("Organization", typeof(string));
            // labels
            data.Columns.Add("NumberOfSteps", typeof(string));
            data.Columns.Add("StartMode", typeof(string));
            data.Columns.Add("TotalDistance", typeof(string));
            data.Columns.Add("TotalTime", typeof(string));
            data.Columns.Add("PoleLength", typeof(string));
            data.Columns.Add("DynaControlMode", typeof(string));
            data.Columns.Add("PullingLoad", typeof(int));
            data.Columns.Add("StartLoad", typeof(string));
            data.Columns.Add("MaxVelLoad", typeof(string));
            // NoComment holds the result of the IsNullOrEmpty extension on the comment.
            data.Columns.Add("NoComment", typeof(bool));

            // The header is a single row, and the logo is passed as a relative component resource
            // Uri rather than as image data.
            data.Rows.Add(
                new Uri(@"/Privivia.ObdeRex;component/Images/close.png", UriKind.Relative), // Logo
                person.Name, // PersonName
                person.Pid, // PersonPid
                person.Fid, // PersonFid
                person.Age, // PersonAge
                person.Gender.ToString(), // PersonGender
                testTaken, // TestTaken
                testDate, // TestDate
                testTime, // TestTime
                sMetronome, // Metronome
                template.Name, // Exercise
                testTypeId, // TestTypeId
                testTypeName, // TestType
                conditionName, // TestCondition
                conditionCodeValue, // TestConditionCode
                templateDescr, // TestDescription
                comment, // Comment
                side, // Side
                duration, // TestDuration
                externalLoadValue, // ExternalLoad
                loadOfBw, // PercentageLoad
                loadOfBwString, // PercentageLoadString
                totalLoad, // TotalLoad
                organization,
                added,
                startMode,
                totalDistance,
                totalTime,
                poleLength,
                dynaControlMode,
                pullingLoad,
                startLoad,
                maxVelLoad,
                comment.IsNullOrEmpty()
                );

            return data;
        }

        /// <summary>
        /// Select method to retrieve data source for the COP report 
        /// </summary>
        /// <param name="test">Test object</param>
        /// <returns>Datatable</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetCopData(TestBase test)
        {
            var data = new DataTable();
            // Database columns
            // CopX-Values : System.Double
            // CopY-Values : System.Double
            data.Columns.Add("CopX-Values", typeof (double));
            data.Columns.Add("CopY-Values", typeof (double));
            // The data set used is the first one whose template unit is primary and has
            // UnitTypeMseId 3. Without one, the table is returned with its columns but no rows.
            // This method reads test.Data as it already stands.
            var testData = test.Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == 3);
            if (testData != null)
            {
                // Raw rows are ordered by their first element, and each is cut to its elements 0,
                // 6, 7 and 8 before GetAreaValues. From each returned point, index 1 becomes X and
                // index 2 becomes Y.
                foreach (var value in PosturalSwayTest.GetAreaValues(testData.RawData.Select(t => t.Value).OrderBy(d => d[0]).ToList().Select(t => new [] {t[0], t[6], t[7], t[8]}).ToList(), null, null, false))
                {
                    // Every point is logged through an ILogger that is resolved from the IoC
                    // container on each pass, so a recording produces one log line per point.
                    IoC.Get<ILogger>().InfoFormat("x-cop: {0}  y-cop: {1}", value[1], value[2]);
                    data.Rows.Add(value[1], value[2]);
                }
            }
            return data;
        }

        /// <summary>
        /// Returns the Clipped area Cop data (Removes the first few seconds)
        /// </summary>
        /// <param name="test">Test object</param>
        /// <returns>Datatable</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetCopAreaData(TestBase test)
        {
            var data = new DataTable();
            data.Columns.Add("CopAreaX-Values", typeof(double));
            data.Columns.Add("CopAreaY-Values", typeof(double));
            // Unlike GetCopData, this method calls test.ExtendRawData() before it looks up the primary
            // data set. The selection rule is the same.
            test.ExtendRawData();
            var testData = test.Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == 3);
            if (testData != null)
            {
                var copData = testData.RawData.Select(t => t.Value).OrderBy(d => d[0]).ToList();
                List<object[]> dataList;
                // Only the rows after the first 1000 are kept when there are more than 1000. For
                // example, 2500 ordered rows give GetRange(1000, 1500), which is rows 1000 to
                // 2499. 1000 or fewer rows are all kept. The rows are passed whole rather than cut
                // to four elements, and GetAreaValues is also asked to drop its first seconds.
                if (copData.Count > 1000)
                {
                    dataList = copData.ToList().GetRange(1000, copData.Count - 1000);
                }
                else
                {
                    dataList = copData.ToList();
                }
                foreach (var value in PosturalSwayTest.GetAreaValues(dataList, null, null, true))
                {
                    data.Rows.Add(value[1], value[2]);
                }
            }
            return data;
        }

        #region Sway Tables

        /// <summary>
        /// Select method to retrieve data source for the Sway area graph
        /// </summary>
        /// <param name="test">Test object</param>
        /// <returns>Datatable</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetSway2DData(TestBase test)
        {
            var data = new DataTable();
            // Database columns
            // Area : System.Double
            // Alignment : System.Double
            // Path : System.Double
            // MeanCopDist : System.Double
            // StdCopDist : System.Double
            // PathVel : System.Double
            data.Columns.Add("Area", typeof(double));
            data.Columns.Add("Alignment", typeof(double));
            data.Columns.Add("Path", typeof(double));
            data.Columns.Add("MeanCopDist", typeof(double));
            data.Columns.Add("StdCopDist", typeof(double));
            data.Columns.Add("PathVel", typeof(double));
            // A test that is not a PosturalSwayTest gives the columns with no rows. Otherwise each
            // result becomes one row, with PathLength and MeanPathVelocity feeding the Path and
            // PathVel columns.
            var test1 = test as PosturalSwayTest;
            if (test1 != null)
            {
                foreach (var item in test1.Results.Cast<PosturalSwayTestResult>().ToList())
                {
                    data.Rows.Add(item.Area, item.Alignment, item.PathLength, item.MeanCopDistance, item.StdCopDistance, item.MeanPathVelocity);
                }
            }
            return data;
        }

        /// <summary>
        /// Select method to retrieve data source for the Sway graph
        /// </summary>
        /// <param name="test">Test object</param>
        /// <returns>List of sway results</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<PosturalSwayTestResult> GetSwayTableData(TestBase test)
        {
            var list = new List<PosturalSwayTestResult>();
            // Non-sway tests get an empty list rather than null, so a bound table shows no rows.
            if (test is PosturalSwayTest)
            {
                list = ((PosturalSwayTest)test).Results.Cast<PosturalSwayTestResult>().ToList();
            }            
            return list;
        }

        /// <summary>
        /// Select method to get the step width for COP and COP area
        /// </summary>
        /// <param name="test">Test object</param>
        /// <returns>Integer</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static int GetMaxScale(TestBase test)
        {
            // 10 is the scale returned when no primary data set matches.
            int scaleLength = 10;
            var testData = test.Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == 3);
            if (testData != null)
            {
                // The points are produced exactly as in GetCopData, so the axis fits the plotted
                // COP trace.
                var dataItems = PosturalSwayTest.GetAreaValues(testData.RawData.Select(t => t.Value).OrderBy(d => d[0]).ToList().Select(t => new[] { t[0], t[6], t[7], t[8] }).ToList(), null, null, false).ToList();
                double maxValueX = dataItems.Max(t => Math.Abs(t[1]));
                double maxValueY = dataItems.Max(t => Math.Abs(t[2]));

                // scale each value right by 1 not to be right up to the end of graph
                scaleLength = maxValueX > maxValueY ? (int)maxValueX + 1 : (int)maxValueY + 1;
            }
            return scaleLength;
        }

        #endregion

        #region Dynamic Strength Test

        /// <summary>
        /// Select method to retrieve data source for the endurance Graphs
        /// </summary>
        /// <param name="test">Test object</param>
        /// <returns>Datatable</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetEnduranceGraphData(TestBase test)
        {
            var data = new DataTable();

            // Database columns
            // Repetition : System.Int32
            // Displacement : System.Double
            // AveragePowerEcon : System.Double
            // AveragePowerCon : System.Double
            data.Columns.Add("Repetition", typeof(int));
            data.Columns.Add("Displacement", typeof(double));
            data.Columns.Add("AveragePowerEcon", typeof(double));
            data.Columns.Add("AveragePowerCon", typeof(double));
            var rep = 1;

            // only add valid
            foreach (var item in test.Results.Cast<DynamicStrengthTestResult>().Where(t => t.Valid).OrderBy(t => t.Start))
            {
                // The eccentric average fills AveragePowerEcon and the concentric average fills
                // AveragePowerCon.
                data.Rows.Add(rep, item.ConcentricDisplacement, item.EccentricPowerAverage, item.ConcentricPowerAverage);
                rep++;
            }

            return data;
        }

        /// <summary>
        /// Select method to retrieve data source for the endurance Summary data
        /// </summary>
        /// <param name="test">Test object</param>
        /// <returns>Datatable</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetEnduranceSummaryData(TestBase test)
        {
            var data = new DataTable();
            // Database columns
            // NumberOfReps : System.Int32
            // TotalTime : System.Double
            // MaxDisplacement : System.Double
            // TotalWork : System.Double
            // TotalPower : System.Double
            // Frequency : System.Double
            // FatigueWs : System.String
            // FatigueWrep : System.String
            data.Columns.Add("NumberOfReps", typeof(int));
            data.Columns.Add("TotalTime", typeof(double));
            data.Columns.Add("MaxDisplacement", typeof(double));
            data.Columns.Add("TotalWork", typeof(double));
            data.Columns.Add("TotalPower", typeof(double));
            data.Columns.Add("Frequency", typeof(double));
            data.Columns.Add("FatigueWs", typeof(string));
            data.Columns.Add("FatigueWrep", typeof(string));

            // CalculateResults runs for every test, including one that then gets no row, so the
            // summary values read below are up to date.
            test.CalculateResults(); // To get the latest results
            if (test is DynamicStrengthTest)
            {
                var strTest = test as DynamicStrengthTest;
                // The fatigue figures are rounded to one decimal and separated by fixed runs of
                // spaces in the report text. FatigueWs 12.34 and FatiguePs 1.27 give "12.3 W/s
                // 1.3 %/s".
                var fatigueWs = string.Format("{0} W/s           {1} %/s", Math.Round(strTest.FatigueWs, 1), Math.Round(strTest.FatiguePs, 1));
                var fatigueWrep = string.Format("{0} W/Rep       {1} %/Rep", Math.Round(strTest.FatigueWRep, 1), Math.Round(strTest.FatiguePRep, 1));

                // Each total is rounded to the precision the report shows: time and frequency to
                // two decimals, displacement and power to one, and work to whole numbers.
                data.Rows.Add(
                    strTest.NumberOfReps,
                    Math.Round(strTest.TotalTime, 2),
                    Math.Round(strTest.MaxDisplacement, 1),
                    Math.Round(strTest.TotalWork, 0),
                    Math.Round(strTest.TotalPower, 1),
                    Math.Round(strTest.Frequency, 2),
                    fatigueWs,
                    fatigueWrep
                    );
            }
            return data;
        }

        /// <summary>
        /// Select method to retrieve the dynamic strength results of one side
        /// </summary>
        /// <param name="testSide">Test side</param>
        /// <param name="test">Test object</param>
        /// <returns>List of dynamic strength results</returns>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<DynamicStrengthTestResult> GetDstTableData(int testSide, object test)
        {
            // An int with no matching TestSide member matches no results and gives an empty list.
            // test must be a DynamicStrengthTest or the cast throws InvalidCastException. Results
            // are filtered by side before they are cast to DynamicStrengthTestResult.
            var side = (TestSide)testSide;
            return new List<DynamicStrengthTestResult>(
                ((DynamicStrengthTest)test).Results.Where(t => t.Side == side).Cast<DynamicStrengthTestResult>().ToList());
        }

        #endregion

        #endregion
    }
}
