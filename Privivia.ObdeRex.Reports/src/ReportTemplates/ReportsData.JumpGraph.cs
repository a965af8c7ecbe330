/*
 * Turns the jump results of one test into a list of chart rows where each row holds the
 * two-legged, left and right values taken at the same moment relative to take-off. The method
 * first narrows the results to the highest jump: two-legged jumps when bothGraph is set, otherwise
 * one per side. It then uses the template's combined unit types and the width of the combined raw
 * samples to decide which test-data items feed which side. For each item it cuts the raw samples
 * to a window around the jump, reads one column per sample and merges the values into one shared
 * dictionary keyed by normalized time. Values from different sides therefore meet in the same row
 * when their times are equal.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using MoreLinq.Extensions;
using Privivia.ObdeRex.Domain.Entities;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    public partial class ReportsData
    {
        /// <summary>
        /// Marked as a select method so a report's object data source can call it. Every branch
        /// below casts results to JumpTestResult, so that is the element type it must hold.
        /// </summary>
        [DataObjectMethodAttribute(System.ComponentModel.DataObjectMethodType.Select)]
        public List<JumpTestDataContainer> GetJumpTestGraphData(TestBase test, object[] results, bool bothGraph)
        {
            // Set when any combined unit type of the template is primary, which sends the data
            // selection below down the MultiTestData path.
            var isUnilateralJumpTest = false;

            // Keyed by time relative to take-off, divided by 1000, so every side that writes the
            // same time updates one shared row. Every early return hands back whatever rows it
            // holds at that point, which may be only part of the chart.
            var rowsByTime = new Dictionary<float, JumpTestDataContainer>();

            //If the results is empty then return the empty container. It's for not to throw the exception
            if (!results.Any())
            {
                // Gives back an empty list, so the report gets no rows instead of failing on the
                // casts and lookups below.
                return rowsByTime.Select(t => t.Value).ToList();
            }

            //Checking the template unit types of the test.
            if (test.ProtocolStep.Template.CombinedUnitTypes != null)
            {
                if (test.ProtocolStep.Template.CombinedUnitTypes.Any(t => t.IsPrimary))
                {
                    isUnilateralJumpTest = true;
                }
            }

            // Called before test.Data is read anywhere below.
            test.ExtendRawData();

            var filteredResults = new List<JumpTestResult>();

            if (bothGraph)
            {
                // MoreLINQ MaxBy yields every result that shares the top height, so a tie keeps
                // several two-legged results. Each of them is processed in turn, and a later one
                // overwrites earlier values at equal times.
                filteredResults = results.Cast<JumpTestResult>().Where(r => r.Side == TestSide.Both).Maxima(r => r.Height).ToList();
                if (!filteredResults.Any())
                {
                    return rowsByTime.Select(t => t.Value).ToList();
                }
            }

            else
            {
                // Only one-sided jumps are kept here; two-legged results are charted only when
                // bothGraph is set.
                filteredResults = results.Cast<JumpTestResult>().Where(r => r.Side == TestSide.Left || r.Side == TestSide.Right).ToList();
                if (!filteredResults.Any())
                {
                    return rowsByTime.Select(t => t.Value).ToList();
                }

                //There might be more than one result for every test side. This code gets the highest jump per test side. It's for showing report graphs correctly.
                var s = filteredResults.GroupBy(r => r.Side).OrderBy(g => g.Key);
                // Groups arrive in the order of their TestSide values, so this list ends up with
                // at most one result per side.
                var l = new List<JumpTestResult>();
                foreach (var jumpTestResults in s)
                {
                    // First picks one result among equal top heights, so each side contributes
                    // exactly one jump. Example: left heights 0.31 and 0.35 and a right height of
                    // 0.33 leave Left 0.35 and Right 0.33.
                    var maxByHeight = jumpTestResults.Maxima(r => r.Height).First();
                    l.Add(maxByHeight);
                }

                filteredResults = new List<JumpTestResult>(l);
            }

            // Declared outside the loop because the reactive-jump case reads it much later. It is
            // set for each result on the unilateral path and stays false on every other path.
            var isUnilateralData = false;

            foreach (var result in filteredResults)
            {
                var side = result.Side;
                // Pairs each data item with the side whose curve it will fill. The same item may
                // appear several times under different sides.
                var tupleList = new List<(TestSide Side, ITestData testData)>();

                //Checking whether chosen test is a unilateral jump test or not.
                if (isUnilateralJumpTest)
                {
                    // Items with no TemplateUnit are read as MultiTestData, and the chosen one is
                    // the item whose combined unit is primary.
                    var multiTestData = test.Data.FirstOrDefault(t => t.TemplateUnit == null && ((MultiTestData)t).CombinedTemplateUnit.IsPrimary);

                    // Only the first raw sample is looked at, and its column count decides the
                    // layout for the whole test.
                    var firstSample = multiTestData.RawData.FirstOrDefault();

                    // With fewer than 4 columns, the left and right curves come from the primary
                    // single-unit items. With 4 or more, the combined item alone serves every
                    // side.
                    isUnilateralData = firstSample.Value == null || firstSample.Value.Length < 4;

                    if (isUnilateralData)
                    {
                        // Collects the primary single-unit items plus the primary combined items;
                        // the side cases below pick from this list.
                        var primaryData = test.Data.Where(t => (t.TemplateUnit != null && t.TemplateUnit.IsPrimary) || t.TemplateUnit == null && ((MultiTestData)t).CombinedTemplateUnit.IsPrimary).ToList();

                        switch (side)
                        {
                            case TestSide.Both:
                            {
                                // For a two-legged result, the combined items go in first under
                                // their common unit's side, followed by the left and right single
                                // units, so one jump fills every curve.
                                foreach (var t in primaryData.Where(t => t is MultiTestData))
                                {
                                    tupleList.Add(((TestSide)t.CommonTempUnit.Side, t));
                                }

                                foreach (var t in primaryData.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Left))
                                {
                                    tupleList.Add(((TestSide)t.TemplateUnit.Side, t));
                                }

                                foreach (var t in primaryData.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Right))
                                {
                                    tupleList.Add(((TestSide)t.TemplateUnit.Side, t));
                                }

                                break;
                            }
                            
                            case TestSide.Left:
                            {
                                foreach (var t in primaryData.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Left))
                                {
                                    tupleList.Add(((TestSide)t.TemplateUnit.Side, t));
                                }

                                break;
                            }
                            
                            case TestSide.Right:
                            {
                                foreach (var t in primaryData.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Right))
                                {
                                    tupleList.Add(((TestSide)t.TemplateUnit.Side, t));
                                }

                                break;
                            }
                        }
                    }

                    else
                    {
                        switch (side)
                        {
                            case TestSide.Both:
                            {
                                // The same combined item serves all three sides; the reactive case
                                // below reads a different column for each side.
                                tupleList.Add((TestSide.Both, multiTestData));
                                tupleList.Add((TestSide.Left, multiTestData));
                                tupleList.Add((TestSide.Right, multiTestData));
                                break;
                            }
                            
                            case TestSide.Left:
                            {
                                tupleList.Add((TestSide.Left, multiTestData));
                                break;
                            }
                            
                            case TestSide.Right:
                            {
                                tupleList.Add((TestSide.Right, multiTestData));
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // For a non-combined test, every primary single-unit item is drawn on the
                    // result's own side.
                    foreach (var t in test.Data.Where(t => t.TemplateUnit != null && t.TemplateUnit.IsPrimary))
                    {
                        tupleList.Add((side, t));
                    }
                }

                // Returns the rows collected for earlier results as well, and any remaining
                // results are skipped.
                if (!tupleList.Any())
                {
                    return rowsByTime.Select(t => t.Value).ToList();
                }

                // The window starts 1000 timestamp units before result.Start so the lead-up to the
                // jump is charted. TimestampOffset moves the result times onto the keys of the raw
                // data. Example: Start 12000, End 12800 and an offset of 500 give keys 11500
                // through 13300 inclusive.
                const int leadIn = 1000;

                foreach (var (s, data) in tupleList)
                {
                    // Replaces the loop's side with the tuple's side, so the switches below fill
                    // the curve the tuple names rather than the side of the result.
                    side = s;

                    // Combined items have no TemplateUnit, so they fall back to 0, the
                    // reactive-jump case. Unit type ids other than 3 and 0 add no rows.
                    var unitTypeId = data.TemplateUnit?.UnitTypeMseId ?? 0;

                    //Getting the raw data of the jump.
                    var start = result.Start + test.TimestampOffset - leadIn;
                    var end = result.End + test.TimestampOffset;
                    var timeStampAtTakeOff = result.TimeStampAtTakeoff;
                    // Sorts the samples by timestamp key and keeps only the value arrays; column 0
                    // of each array is read again as its timestamp below.
                    var raw = data.RawData.Where(t => t.Key >= start && t.Key <= end).OrderBy(t => t.Key).Select(t => t.Value).ToList();

                    //Jumping out if there is no raw for the jump.
                    if (!raw.Any())
                    {
                        // One empty window ends the whole method, dropping the remaining tuples
                        // and results but keeping the rows gathered so far.
                        return rowsByTime.Select(t => t.Value).ToList();
                    }
                
                    switch (unitTypeId)
                    {
                        //Force Platform
                        case (int)UnitTypes.ForcePlate:
                        {
                            switch (side)
                            {
                                case TestSide.Both:
                                    foreach (var rOneData in raw)
                                    {
                                        if (rOneData.Length < 10) continue;

                                        // The force-platform value is read from column 9 of each
                                        // sample.
                                        var forceValue = (float)rOneData[9];
                                        // Gives time relative to take-off divided by 1000.
                                        // Example: a column 0 of 5250 with take-off at 5000 gives
                                        // 0.25, and a sample 400 units before take-off gives -0.4.
                                        var normalizedTime = ((int)rOneData[0] - timeStampAtTakeOff) / 1000F;

                                        //Getting the uncompleted container whose Time property is equal with current normalizedTime value.
                                        var kvp = rowsByTime.FirstOrDefault(t => t.Key == normalizedTime);

                                        // When no key matches, FirstOrDefault yields a default
                                        // pair whose Value is null, and this check catches that
                                        // case. The search scans every row and matches only on
                                        // exact float equality.
                                        if (kvp.IsDefault())
                                        {
                                            //We have to create the uncompleted container in this step.
                                            rowsByTime.Add(normalizedTime,new JumpTestDataContainer{Time = normalizedTime, BothData = forceValue});
                                        }
                                        else
                                        {
                                            //If we got the uncompleted container, adding right data to it.
                                            kvp.Value.BothData = forceValue;
                                        }
                                    }
                                    break;
                        
                                case TestSide.Left:
                                    foreach (var value in raw)
                                    {
                                        // Rows with fewer than 10 columns have no column 9 and are
                                        // skipped.
                                        if (value.Length < 10) continue;

                                        var forceValue = (float)value[9];
                                        var normalizedTime = ((int)value[0] - timeStampAtTakeOff) / 1000F;

                                        //Getting the uncompleted container whose Time property is equal with current normalizedTime value.
                                        var kvp = rowsByTime.FirstOrDefault(t => t.Key == normalizedTime);

                                        if (kvp.IsDefault())
                                        {
                                            //We have to create the uncompleted container in this step.
                                            rowsByTime.Add(normalizedTime,new JumpTestDataContainer{Time = normalizedTime, LeftData = forceValue});
                                        }
                                        else
                                        {
                                            //If we got the uncompleted container, adding right data to it.
                                            kvp.Value.LeftData = forceValue;
                                        }
                                    }
                                    break;
                        
                                case TestSide.Right:
                                    foreach (var value in raw)
                                    {
                                        // Same rule as for the left side: short rows are passed
                                        // over instead of being read.
                                        if (value.Length < 10) continue;

                                        var forceValue = (float)value[9];
                                        var normalizedTime = ((int)value[0] - (float)timeStampAtTakeOff) / 1000F;

                                        //Getting the uncompleted container whose Time property is equal with current normalizedTime value.
                                        var kvp = rowsByTime.FirstOrDefault(t => t.Key == normalizedTime);

                                        if (kvp.IsDefault())
                                        {
                                            //We have to create the uncompleted container in this step.
                                            rowsByTime.Add(normalizedTime,new JumpTestDataContainer{Time = normalizedTime, RightData = forceValue});
                                        }
                                        else
                                        {
                                            //If we got the uncompleted container, adding right data to it.
                                            kvp.Value.RightData = forceValue;
                                        }
                                    }
                                    break;
                            }

                            break;
                        } 
                 
                        //Reactive Jump
                        case 0:
                        {
                            var reactiveJumpTestData = data as MultiTestData;

                            //Finding the data index from the raw.
                            var indexToGetData = 0;

                            // Stays at column 0 unless a case below sets it.
                            if (isUnilateralData)
                            {
                                // Narrow samples of combined unit type 2 read column 2, and in
                                // this layout only the two-legged curve is drawn from them.
                                if (reactiveJumpTestData.CombinedTemplateUnit.CombinedUnitTypeId == 2)
                                {
                                    indexToGetData = 2;
                                }
                            }
                            else
                            {
                                // Wide samples of combined unit type 2 read column 4 for both
                                // legs. For the left and right sides the column comes from the
                                // data structure, with 5 and 6 as starting values.
                                if (reactiveJumpTestData.CombinedTemplateUnit.CombinedUnitTypeId == 2)
                                {
                                    switch (side)
                                    {
                                        case TestSide.Both:
                                            indexToGetData = 4;
                                            break;
                                
                                        case TestSide.Left:
                                        {
                                            // The structure is looked up only for the one-sided
                                            // cases. When it is null, the fixed column 5 is used.
                                            var structure = reactiveJumpTestData.GetDataStructure();
                                            indexToGetData = 5;

                                            if (structure != null)
                                            {
                                                var leftTemplateUnit = reactiveJumpTestData.CombinedTemplateUnit.TemplateUnits.FirstOrDefault(t => t.Side == BodySide.Left);

                                                if (leftTemplateUnit != null)
                                                {
                                                    var utId = leftTemplateUnit.Id;
                                                    // The structure pairs template unit ids with
                                                    // positions, and the column is the position plus 3.
                                                    // Example: a left unit at position 2 reads column 5.
                                                    indexToGetData = structure.FirstOrDefault(t => t.Item1 == utId).Item2 + 3;
                                                }
                                            }

                                            break;
                                        }
                                
                                        case TestSide.Right:
                                        {
                                            var structure = reactiveJumpTestData.GetDataStructure();
                                            indexToGetData = 6;

                                            if (structure != null)
                                            {
                                                var rightTemplateUnit = reactiveJumpTestData.CombinedTemplateUnit.TemplateUnits.FirstOrDefault(t => t.Side == BodySide.Right);

                                                if (rightTemplateUnit != null)
                                                {
                                                    var utId = rightTemplateUnit.Id;
                                                    // Same lookup as for the left side. Example: a right
                                                    // unit at position 3 reads column 6, which matches
                                                    // the starting value.
                                                    indexToGetData = structure.FirstOrDefault(t => t.Item1 == utId).Item2 + 3;
                                                }
                                            }

                                            break;
                                        }
                                    }
                                }
                            }

                            //Unilateral data only fills the graph of both sides here.
                            if (isUnilateralData && side != TestSide.Both)
                            {
                                // Leaves the reactive case for one-sided tuples in the narrow
                                // layout. Their left and right rows come only from the single-unit
                                // items, which are handled by the case for their own unit type.
                                break;
                            }

                            // Fills the rows just as the force-platform case does, but reads the
                            // column chosen above instead of column 9.
                            switch (side)
                            {
                                case TestSide.Both:
                                    foreach (var value in raw)
                                    {
                                        // Uses the same key formula as the force-platform case, so
                                        // reactive and force values taken at one moment land in
                                        // one row.
                                        var normalizedTime = ((int)value[0] - (float)timeStampAtTakeOff) / 1000F;

                                        //Getting the uncompleted container whose Time property is equal with current normalizedTime value.
                                        var kvp = rowsByTime.FirstOrDefault(t => t.Key == normalizedTime);

                                        // A missing time creates a new row that has only this side
                                        // filled; other sides may fill it later.
                                        if (kvp.IsDefault())
                                        {
                                            //We have to create the uncompleted container in this step.
                                            rowsByTime.Add(normalizedTime,new JumpTestDataContainer{Time = normalizedTime, BothData = (float)value[indexToGetData]});
                                        }
                                        else
                                        {
                                            //If we got the uncompleted container, adding right data to it.
                                            kvp.Value.BothData = (float)value[indexToGetData];
                                        }
                                    }
                                    break;
                        
                                case TestSide.Left:
                                    foreach (var value in raw)
                                    {
                                        var normalizedTime = ((int)value[0] - (float)timeStampAtTakeOff) / 1000F;

                                        //Getting the uncompleted container whose Time property is equal with current normalizedTime value.
                                        var kvp = rowsByTime.FirstOrDefault(t => t.Key == normalizedTime);

                                        if (kvp.IsDefault())
                                        {
                                            //We have to create the uncompleted container in this step.
                                            rowsByTime.Add(normalizedTime,new JumpTestDataContainer{Time = normalizedTime, LeftData = (float)value[indexToGetData]});
                                        }
                                        else
                                        {
                                            //If we got the uncompleted container, adding right data to it.
                                            kvp.Value.LeftData = (float)value[indexToGetData];
                                        }
                                    }
                                    break;
                        
                                case TestSide.Right:
                                    foreach (var value in raw)
                                    {
                                        var normalizedTime = ((int)value[0] - (float)timeStampAtTakeOff) / 1000F;

                                        //Getting the uncompleted container whose Time property is equal with current normalizedTime value.
                                        var kvp = rowsByTime.FirstOrDefault(t => t.Key == normalizedTime);

                                        if (kvp.IsDefault())
                                        {
                                            //We have to create the uncompleted container in this step.
                                            rowsByTime.Add(normalizedTime,new JumpTestDataContainer{Time = normalizedTime, RightData = (float)value[indexToGetData]});
                                        }
                                        else
                                        {
                                            //If we got the uncompleted container, adding right data to it.
                                            kvp.Value.RightData = (float)value[indexToGetData];
                                        }
                                    }
                                    break;
                            }
                            
                            break;
                        }
                    }
                }
            }

            // No sort by Time is applied here, so the rows come back in the dictionary's
            // enumeration order.
            return rowsByTime.Select(t => t.Value).ToList();
        }
    }
}
