/*
 * Turns a stored test into the data sources that reports bind to, as DataTables, typed lists or
 * single containers. For postural sway tests, the primary data set is picked from test.Data, its
 * samples are sorted by their first element, cut down to four elements, and passed through
 * PosturalSwayTest.GetAreaValues; elements 1 and 2 of each returned point become X and Y. For
 * dynamic strength tests, valid repetitions are numbered in Start order, and the summary reads
 * totals only after test.CalculateResults has run. GetCopAreaData and GetCopGraphData call
 * test.ExtendRawData before they read samples. Every method reads the test it is given and keeps
 * no state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports.DataEntities;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Services.Report
{
    public partial class ReportsDataProviderService
    {
        #region PosturalSwayTest Data-

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetCopData(TestBase test)
        {
            // The columns are added before the data check, so a test without a matching data set
            // still returns a table with both columns and no rows.
            DataTable dtCopData = new DataTable();
            dtCopData.Columns.Add("CopX-Values", typeof(double));
            dtCopData.Columns.Add("CopY-Values", typeof(double));

            // Uses the first data set whose template unit is primary and has UnitTypeMseId 3; any
            // later match is ignored.
            ITestData data = test.Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary &&
                                                           t.TemplateUnit.UnitTypeMseId == Constants.MSE_FPL_01);

            if (data != null)
            {
                // OrderBy on object values uses Comparer<object>.Default, so element 0 of every
                // sample must be IComparable and of one comparable type. The projection keeps
                // elements 0, 6, 7 and 8 in that order, so GetAreaValues gets four-element rows.
                List<object[]> rawData = data.RawData.Select(t => t.Value)
                                             .OrderBy(d => d[0])
                                             .ToList()
                                             .Select(t => new[] { t[0], t[6], t[7], t[8] })
                                             .ToList();
                
                IEnumerable<double[]> result = PosturalSwayTest.GetAreaValues(rawData, null, null, false);
                
                foreach (double[] item in result)
                {
                    // ILogger is resolved from the Caliburn.Micro container on every iteration, so
                    // one info entry is written per point.
                    IoC.Get<ILogger>().InfoFormat("x-cop: {0}  y-cop: {1}", item[1], item[2]);
                    // Only elements 1 and 2 of each point are kept; element 0 is dropped.
                    dtCopData.Rows.Add(new object[]
                    {
                        item[1],
                        item[2],
                    });
                }
            }

            return dtCopData;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete("use GetCopGraphData instead")]
        public DataTable GetCopAreaData(TestBase test)
        {
            DataTable dtCopData = new DataTable();
            dtCopData.Columns.Add("CopAreaX-Values", typeof(double));
            dtCopData.Columns.Add("CopAreaY-Values", typeof(double));

            // ExtendRawData runs before data is read, so the samples below are the ones it leaves
            // on the test.
            test.ExtendRawData();

            ITestData data = test.Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary &&
                                                           t.TemplateUnit.UnitTypeMseId == Constants.MSE_FPL_01);

            if (data != null)
            {
                // Unlike the other sway methods, this passes the full sorted sample rows to
                // GetAreaValues instead of the four-element projection.
                List<object[]> rawData = data.RawData.Select(t => t.Value)
                                             .OrderBy(d => d[0])
                                             .ToList();

                List<object[]> tempData;
                // Samples before index 1000 are skipped. For example, 1500 samples gives
                // GetRange(1000, 500), which keeps indices 1000 to 1499, while 1000 or fewer
                // samples are all kept.
                if (rawData.Count > 1000)
                {
                    tempData = rawData.ToList().GetRange(1000, rawData.Count - 1000);
                }
                else
                {
                    tempData = rawData.ToList();
                }

                // The last argument is true here, while every other caller passes false.
                IEnumerable<double[]> result = PosturalSwayTest.GetAreaValues(tempData, null, null, true);
                
                foreach (double[] item in result)
                {
                    dtCopData.Rows.Add(new object[]
                    {
                        item[1],
                        item[2],
                    });
                }
            }

            return dtCopData;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete("use GetSwayData instead")]
        public DataTable GetSway2DData(TestBase test)
        {
            DataTable dtCopData = new DataTable();
            dtCopData.Columns.Add("Area", typeof(double));
            dtCopData.Columns.Add("Alignment", typeof(double));
            dtCopData.Columns.Add("Path", typeof(double));
            dtCopData.Columns.Add("MeanCopDist", typeof(double));
            dtCopData.Columns.Add("StdCopDist", typeof(double));
            dtCopData.Columns.Add("PathVel", typeof(double));

            // A test that is not a PosturalSwayTest yields the empty table with six columns.
            if (test is PosturalSwayTest posturalSwayTest)
            {
                // Cast throws InvalidCastException if any result is not a PosturalSwayTestResult.
                // Each result becomes one row, in the order the collection holds them.
                var results = posturalSwayTest.Results.Cast<PosturalSwayTestResult>().ToList();
                foreach (PosturalSwayTestResult result in results)
                {
                    dtCopData.Rows.Add(new object[]
                    {
                        result.Area,
                        result.Alignment,
                        result.PathLength,
                        result.MeanCopDistance,
                        result.StdCopDistance,
                        result.MeanPathVelocity
                    });
                }
            }

            return dtCopData;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<PosturalSwayTestResult> GetSwayTableData(TestBase test)
        {
            // Starts as an empty list, so callers get an empty list rather than null for other
            // test types.
            List<PosturalSwayTestResult> listResult = new List<PosturalSwayTestResult>();

            if (test is PosturalSwayTest posturalSwayTest)
            {
                listResult = posturalSwayTest.Results.Cast<PosturalSwayTestResult>().ToList();
            }

            return listResult;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public static int GetMaxScale(TestBase test)
        {
            ITestData data = test.Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary && t.TemplateUnit.UnitTypeMseId == Constants.MSE_FPL_01);
            // 10 is returned whenever no primary data set matches.
            var maxScale = 10;
            if (data != null)
            {
                List<double[]> raw = PosturalSwayTest.GetAreaValues(data.RawData.Select(t => t.Value).OrderBy(d => d[0]).ToList().Select(t => new[] { t[0], t[6], t[7], t[8] }).ToList(), null, null, false).ToList();
                // Enumerable.Max throws InvalidOperationException if GetAreaValues yields no
                // points.
                var maxX = raw.Max((t => Math.Abs(t[1])));
                var maxY = raw.Max((t => Math.Abs(t[2])));
                // Takes the larger absolute X or Y value, truncates it and adds 1. For example,
                // maxX 4.3 and maxY -7.9 give abs 7.9, (int)7.9 is 7, so the scale is 8; when the
                // two are equal the Y branch gives the same value.
                maxScale = maxX > maxY ? (int)maxX + 1 : (int)maxY + 1;
            }

            return maxScale;
        }

        public IReportDataContainer GetSwayData(TestBase test)
        {
            var posturalSwayTest = test as PosturalSwayTest;

            // Returns null for non-sway tests and for sway tests with no results, so callers must
            // handle null.
            if (posturalSwayTest != null && posturalSwayTest.Results.Any())
            {
                var results = posturalSwayTest.Results.Cast<PosturalSwayTestResult>().ToList();
                // Only the first result is returned, as its own IReportDataContainer; any further
                // results are not shown in this container.
                return results.First();
            }

            return null;
        }

        public List<IReportDataContainer> GetCopGraphData(TestBase test)
        {
            List<IReportDataContainer> reportData = new List<IReportDataContainer>();
            test.ExtendRawData();

            // The null-conditional operator means a data set with no TemplateUnit is skipped
            // instead of throwing, unlike the filters in the other sway methods.
            ITestData data = test.Data.FirstOrDefault(t => t.TemplateUnit?.IsPrimary == true &&
                                                           t.TemplateUnit.UnitTypeMseId == Constants.MSE_FPL_01);

            if (data != null)
            {
                List<object[]> rawData = data.RawData.Select(t => t.Value)
                                             .OrderBy(d => d[0])
                                             .ToList()
                                             .Select(t => new[] { t[0], t[6], t[7], t[8] })
                                             .ToList();

                IEnumerable<double[]> result = PosturalSwayTest.GetAreaValues(rawData, null, null, false);

                foreach (double[] item in result)
                {
                    // Each point becomes its own CopRd, and the list keeps the order GetAreaValues
                    // returns.
                    var copRd = new CopRd
                    {
                        CopX = item[1],
                        CopY = item[2]
                    };

                    reportData.Add(copRd);
                }
            }

            return reportData;
        }

        #endregion

        #region DynamicStrengthTest Data

        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete("use GetEndGraphData")]
        public DataTable GetEnduranceGraphData(TestBase test)
        {
            DataTable dtCopData = new DataTable();
            dtCopData.Columns.Add("Repetition", typeof(int));
            dtCopData.Columns.Add("Displacement", typeof(double));
            dtCopData.Columns.Add("AveragePowerEcon", typeof(double));
            dtCopData.Columns.Add("AveragePowerCon", typeof(double));
            var counter = 1;
            // Only valid results are counted, ordered by Start, and counter numbers them without
            // gaps. For example, three results with the middle one invalid become repetitions 1
            // and 2.
            foreach (DynamicStrengthTestResult result in test.Results.Cast<DynamicStrengthTestResult>().Where(
                             t => t.Valid).OrderBy(t => t.Start))
            {
                // The values follow the column order: ConcentricDisplacement goes under
                // Displacement, EccentricPowerAverage under AveragePowerEcon, and
                // ConcentricPowerAverage under AveragePowerCon.
                dtCopData.Rows.Add(new object[]
                {
                    counter,
                    result.ConcentricDisplacement,
                    result.EccentricPowerAverage,
                    result.ConcentricPowerAverage
                });

                counter++;
            }

            return dtCopData;
        }

        public List<IReportDataContainer> GetEndGraphData(TestBase test)
        {
            List<IReportDataContainer> reportData = new List<IReportDataContainer>();

            int repetition = 1;
            // Uses the same filter and order as GetEnduranceGraphData, so both number repetitions
            // the same way; Cast throws if any result is not a DynamicStrengthTestResult.
            foreach (DynamicStrengthTestResult result in test.Results.Cast<DynamicStrengthTestResult>().Where(t => t.Valid).OrderBy(t => t.Start))
            {
                var dstResultDc = new DstResultDataContainer
                {
                    Repetition = repetition,
                    Displacement = result.ConcentricDisplacement,
                    AveragePowerEcon = result.EccentricPowerAverage,
                    AveragePowerCon = result.ConcentricPowerAverage
                };

                reportData.Add(dstResultDc);
                repetition++;
            }

            return reportData;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete("use GetEndSummaryData")]
        public DataTable GetEnduranceSummaryData(TestBase test)
        {
            DataTable dtEndData = new DataTable();
            dtEndData.Columns.Add("NumberOfReps", typeof(int));
            dtEndData.Columns.Add("TotalTime", typeof(double));
            dtEndData.Columns.Add("MaxDisplacement", typeof(double));
            dtEndData.Columns.Add("TotalWork", typeof(double));
            dtEndData.Columns.Add("TotalPower", typeof(double));
            dtEndData.Columns.Add("Frequency", typeof(double));
            dtEndData.Columns.Add("FatigueWs", typeof(string));
            dtEndData.Columns.Add("FatigueWrep", typeof(string));
            // CalculateResults runs on any test before the type check, so a test of another type
            // still has its results recalculated but returns a table with no rows.
            test.CalculateResults();

            var dynamicStrengthTest = test as DynamicStrengthTest;
            if (dynamicStrengthTest != null)
            {
                // Each rate is rounded to one decimal and joined with its percentage rate into one
                // display string. For example, FatigueWs 12.345 and FatiguePs 3.06 give "12.3 W/s"
                // and then "3.1 %/s".
                string dFatigue = string.Format("{0} W/s           {1} %/s", Math.Round(dynamicStrengthTest.FatigueWs, 1), Math.Round(dynamicStrengthTest.FatiguePs, 1));
                string pFatigue = string.Format("{0} W/Rep       {1} %/Rep", Math.Round(dynamicStrengthTest.FatigueWRep, 1), Math.Round(dynamicStrengthTest.FatiguePRep, 1));
                // Math.Round uses midpoint-to-even by default, so 2.25 rounded to one decimal
                // becomes 2.2; each figure has its own number of decimals.
                dtEndData.Rows.Add(new object[]
                {
                    dynamicStrengthTest.NumberOfReps,
                    Math.Round(dynamicStrengthTest.TotalTime, 2),
                    Math.Round(dynamicStrengthTest.MaxDisplacement, 1),
                    Math.Round(dynamicStrengthTest.TotalWork, 0),
                    Math.Round(dynamicStrengthTest.TotalPower, 1),
                    Math.Round(dynamicStrengthTest.Frequency, 2),
                    dFatigue,
                    pFatigue
                });
            }

            return dtEndData;
        }

        public DataTable GetEndSummaryData(TestBase test)
        {
            DataTable dtEndData = new DataTable();
            dtEndData.Columns.Add("NumberOfReps", typeof(int));
            dtEndData.Columns.Add("TotalTime", typeof(double));
            dtEndData.Columns.Add("MaxDisplacement", typeof(double));
            dtEndData.Columns.Add("TotalWork", typeof(double));
            dtEndData.Columns.Add("TotalPower", typeof(double));
            dtEndData.Columns.Add("Frequency", typeof(double));
            dtEndData.Columns.Add("FatigueWs", typeof(string));
            dtEndData.Columns.Add("FatigueWrep", typeof(string));
            // Totals and fatigue rates on DynamicStrengthTest are read right after this call, so
            // it must come before the row is built.
            test.CalculateResults();

            DynamicStrengthTest dynamicStrengthTest = test as DynamicStrengthTest;
            if (dynamicStrengthTest != null)
            {
                string dFatigue = string.Format("{0} W/s           {1} %/s", Math.Round(dynamicStrengthTest.FatigueWs, 1), Math.Round(dynamicStrengthTest.FatiguePs, 1));
                string pFatigue = string.Format("{0} W/Rep       {1} %/Rep", Math.Round(dynamicStrengthTest.FatigueWRep, 1), Math.Round(dynamicStrengthTest.FatiguePRep, 1));
                // One row at most; the string columns FatigueWs and FatigueWrep hold the formatted
                // texts rather than numbers.
                dtEndData.Rows.Add(new object[]
                {
                    dynamicStrengthTest.NumberOfReps,
                    Math.Round(dynamicStrengthTest.TotalTime, 2),
                    Math.Round(dynamicStrengthTest.MaxDisplacement, 1),
                    Math.Round(dynamicStrengthTest.TotalWork, 0),
                    Math.Round(dynamicStrengthTest.TotalPower, 1),
                    Math.Round(dynamicStrengthTest.Frequency, 2),
                    dFatigue,
                    pFatigue
                });
            }

            return dtEndData;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete("use another GetDstTableData")]
        public List<DynamicStrengthTestResult> GetDstTableData(int testSide, object test)
        {
            // The int is cast to TestSide without checking that it is a defined value; a value
            // with no matching side just filters out every result.
            var side = (TestSide)testSide;
            // The hard cast throws InvalidCastException if test is not a DynamicStrengthTest.
            // Results are filtered by Side before Cast, so only the chosen side's results must be
            // DynamicStrengthTestResult.
            return new List<DynamicStrengthTestResult>(((DynamicStrengthTest)test).Results.Where(t => t.Side == side).Cast<DynamicStrengthTestResult>().ToList());
        }

        public List<IReportDataContainer> GetDstTableData(object test)
        {
            // Returns every result of every side, unfiltered and in collection order; each must
            // implement IReportDataContainer or Cast throws.
            return ((DynamicStrengthTest)test).Results.Cast<IReportDataContainer>().ToList();
        }

        #endregion
    }
}
