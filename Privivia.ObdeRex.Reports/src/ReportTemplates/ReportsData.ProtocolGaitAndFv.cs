/*
 * Builds the DataTables that report templates bind to; each method marked as a select data source
 * takes a report model, a test or a result list and returns a new table. The protocol graph
 * methods read the parameter chosen by report.Index from report.SourceTable. Each one also sets
 * its GraphNUpdated flag and records in EmptyGraphsCollection, under keys 1 to 4, whether its
 * table came out empty. GetProgress turns value pairs into percentages, either relative to the
 * first test or as a left-versus-right difference. The force-velocity methods sort results by
 * external load and pass velocity/force point lists to the fitting code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Windows;
using System.Windows.Resources;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Protocol;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Services.Calc;
using Point = System.Windows.Point;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    public partial class ReportsData
    {
        /// <summary>
        /// Returns the first result of the test cast to GaitPhasesTestResult, or null when the test
        /// has no results or that first result is of another type.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public GaitPhasesTestResult GetGaitPhasesResult( Domain.Entities.Tests.TestBase test ) {
            if( !test.Results.Any() )
                return null;
            return test.Results[0] as GaitPhasesTestResult;
        }

        /// <summary>
        /// Pairs gait cycles into rows that hold one left cycle and one right cycle, in the order
        /// GetAllGaitCycles returns them.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetGaitPhasesList( Domain.Entities.Tests.TestBase test ) {
            DataTable dt = new DataTable();
            // The test must be a GaitPhasesTest; otherwise the cast gives null and the call
            // throws.
            var Steps = (test as GaitPhasesTest).GetAllGaitCycles();
            bool LeftDone = false;
            bool RightDone = false;
            DataRow dr = null;
            dt.Columns.Add("LoadResponseLeft", typeof(double));
            dt.Columns.Add("FlatFootLeft", typeof(double));
            dt.Columns.Add("PreSwingLeft", typeof(double));
            dt.Columns.Add("SwingLeft", typeof(double));
            dt.Columns.Add("LoadResponseRight", typeof(double));
            dt.Columns.Add("FlatFootRight", typeof(double));
            dt.Columns.Add("PreSwingRight", typeof(double));
            dt.Columns.Add("SwingRight", typeof(double));
            foreach( GaitCycle Step in Steps )
            {
                TestSide Side = Step.Side;
                // A new row is started only after the previous pair has been written. Until the
                // opposite side arrives, later cycles of a side that is already filled are
                // skipped. For example, for L1 L2 R1 L3 R2 R3 the rows are (L1,R1) and (L3,R2),
                // and R3 is never written.
                if( !LeftDone && !RightDone) dr = dt.NewRow();
                if( Side == TestSide.Left && !LeftDone )
                {
                    dr["LoadResponseLeft"] = Step.LoadResponse;
                    dr["FlatFootLeft"] = Step.FlatFoot;
                    dr["PreSwingLeft"] = Step.PreSwing;
                    dr["SwingLeft"] = Step.Swing;
                    LeftDone = true;
                }
                if( Side == TestSide.Right && !RightDone )
                {
                    dr["LoadResponseRight"] = Step.LoadResponse;
                    dr["FlatFootRight"] = Step.FlatFoot;
                    dr["PreSwingRight"] = Step.PreSwing;
                    dr["SwingRight"] = Step.Swing;
                    RightDone = true;
                }
                // A row is added only when both sides are set. A cycle left without a partner at
                // the end of the list is therefore never added.
                if( LeftDone && RightDone ) {
                    dt.Rows.Add(dr);
                    LeftDone = false;
                    RightDone = false;
                }
            }
            // When there are no cycles, or only cycles of one side, the table has its columns but
            // no rows.
            return dt;
        }

        //FIT test rapports
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetProtocolTestData( ProtocolTestReport report )
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("ParameterName",typeof(string));
            foreach (var parameter in report.ParametersList)
            {
                // Strips every '*' from a parameter name for display, so "A*B" is shown as "AB".
                // The data-query methods below instead keep only the text before the first '*'.
                dt.Rows.Add(new object[] { parameter.Replace("*","") });
            }
            return dt;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetBothTableData( ProtocolTestReport report)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Index", typeof(int));
            dt.Columns.Add("BothTime",typeof(DateTime));
            dt.Columns.Add("BothValue", typeof(double));

            //Get the selected parameter from the dataset
            int idx = report.Index;

            // report.Index must be a valid position in ParametersList, or this indexer throws.
            var parameter = report.ParametersList[idx];
            // Builds a DataTable filter expression from the text before the first '*'. Single
            // quotes are doubled so the literal stays closed, e.g. O'Neil becomes 'O''Neil'.
            string selectionstring="VariableString = '"+parameter.Split('*')[0].Replace("'", "''")+"'";
            DataRow[] rows = report.SourceTable.Select(selectionstring);
            foreach (DataRow row in rows)
            {
                // Only tests that have a value for both sides together become points. Index holds
                // the row's TestNumber, not its position.
                if (row["Both"] != DBNull.Value)
                {
                    dt.Rows.Add(new object[] { row["TestNumber"], row["BothTime"], row["Both"] });
                }
            }

            // Marks graph 1 as filled. Key 1 records whether the table has no points.
            report.Graph1Updated = true;
            report.EmptyGraphsCollection.Add(1, dt.Rows.Count <= 0);

            return dt;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetBothProgressTableData(ProtocolTestReport report)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Index", typeof(int));
            dt.Columns.Add("BothProgressValue", typeof(double));

            //Get the selected parameter from the dataset
            int idx = report.Index;
            var parameter = report.ParametersList[idx];

            // Keeps only rows with a Both value, so the progress positions count only tests that
            // have a value.
            var selection = report.SourceTable.Select($"VariableString = '{parameter.Split('*')[0].Replace("'", "''")}'")
                .Where(t => t["Both"] != DBNull.Value).ToArray();
            for (int i = 0; i < selection.Length; i++)
            {
                // Each pass writes point i+2 from selection[i+1]. The loop therefore stops one
                // short of the end, and the first pass also writes point 1 at 100%. With one or
                // zero matching rows no points are written, and graph 2 is flagged empty.
                if (i == selection.Length - 1) break;
                if (i == 0)
                    dt.Rows.Add(new object[] { (i + 1), 100 });

                // Every value is compared with the first test. For example, Both values 50, 55 and
                // 45 give rows (1,100), (2,110) and (3,90).
                double result1 = (double)selection[0]["Both"];
                double progress = GetProgress(result1, (double)selection[i + 1]["Both"], false);
                dt.Rows.Add(new object[] { (i + 2), progress });
            }

            report.Graph2Updated = true;
            report.EmptyGraphsCollection.Add(2, dt.Rows.Count <= 0);

            return dt;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetRightLeftTableData(ProtocolTestReport report)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Index",typeof(int));
            dt.Columns.Add("RightTime", typeof(DateTime));
            dt.Columns.Add("RightValue", typeof(double));
            dt.Columns.Add("LeftTime", typeof(DateTime));
            dt.Columns.Add("LeftValue",typeof(double));

            //Get the selected parameter from the dataset
            int idx = report.Index;

            var parameter = report.ParametersList[idx];
            string selectionstring = "VariableString = '" + parameter.Split('*')[0].Replace("'", "''") + "'";
            DataRow[] rows = report.SourceTable.Select(selectionstring);
            foreach (DataRow row in rows)
            {
                DataRow dr = dt.NewRow();
                // A test is kept when either side has a value. The missing side's time and value
                // are copied as DBNull, which leaves a gap in that series.
                if (row["Left"] != DBNull.Value || row["Right"] != DBNull.Value)
                {
                    dr["Index"] = row["TestNumber"];
                    dr["LeftTime"] = row["LeftTime"];
                    dr["LeftValue"] = row["Left"];
                    dr["RightTime"] = row["RightTime"];
                    dr["RightValue"] = row["Right"];
                    dt.Rows.Add(dr);
                }
            }

            report.Graph3Updated = true;
            report.EmptyGraphsCollection.Add(3, dt.Rows.Count <= 0);

            return dt;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetRightLeftProgressTableData(ProtocolTestReport report)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Index", typeof(double));
            dt.Columns.Add("RightProgressValue", typeof(double));
            dt.Columns.Add("LeftProgressValue", typeof(double));
            dt.Columns.Add("RlDifferenceValue", typeof(double));

            //Get the selected parameter from the dataset
            int idx = report.Index;
            var parameter = report.ParametersList[idx];

            // Unlike the Both progress query, rows are not filtered here. Rows with no value on
            // either side are skipped in the loop below.
            var selection = report.SourceTable.Select($"VariableString = '{parameter.Split('*')[0].Replace("'", "''")}'");

            var rightKeyValuePairs = new List<KeyValuePair<int,double>>();
            var leftKeyValuePairs = new List<KeyValuePair<int, double>>();
            var rlKeyValuePairs = new Dictionary<int, double>();
            var idxs = new List<int>();
            // tempIdx is the shared x position for the right, left and difference series. It
            // counts only rows that have at least one side's value, so positions stay consecutive
            // across gaps.
            int tempIdx = 1;

            for (var i = 0; i < selection.Length; i++)
            {
                object right = selection[i]["Right"];
                object left = selection[i]["Left"];
                var checker = false;
                if (right != DBNull.Value)
                {
                    rightKeyValuePairs.Add(new KeyValuePair<int, double>(tempIdx, (double)right));
                    checker = true;
                }
                if (left != DBNull.Value)
                {
                    leftKeyValuePairs.Add(new KeyValuePair<int, double>(tempIdx, (double)left));
                    checker = true;
                }

                // The difference is stored only when both sides are present. It is |(left - right)
                // / right * 100|, e.g. right 40 and left 30 give 25. It is 100 when the right
                // value is 0.
                if (right != DBNull.Value && left != DBNull.Value)
                {
                    rlKeyValuePairs.Add(tempIdx, Math.Abs(GetProgress((double)right, (double)left, true)));
                    idxs.Add(tempIdx);
                    checker = true;
                }

                // Rows without any side value do not use up a position.
                if (checker)
                    tempIdx++;
            }

            var rightDict = new Dictionary<int,double>();
            var leftDict = new Dictionary<int, double>();

            // Same scheme as the Both progress: the first right value is 100% and each later one
            // is new/first*100. A side with a single value adds nothing to rightDict, although its
            // position can still appear through the difference series.
            for (int j = 0; j < rightKeyValuePairs.Count - 1; j++)
            {
                if (j == rightKeyValuePairs.Count - 1) break;
                if (j == 0)
                {
                    rightDict.Add(rightKeyValuePairs[j].Key, 100);
                    if (!idxs.Contains(rightKeyValuePairs[j].Key))
                        idxs.Add(rightKeyValuePairs[j].Key);
                }
                // Progress always divides by the first value of this side, not by the previous
                // one. For example, right values 40 and 44 give 100 and 110.
                var progress = GetProgress(rightKeyValuePairs[0].Value, rightKeyValuePairs[j + 1].Value, false);
                rightDict.Add(rightKeyValuePairs[j + 1].Key, progress);
                if (!idxs.Contains(rightKeyValuePairs[j + 1].Key))
                    idxs.Add(rightKeyValuePairs[j + 1].Key);
            }

            // The left series is built the same way as the right one, with its own first value as
            // the base.
            for (int j = 0; j < leftKeyValuePairs.Count - 1; j++)
            {
                if (j == leftKeyValuePairs.Count - 1) break;
                if (j == 0)
                {
                    leftDict.Add(leftKeyValuePairs[j].Key, 100);
                    if (!idxs.Contains(leftKeyValuePairs[j].Key))
                        idxs.Add(leftKeyValuePairs[j].Key);
                }

                var progress = GetProgress(leftKeyValuePairs[0].Value, leftKeyValuePairs[j + 1].Value, false);
                leftDict.Add(leftKeyValuePairs[j + 1].Key, progress);
                if (!idxs.Contains(leftKeyValuePairs[j + 1].Key))
                    idxs.Add(leftKeyValuePairs[j + 1].Key);
            }

            // idxs is the union of all positions that have any series value. Each position becomes
            // one row, and cells without a value stay DBNull. For example, rows (R40,L30),
            // (R44,–), (–,L33) give row 1 with 100/100/25, row 2 with right 110 only, and row 3
            // with left 110 only.
            foreach (var key in idxs.OrderBy(t => t))
            {
                double rightD, leftD, rlDone;
                DataRow newDataRow = dt.NewRow();
                newDataRow["Index"] = key;
                if (rightDict.TryGetValue(key, out rightD))
                    newDataRow["RightProgressValue"] = rightD;
                if (leftDict.TryGetValue(key, out leftD))
                    newDataRow["LeftProgressValue"] = leftD;
                if (rlKeyValuePairs.TryGetValue(key, out rlDone))
                    newDataRow["RlDifferenceValue"] = rlDone;
                dt.Rows.Add(newDataRow);
            }

            report.Graph4Updated = true;
            report.EmptyGraphsCollection.Add(4, dt.Rows.Count <= 0);

            return dt;
        }

        [DataObjectMethod( DataObjectMethodType.Select )]
        public DataTable GetProtocolContent( ProtocolMainPageReport report ) {
            DataTable dt = new DataTable();
            dt.Columns.Add("Image", typeof(Bitmap));
            dt.Columns.Add("TestType", typeof(string));
            dt.Columns.Add("TestName", typeof(string));

            var protocol = report.Protocol;
            var testsList = report.ConductedTests;

            // Without a protocol or conducted tests the table stays empty. Rows follow the order
            // of the protocol steps, and a step appears only if its template id is among the
            // conducted tests.
            if( protocol != null && testsList.Any())
            {
                foreach( var protocolStep in protocol.Steps )
                {
                    // Every step is expected to be a TemplateProtocolStep; any other step type
                    // gives a null template and throws.
                    var template = ( protocolStep as TemplateProtocolStep ).Template;
                    if( testsList.Contains( template.TemplateId ) )
                    {
                        System.Drawing.Image image = null;
                        // The logo is the fallback icon and is kept for any type/condition pair
                        // that no case matches, for example Run with a code other than FA or TMA.
                        var imageName = "logo.png";
                        switch (template.TestType.TestTypeId)
                        {
                            case TypeOfTest.Strength:
                                imageName = "Report_Barbell.png";
                                break;
                            case TypeOfTest.Force:
                                imageName = "Report_Barbell.png";
                                break;
                            // Case order matters: CMJ and SJ must be tested before the plain Jump
                            // case, or they would get the jump icon instead of the squat icon.
                            case TypeOfTest.Jump when (template.Condition.Code == "CMJ" || template.Condition.Code == "SJ"):
                                imageName = "Report_Squat.png";
                                break;
                            case TypeOfTest.Jump:
                                imageName = "Report_Jump.png";
                                break;
                            case TypeOfTest.MaximumStrength:
                                imageName = "Report_Barbell.png";
                                break;
                            case TypeOfTest.QuickTesting when template.Condition.Code == "SST":
                                imageName = "Report_Sprint.png";
                                break;
                            case TypeOfTest.QuickTesting when template.Condition.Code == "LFV":
                                imageName = "Report_Sprint.png";
                                break;
                            case TypeOfTest.Flexibility:
                                imageName = "Report_Flexibility.png";
                                break;
                            case TypeOfTest.Run when template.Condition.Code == "FA":
                                imageName = "Report_Run.png";
                                break;
                            case TypeOfTest.Run when template.Condition.Code == "TMA":
                                imageName = "Report_RunTreadmill.png";
                                break;
                            case TypeOfTest.Walk:
                                imageName = "Report_Walk.png";
                                break;
                            case TypeOfTest.Balance:
                                imageName = "Report_Balance.png";
                                break;
                            case TypeOfTest.Throw:
                                imageName = "Report_Sprint.png";
                                break;
                            case TypeOfTest.Sprint:
                                imageName = "Report_Sprint.png";
                                break;
                            case TypeOfTest.ForceVelocity:
                                imageName = "Report_Sprint.png";
                                break;
                            case TypeOfTest.Coordination:
                                imageName = "Report_Coordination.png";
                                break;
                        }
                        // The Bitmap is decoded from the resource stream. If no resource stream
                        // was returned, the row gets a null image.
                        StreamResourceInfo imageStream = System.Windows.Application.GetResourceStream( new Uri( "pack://application:,,,/Privivia.ObdeRex;component/Images/" + imageName, UriKind.Absolute ) );
                        if( imageStream != null )
                            using( var resourceStream = imageStream.Stream )
                            using( var decoded = new System.Drawing.Bitmap( resourceStream ) )
                                image = new System.Drawing.Bitmap( decoded );
                        // The icon is chosen by the template's test type, while the row is
                        // labelled with the step's own name.
                        dt.Rows.Add( image, template.TestType.Name, protocolStep.Name );
                    }
                }
            }
            return dt;
        }


        /// <summary>
        /// When rightLeft is true it returns the relative change in percent, e.g. (30-40)/40*100 =
        /// -25. Otherwise it returns the new value as a percent of the original, e.g. 55/50*100 =
        /// 110. An original value of 0 always gives 100, which avoids dividing by zero.
        /// </summary>
        private double GetProgress(double orgNumber, double newNumber, bool rightLeft)
        {
            double answer = 0;
            if (orgNumber == 0) answer = 100;
            else if(rightLeft) answer = (((newNumber - orgNumber) / orgNumber) * 100); //right-left graph
            else answer = ((newNumber / orgNumber) * 100);
            return answer;
        }

        //Force velocity test rapports
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetFvSummaryData(List<DynamicStrengthTestResult> allResults)
        {
            // Sorting by external load makes accResults[0] the lightest-load result, whose Test
            // supplies the weight settings. An empty list throws here.
            var accResults = allResults.OrderBy(t => t.ExternalLoad).ToList();
            var test = accResults[0].Test;
            DataTable dt = new DataTable();
            dt.Columns.Add("MaxPower", typeof(double)); dt.Columns.Add("MaxPowExtLoad", typeof(double)); dt.Columns.Add("MaxPowTotLoad", typeof(double));
            dt.Columns.Add("PowRatio", typeof(double)); dt.Columns.Add("OneRipMaxExtLoad", typeof(double)); dt.Columns.Add("OneRipMaxTotLoad", typeof(double));
            dt.Columns.Add("LoadRatio", typeof(double)); dt.Columns.Add("SSFactor", typeof(double)); dt.Columns.Add("CorrelCoeff", typeof(double));
            var usedWeight = test.UsedWeight;
            var bodyWeight = test.ProtocolStep.Template.BodyWeightIncluded;
            var converter = new Privivia.ObdeRex.Domain.Entities.Converters.MassConverter();
            converter.Convert(test.ExternalLoad, null, null, null);
            var forceRAccAvg = new List<Point>();
            var loadAccAvg = new List<Point>();
            foreach (var res in accResults)
            {
                // Points use mean concentric velocity as X, and mean concentric force or load as
                // Y.
                forceRAccAvg.Add(new Point(res.ConcentricVelocityAverage, res.ConcentricForceAverage));
                loadAccAvg.Add(new Point(res.ConcentricVelocityAverage, res.ConcentricLoadAverage));
            }

            // All the summary figures come from ForceVelocityObj using the Total mode, and they
            // are written as a single row.
            var resultsObj = new ForceVelocityObj(forceRAccAvg, loadAccAvg, ForceVelocityTypes.Total, usedWeight, bodyWeight);
            dt.Rows.Add(new object[] { resultsObj.MaxPower, resultsObj.MaxPowExtLoad, resultsObj.MaxPowTotLoad, resultsObj.PowRatio, resultsObj.OneRipMaxExtLoad, resultsObj.OneRipMaxTotLoad, resultsObj.LoadRatio, resultsObj.SSFactor, resultsObj.CorrelCoeff });
            
            return dt;
        }

        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetFvMultiGraphData(List<DynamicStrengthTestResult> allResults)
        {
            // One group is made for each person, collection and side. The number of groups decides
            // how many numbered column triples the table gets.
            var lowResults = from r in allResults
                group r by new {r.Test.Person, r.Test.CollectionId, r.Side}
                into grs
                select grs; ;
            int count = lowResults.Count();
            DataTable dt = new DataTable();
            dt.Columns.Add("Velocity", typeof(double));
            // Group n, counted in enumeration order, owns columns Resultsn (measured force),
            // Forcen (fitted line) and Powern (fitted power curve).
            for (var i = 1; i <= count; i++)
            {
                dt.Columns.Add("Results" + i, typeof(double));
                dt.Columns.Add("Force" + i, typeof(double));
                dt.Columns.Add("Power" + i, typeof(double));
            }
            var colNumber = 1;
            foreach (var extLoad in lowResults)
            {
                var res = extLoad.OrderBy(t => t.ExternalLoad).ToList();
                if (res.Any())
                {
                    var test = res[0].Test;
                    var usedWeight = test.UsedWeight;
                    var bodyWeight = test.ProtocolStep.Template.BodyWeightIncluded;
                    var forceRAccAvg = new List<Point>();
                    var loadAccAvg = new List<Point>();
                    var powRAccAvg = new List<Point>();
                    foreach (var r in res)
                    {
                        // Total load is the external load plus usedWeight percent of bodyWeight.
                        // For example, with usedWeight 50, bodyWeight 80 and external load 20,
                        // totLoad is 40 and TotalLoad becomes 60. The value is written back into
                        // the caller's result objects.
                        var totLoad = (usedWeight/100)*bodyWeight;
                        var total = r.ExternalLoad + totLoad;
                        r.TotalLoad = total;
                        forceRAccAvg.Add(new Point(r.ConcentricVelocityAverage, r.ConcentricForceAverage));
                        loadAccAvg.Add(new Point(r.ConcentricVelocityAverage, r.ConcentricLoadAverage));
                    }

                    double[] coeffsF;
                    double rCoeff;
                    // Fits the force-velocity points. This gives the coefficients and the
                    // intercept that the line and power points below are computed from.
                    var yIntersectF = ForceVelocity.CalculateCoeffsF(forceRAccAvg, out coeffsF,
                        out rCoeff);
                    // For the load fit, the point (yIntersectF, 0) is put in front of the measured
                    // points. It is removed right after, so loadAccAvg holds only the measured
                    // points again.
                    loadAccAvg.Insert(0, new Point(yIntersectF, 0)); //Load full line
                    double[] coeffsL;
                    ForceVelocity.CalculateCoeffsL(loadAccAvg, out coeffsL);
                    loadAccAvg.RemoveAt(0);
                    var linePointsR = ForceVelocity.CalculatePoints(coeffsF, yIntersectF);
                    var linePointsP = ForceVelocity.CalculatePointsP(coeffsF, yIntersectF);
                    // Each row sets Velocity and a single series cell, and leaves every other
                    // column DBNull. Measured points, line points and power points therefore
                    // appear in the chart as separate series that share one velocity axis.
                    foreach (var fr in forceRAccAvg)
                    {
                        DataRow drF = dt.NewRow();
                        drF["Velocity"] = fr.X;
                        drF["Results" + colNumber] = fr.Y;
                        dt.Rows.Add(drF);
                    }
                    foreach (var lr in linePointsR)
                    {
                        DataRow drL = dt.NewRow();
                        drL["Velocity"] = lr.X;
                        drL["Force" + colNumber] = lr.Y;
                        dt.Rows.Add(drL);
                    }
                    foreach (var pr in linePointsP)
                    {
                        DataRow drP = dt.NewRow();
                        drP["Velocity"] = pr.X;
                        drP["Power" + colNumber] = pr.Y;
                        dt.Rows.Add(drP);
                    }
                    // The column number advances only for groups that produced rows. Groups are
                    // never empty, so it always moves in step with the columns created above.
                    colNumber += 1;
                }
            }
            return dt;
        }
    }
}
