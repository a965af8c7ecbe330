/*
 * Turns stored test results into report-ready data: DataTables for older chart bindings, and lists
 * of IReportDataContainer items for newer ones. For force-velocity reports, results are sorted by
 * external load and split into measured force points and measured load points. Those points are
 * passed to ForceVelocity or ForceVelocityObj, whose fitted force and power curves and summary
 * figures are copied into rows or records. Several force-velocity methods also write TotalLoad
 * back onto the result objects they are given, so callers see those objects changed. Poling, joint
 * flexibility and contact time data come from casting a test's results, with poling rows averaged
 * per velocity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports.DataEntities;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Calc;
using MoreLinq;

#pragma warning disable 1591

namespace Privivia.ObdeRex.Domain.Services.Report
{
    public partial class ReportsDataProviderService
    {
        
        [Obsolete("use GetFvCoverGraphData instead")]
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetFvMultiGraphData(List<DynamicStrengthTestResult> allResults)
        {
            // Each group collects one person's results from one collection on one side, and each
            // group becomes one numbered series in the table.
            var groupedResults =
                from r in allResults
                group r by new { r.Test.Person, r.Test.CollectionId, r.Side } into grs
                select grs;

            // The group count sets how many Results/Force/Power column triples exist, numbered
            // from 1, so column names match the rep counter used below.
            var repCount = groupedResults.Count();
            var table = new DataTable();
            table.Columns.Add("Velocity", typeof(double));
            for (var i = 1; i <= repCount; i++)
            {
                table.Columns.Add("Results" + i, typeof(double));
                table.Columns.Add("Force" + i, typeof(double));
                table.Columns.Add("Power" + i, typeof(double));
            }

            // The rep counter only moves forward after a group has been written, so the series
            // numbers stay in step with the columns created above.
            var rep = 1;
            foreach (var thisRep in groupedResults)
            {
                // Sorting by external load puts the measured points in load order before they are
                // fitted.
                List<DynamicStrengthTestResult> results = thisRep.OrderBy(t => t.ExternalLoad).ToList();
                if (results.Any())
                {
                    // Body weight and the body-weight percentage come from the first result's test
                    // and are applied to every result in the group.
                    var test = results[0].Test;
                    var usedWeight = test.UsedWeight;
                    var bodyWeightIncluded = test.ProtocolStep.Template.BodyWeightIncluded;
                    var coordsX = new List<Point>();
                    var coordsL = new List<Point>();
                    foreach (var result in results)
                    {
                        // With a UsedWeight of 80 and a BodyWeightIncluded of 50, bodyLoad is 80 /
                        // 100 * 50 = 40. An ExternalLoad of 20 then gives a TotalLoad of 60. This
                        // value is written onto the caller's result object.
                        var bodyLoad = usedWeight / 100 * bodyWeightIncluded;
                        var totalLoad = result.ExternalLoad + bodyLoad;
                        result.TotalLoad = totalLoad;

                        // coordsX pairs mean concentric velocity with mean force, and coordsL
                        // pairs the same velocity with mean load. Both lists keep the same load
                        // order.
                        coordsX.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricForceAverage));
                        coordsL.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricLoadAverage));
                    }

                    double[] f;
                    double v;
                    // The force fit returns velo0, which is used both as an extra load point and
                    // as the range for the fitted curves below.
                    var velo0 = ForceVelocity.CalculateCoeffsF(coordsX, out f, out v);
                    // The point (velo0, 0) sits at the front of coordsL only while
                    // CalculateCoeffsL runs. It is removed right afterwards, so coordsL ends up
                    // holding only measured points again.
                    coordsL.Insert(0, new Point(velo0, 0));
                    double[] l0;
                    ForceVelocity.CalculateCoeffsL(coordsL, out l0);
                    coordsL.RemoveAt(0);

                    var coordsF = ForceVelocity.CalculatePoints(f, velo0);
                    var coordsP = ForceVelocity.CalculatePointsP(f, velo0);

                    // Each measured point, fitted force point and fitted power point gets a row of
                    // its own. That row has Velocity plus a single value column for this series,
                    // and every other column is left DBNull. The table is therefore a sparse list
                    // of points that share one velocity axis.
                    foreach (var point in coordsX)
                    {
                        var row = table.NewRow();
                        row["Velocity"] = point.X;
                        row["Results" + rep] = point.Y;
                        table.Rows.Add(row);
                    }

                    foreach (var point in coordsF)
                    {
                        var row = table.NewRow();
                        row["Velocity"] = point.X;
                        row["Force" + rep] = point.Y;
                        table.Rows.Add(row);
                    }

                    foreach (var point in coordsP)
                    {
                        var row = table.NewRow();
                        row["Velocity"] = point.X;
                        row["Power" + rep] = point.Y;
                        table.Rows.Add(row);
                    }

                    rep++;
                }
            }

            return table;
        }

        [Obsolete("Use GetFvGraphData instead")]
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetFvSingleGraphData(List<DynamicStrengthTestResult> allResults)
        {
            // allResults must contain at least one result, because results[0] is read without a
            // check. All results are treated as one series, using the body weight settings from
            // the lowest-load result's test.
            var results = allResults.OrderBy(t => t.ExternalLoad).ToList();
            var test = results[0].Test;
            var usedWeight = test.UsedWeight;
            var bodyWeightIncluded = test.ProtocolStep.Template.BodyWeightIncluded;
            var table = new DataTable();
            table.Columns.Add("Velocity", typeof (double));
            table.Columns.Add("Results", typeof (double));
            table.Columns.Add("Force", typeof (double));
            table.Columns.Add("Power", typeof (double));
            var coordsX = new List<Point>();
            var coordsL = new List<Point>();
           
            foreach (var result in results)
            {
                var bodyLoad = usedWeight / 100 * bodyWeightIncluded;
                var totalLoad = result.ExternalLoad + bodyLoad;
                result.TotalLoad = totalLoad;

                coordsX.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricForceAverage));
                coordsL.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricLoadAverage));
            }


            // ForceVelocityObj does the fitting from the measured points together with body weight
            // and the body-weight percentage. Its CoordsF and CoordsP supply the fitted curves.
            var fvObj=new ForceVelocityObj(coordsX,coordsL,ForceVelocityTypes.DynamicStrength,usedWeight,bodyWeightIncluded);
            

            // As in the multi-series version, each point becomes its own row. Only Velocity and
            // one of Results, Force or Power are filled in.
            foreach (var part in coordsX)
            {
                var row = table.NewRow();
                row["Velocity"] = part.X;
                row["Results"] = part.Y;
                table.Rows.Add(row);
            }

            foreach (var part in fvObj.CoordsF)
            {
                var row = table.NewRow();
                row["Velocity"] = part.X;
                row["Force"] = part.Y;
                table.Rows.Add(row);
            }

            foreach (var part in fvObj.CoordsP)
            {
                var row = table.NewRow();
                row["Velocity"] = part.X;
                row["Power"] = part.Y;
                table.Rows.Add(row);
            }
            return table;
        }

        public List<IReportDataContainer> GetFvGraphData(List<ITestResult> allResults)
        {
            var res = new List<IReportDataContainer>();
            // A null or empty input gives an empty list instead of an exception. Cast throws
            // InvalidCastException if any element is not a DynamicStrengthTestResult.
            if (allResults == null || !allResults.Any())
            {
                return res;
            }
            var results = allResults.Cast<DynamicStrengthTestResult>().OrderBy(t => t.ExternalLoad).ToList();
            var test = results[0].Test;
            var usedWeight = test.UsedWeight;
            var bodyWeightIncluded = test.ProtocolStep.Template.BodyWeightIncluded;
            var coordsX = new List<Point>();
            var coordsL = new List<Point>();
           
            foreach (var result in results)
            {
                var bodyLoad = usedWeight / 100 * bodyWeightIncluded;
                var totalLoad = result.ExternalLoad + bodyLoad;
                // This writes TotalLoad onto the caller's result objects, using the same body-load
                // sum as the table methods.
                result.TotalLoad = totalLoad;

                coordsX.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricForceAverage));
                coordsL.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricLoadAverage));
            }

            var fvObj=new ForceVelocityObj(coordsX,coordsL,ForceVelocityTypes.DynamicStrength,usedWeight,bodyWeightIncluded);

            // The output is one flat list: measured points first, then fitted force, then fitted
            // power. Each item is tagged with its DataType, and the chart uses that tag to split
            // the list back into series.
            foreach (var part in coordsX)
            {
                var rd = new FvGraphRd
             {
                 DataType = FVGraphDataType.Result,
                 Velocity = part.X,
                 Value = part.Y
             };
                res.Add(rd);
            }

            foreach (var part in fvObj.CoordsF)
            {
                var rd = new FvGraphRd
             {
                 DataType = FVGraphDataType.Force,
                 Velocity = part.X,
                 Value = part.Y
             };
               res.Add(rd);
            }

            foreach (var part in fvObj.CoordsP)
            {
                var rd = new FvGraphRd()
            {
                DataType = FVGraphDataType.Power,
                Velocity = part.X,
                Value = part.Y
            };
               res.Add(rd);
            }
            return res;
        }
        public IReportDataContainer GetFvSummary(List<ITestResult> allResults)
        {
            // There is no empty check here, so results[0] needs at least one result. Unlike the
            // graph methods, this method leaves TotalLoad untouched.
            var results = allResults.Cast<DynamicStrengthTestResult>().OrderBy(t => t.ExternalLoad).ToList();
            var test = results[0].Test;
            var usedWeight = test.UsedWeight;
            var bodyWeightIncluded = test.ProtocolStep.Template.BodyWeightIncluded;
            var coordsX = new List<Point>();
            var coordsL = new List<Point>();

            foreach (var result in results)
            {
                coordsX.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricForceAverage));
                coordsL.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricLoadAverage));
            }

            var fvObj=new ForceVelocityObj(coordsX,coordsL,ForceVelocityTypes.FV,usedWeight,bodyWeightIncluded);
            // Only figures computed by ForceVelocityObj are copied into the summary record;
            // nothing is recalculated here.
            return new FvTestRd(){ MaxPower = fvObj.MaxPower,MaxPowExtLoad = fvObj.MaxPowExtLoad,MaxPowTotLoad = fvObj.MaxPowTotLoad,PowRatio = fvObj.PowRatio,
                OneRepMaxExtLoad = fvObj.OneRipMaxExtLoad,OneRepMaxTotLoad = fvObj.OneRipMaxTotLoad,LoadRatio = fvObj.LoadRatio,
                SSFactor = fvObj.SSFactor,CorrelCoeff = fvObj.CorrelCoeff};

        }
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<IReportDataContainer> GetFvTableData(List<ITestResult> allResults)
        {
            // The typed ToList makes each DynamicStrengthTestResult serve directly as a table row.
            // The rows come out in ascending external-load order.
            return allResults.Cast<DynamicStrengthTestResult>().OrderBy(r => r.ExternalLoad).ToList<IReportDataContainer>();

        }

        public List<IReportDataContainer> GetFvCoverGraphData(List<List<ITestResult>> groupedResults)
        {
            var res = new List<IReportDataContainer>();

            // Each inner list becomes one legend entry holding its own graph points. Each inner
            // list must be non-empty, because First() is read for the legend even though
            // GetFvGraphData would return an empty list.
            foreach (var results in groupedResults)
            {
                List<IReportDataContainer> graphData = GetFvGraphData(results);
                var name = results.First().Test.Person.Name;
                var date = results.First().Test.Taken.ToShortDateString();
                var cond = results.First().Test.ProtocolStep.Template.Condition.Name;
                var side = results.First().Test.TestSide.ToString();
                // The legend is built from the first result's test as "name, short date,
                // condition, side", for example "Name, 01.02.2020, Condition, Left" (the date
                // follows the current culture).
                var legendValue = $"{name}, {date}, {cond}, {side}";
                // The cast to FvGraphRd holds because GetFvGraphData only ever adds FvGraphRd
                // items.
                var rd = new FvCoverGraphRd { Legend = legendValue,DataPoints = graphData.Cast<FvGraphRd>().ToList()};
                res.Add(rd);
            }

            return res;
        }
        
        /// <summary>
        /// get poling test graph data
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<PolingTestResult> GetPoligGraphData(Entities.Tests.TestBase test)
        {
            var results = new List<PolingTestResult>();
            // The explicit cast throws InvalidCastException if the test holds any result that is
            // not a PolingTestResult.
            foreach (var r in test.Results)
            {
                results.Add((PolingTestResult)r);
            }
            return results.ToList();
        }

        /// <summary>
        /// get poling test table data
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetPoligTableData(Entities.Tests.TestBase test)
        {
            var table = new DataTable();
            table.Columns.Add("Velocity", typeof(double));
            table.Columns.Add("ForceLeft", typeof(float));
            table.Columns.Add("ForceRight", typeof(float));
            table.Columns.Add("FforceLeft", typeof(float));
            table.Columns.Add("FforceRight", typeof(float));
            table.Columns.Add("FindexLeft", typeof(float));
            table.Columns.Add("FindexRight", typeof(float));


                // Each distinct velocity gets exactly one row, holding the average of every left
                // and right value recorded at that velocity. GroupBy keeps the order in which each
                // velocity first appears. For example, three results at velocity 10 with ForceLeft
                // 100, 110 and 120 produce one row with ForceLeft 110.
                foreach (var thisRep in test.Results.Cast<PolingTestResult>().GroupBy(t => t.Velocity))
                {
                    var row = table.NewRow();
                    row["Velocity"] = thisRep.Key;
                    row["ForceLeft"] = thisRep.Average(t => t.ForceLeft);
                    row["ForceRight"] = thisRep.Average(t => t.ForceRight);
                    row["FforceLeft"] = thisRep.Average(t => t.ForwardForceLeft);
                    row["FforceRight"] = thisRep.Average(t => t.ForwardForceRight);
                    row["FindexLeft"] = thisRep.Average(t => t.FfIndexLeft);
                    row["FindexRight"] = thisRep.Average(t => t.FfIndexRight);
                    table.Rows.Add(row);
                }

            return table;
        }
        #region Join Flexibility 
         /// <summary>
        /// get join flexibility testresults
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete("Use GetJointFlexData instead")]
        public List<JointFlexibilityTestResult> GetJointFlexibilityData(Interfaces.Tests.ITestBase test)
        {
            // Every result is cast, so the test may only contain JointFlexibilityTestResult items.
            return test.Results.Cast<JointFlexibilityTestResult>().ToList();
        }

        public List<IReportDataContainer> GetJointFlexData(Interfaces.Tests.ITestBase test)
        {
            var results = new List<IReportDataContainer>();
            // With no results, an empty list is returned. Otherwise each result is cast and added
            // as a report container.
            if (test.Results.Any())
            {
                results.AddRange(test.Results.Cast<JointFlexibilityTestResult>());
            }

            return results;
        }
        

        #endregion

        #region Contact time
        /// <summary>
        /// get contact time table data
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete("use GetDataForContactTimeTest instead")]
        public DataTable GetContactTimeGraphData(Entities.Tests.TestBase test)
        {
            var table = new DataTable();
            table.Columns.Add("Repetition", typeof(int));
            table.Columns.Add("ContactTime", typeof(double));
            // One row is written per result, with the repetition column holding RunningNumber.
            // Rows are sorted by RunningNumber rather than by stored order.
            foreach (ContactTimeTestResult thisRep in test.Results.Cast<ContactTimeTestResult>().OrderBy(t => t.RunningNumber))
            {
                table.Rows.Add(new object[] {
                    thisRep.RunningNumber,
                    thisRep.ContactTime
                });
            }
            
           return table;
        }
        

        #endregion
  }
}
#pragma warning restore 1591
