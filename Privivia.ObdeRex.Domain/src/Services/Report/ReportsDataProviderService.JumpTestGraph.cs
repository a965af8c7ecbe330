/*
 * Builds time-aligned jump curves for a report from a test's raw sensor rows and its jump results.
 * It keeps the highest Both-side jump, or the highest Left and the highest Right jump, and for
 * each kept result pairs the curve sides to fill with the test data items to read, depending on
 * whether the template has a primary combined unit and how wide that unit's rows are. For each
 * pair it cuts the raw rows to a window around the jump, shifts each row's time so takeoff becomes
 * zero, and writes one column into a container keyed by that time. Containers are shared across
 * pairs, so one instant can carry Both, Left and Right values. Raw rows are read only after
 * ExtendRawDataAsync has loaded them.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports;
using Privivia.ObdeRex.Domain.Entities.Reports.DataEntities;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Helpers;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using NHibernate;
using NHibernate.Mapping;


#endregion

namespace Privivia.ObdeRex.Domain.Services.Report
{
    /// <summary>
    ///     Сервис получения данных для отображения на сгенерированных графиках
    /// </summary>
    public partial class ReportsDataProviderService
    {
        #region Методы

        /// <summary>
        /// Returns one JumpTestDataContainer per distinct aligned time. Any empty stage returns the
        /// containers collected so far, which is an empty list when it happens before the first
        /// result is processed.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public async Task<List<JumpTestDataContainer>> GetJumpTestGraphData(TestBase test, object[] results,
            bool bothGraph)
        {
            // Set when the template lists a primary combined unit type. It decides below whether
            // curves come from the combined data item or from per-unit data items.
            bool dualSensor = false;
            // Keyed by aligned time so values from different data items at the same instant merge
            // into one container. Keys are matched by exact float equality.
            Dictionary<float, JumpTestDataContainer> resultList = new();
            if (!results.Any())
            {
                return resultList.Select(rl => rl.Value).ToList();
            }

            if (test.ProtocolStep.Template.CombinedUnitTypes != null &&
                test.ProtocolStep.Template.CombinedUnitTypes.Any(t => t.IsPrimary))
            {
                dualSensor = true;
            }

            // Loads raw rows onto the test's data items; every RawData read below depends on this
            // call running first.
            await test.ExtendRawDataAsync();
            List<JumpTestResult> cropedResults = new();
            //BothGraph
            if (bothGraph)
            {
                // Keeps only the Both-side result with the greatest Height; Left and Right results
                // are ignored in this mode.
                cropedResults.AddSafely(results.Cast<JumpTestResult>().Where(r => r.Side == TestSide.Both).MaxBy(r => r.Height));
                if (!cropedResults.Any())
                {
                    return resultList.Select(rl => rl.Value).ToList();
                }
            }
            else
            {
                // Per-leg mode ignores Both results entirely.
                cropedResults = results.Cast<JumpTestResult>().Where(r => r.Side is TestSide.Left or TestSide.Right)
                    .ToList();
                if (!cropedResults.Any())
                {
                    return resultList.Select(rl => rl.Value).ToList();
                }

                // Grouping by Side and taking each group's highest jump leaves at most one Left
                // and one Right result, ordered by the Side enum value. Example: Left heights 30
                // and 34 with Right 31 keep Left 34 and Right 31.
                var group = cropedResults.GroupBy(r => r.Side).OrderBy(g => g.Key);
                List<JumpTestResult> selected = [];
                foreach (var g in group)
                {
                    var best = g.MaxBy(r => r.Height);
                    selected.Add(best);
                }

                cropedResults = new List<JumpTestResult>(selected);
            }

            // Set per result in dual-sensor mode and read again in the data loop to choose which
            // item writes which curve; it stays false without a primary combined unit.
            bool mx = false;
            foreach (JumpTestResult cr in cropedResults)
            {
                TestSide t = cr.Side;
                // Pairs of the curve side to fill and the data item whose rows feed it.
                List<(TestSide, ITestData)> data = new();

#region IHeightFtestData

                if (dualSensor)
                {
                    // The primary combined item is the one without a TemplateUnit whose
                    // CombinedTemplateUnit is primary; the cast expects every item without a
                    // TemplateUnit to be MultiTestData.
                    ITestData tempUnitTestData = test.Data.FirstOrDefault(t => t.TemplateUnit == null && ((MultiTestData)t).CombinedTemplateUnit.IsPrimary);
                    var rowExample = tempUnitTestData.RawData.FirstOrDefault();
                    // The width of the combined item's first raw row picks the layout: fewer than
                    // 4 values, or no row at all, sets mx, where leg curves come from per-unit
                    // items instead of the combined item.
                    mx = rowExample.Value == null || rowExample.Value.Length < 4;

                    if (mx)
                    {
                        // Collects primary per-unit items and primary combined items in one list,
                        // so the cases below can choose among both kinds.
                        var allPrimary = test.Data.Where(t => t.TemplateUnit != null && t.TemplateUnit.IsPrimary || (t.TemplateUnit == null && ((MultiTestData)t).CombinedTemplateUnit.IsPrimary)).ToList();
                        switch (t)
                        {
                            // For a Both result, combined items are paired with the side cast from
                            // their CommonTempUnit, then left per-unit items and right per-unit
                            // items with their own sides.
                            case TestSide.Both:
                                foreach (var testData in allPrimary.Where(t => t is MultiTestData))
                                {
                                    data.Add(((TestSide)testData.CommonTempUnit.Side, testData));
                                }

                                foreach (var testData in allPrimary.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Left))
                                {
                                    data.Add(((TestSide)testData.TemplateUnit.Side, testData));
                                }

                                foreach (var testData in allPrimary.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Right))
                                {
                                    data.Add(((TestSide)testData.TemplateUnit.Side, testData));
                                }

                                break;
                            case TestSide.Left:
                                foreach (var testData in allPrimary.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Left))
                                {
                                    data.Add(((TestSide)testData.TemplateUnit.Side, testData));
                                }

                                break;
                            case TestSide.Right:
                                foreach (var testData in allPrimary.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Right))
                                {
                                    data.Add(((TestSide)testData.TemplateUnit.Side, testData));
                                }

                                break;
                        }
                        
                    }
                    else
                    {
                        // With wide combined rows the single combined item feeds every curve: a
                        // Both result fills all three, a leg result only its own.
                        switch (t)
                        {
                            case TestSide.Both:
                                data.Add((TestSide.Both, tempUnitTestData));
                                data.Add((TestSide.Left, tempUnitTestData));
                                data.Add((TestSide.Right, tempUnitTestData));
                                break;
                            case TestSide.Left:
                                data.Add((TestSide.Left, tempUnitTestData));
                                break;
                            case TestSide.Right:
                                data.Add((TestSide.Right, tempUnitTestData));
                                break;
                        }
                    }

                }
                else
                {
                    // Without a primary combined unit, each primary per-unit item is paired with
                    // the result's own side.
                    foreach (var testData in test.Data.Where(t => t.TemplateUnit != null && t.TemplateUnit.IsPrimary))
                    {
                        data.Add((t, testData));
                    }
                }

#endregion
                
                // An empty pairing ends the whole method, returning points gathered from earlier
                // results.
                if (!data.Any())
                {
                    return resultList.Select(t => t.Value).ToList();
                }
            
                // The window opens this many raw time units before the result's start, giving the
                // curve a lead-in before the jump.
                int preBarrier = 1000;
                
                foreach (var ctx in data)
                {
                    ITestData d = ctx.Item2;
                    // From here t names the curve being filled, which can differ from the result's
                    // side in the Both cases above.
                    t = ctx.Item1;
                    // Combined items have no TemplateUnit and get id 0; per-unit items carry their
                    // unit type id, and only ids 0 and 3 write anything below.
                    int utId = d.TemplateUnit != null ? d.TemplateUnit.UnitTypeMseId : 0;

                    // Start and end are shifted by the test's TimestampOffset. Example: Start
                    // 2000, End 2600 and offset 500 keep rows with keys 1500 through 3100
                    // inclusive.
                    int start = cr.Start + test.TimestampOffset - preBarrier;
                    int end = cr.End + test.TimestampOffset;
                    int tOff = cr.TimeStampAtTakeoff;
                    // Rows are ordered by key and only their value arrays are kept; index 0 of
                    // each array holds the row time used for alignment.
                    List<object[]> data20ms = d.RawData.Where(t => t.Key >= start && t.Key <= end)
                        .OrderBy(t => t.Key)
                        .Select(t => t.Value).ToList();

                    // No rows inside the window also ends the whole method with the points
                    // collected so far.
                    if (!data20ms.Any())
                    {
                        return resultList.Select(t => t.Value).ToList();
                    }

                    if (utId == 0)
                    {
                        MultiTestData mtd = d as MultiTestData;
                        int arrayIndex = 0;
                        // In mx mode a combined item writes only the Both curve, from column 0 or
                        // from column 2 when CombinedUnitTypeId is 2, then moves to the next pair;
                        // leg curves in this mode come from per-unit items.
                        if (mx)
                        {
                            
                            if (mtd.CombinedTemplateUnit.CombinedUnitTypeId == Constants.DualForcePlate)
                            {
                                arrayIndex = 2;
                            }

                            if (t == TestSide.Both)
                            {
                                foreach (object[] mpd in data20ms)
                                {
                                    float value = (float)mpd[arrayIndex];
                                    // Aligned time is the row time minus the takeoff stamp,
                                    // divided by 1000. Example: row time 5250 with takeoff 5000
                                    // gives 0.25, and rows before takeoff give negative times.
                                    float time = ((int)mpd[0] - tOff) / 1000f;
                                    // Linear search of the dictionary by key. When IsDefault
                                    // reports the returned pair as default, a new container is
                                    // added; otherwise the existing container gets this curve's
                                    // value.
                                    var exists = resultList.FirstOrDefault(t => t.Key == time);
                                    if (exists.IsDefault())
                                    {
                                        resultList.Add(time,
                                            new JumpTestDataContainer() { Time = time, BothData = value });
                                    }
                                    else
                                    {
                                        exists.Value.BothData = value;
                                    }
                                }   
                            }
                            
                            continue;
                        }

                        // For wide rows with CombinedUnitTypeId 2, Both reads column 4, Left
                        // column 5 and Right column 6 unless the data structure gives a column;
                        // with any other type id arrayIndex stays 0.
                        if (mtd.CombinedTemplateUnit.CombinedUnitTypeId == Constants.DualForcePlate)
                        {
                            switch (t)
                            {
                                case TestSide.Both:
                                    arrayIndex = 4;
                                    break;
                                case TestSide.Left:
                                    var tuListLeft = mtd.GetDataStructure();
                                    arrayIndex = 5;
                                    if (tuListLeft != null)
                                    {
                                        var leftTemplate =
                                            mtd.CombinedTemplateUnit.TemplateUnits.FirstOrDefault(t =>
                                                t.Side == BodySide.Left);
                                        if (leftTemplate != null)
                                        {
                                            int lId = leftTemplate.Id;
                                            // When GetDataStructure lists the left template unit,
                                            // its column is the listed position plus 3. Example:
                                            // position 2 gives column 5.
                                            arrayIndex = tuListLeft.FirstOrDefault(t => t.Item1 == lId).Item2 + 3;
                                        }
                                    }
                                   

                                    break;
                                case TestSide.Right:
                                    var tuListRight = mtd.GetDataStructure();
                                    arrayIndex = 6;
                                    if (tuListRight != null)
                                    {
                                        var rightTemplate =
                                            mtd.CombinedTemplateUnit.TemplateUnits.FirstOrDefault(t =>
                                                t.Side == BodySide.Right);
                                        if (rightTemplate != null)
                                        {
                                            int lId = rightTemplate.Id;
                                            // Same lookup for the right template unit, replacing
                                            // the default column 6 with its listed position plus
                                            // 3.
                                            arrayIndex = tuListRight.FirstOrDefault(t => t.Item1 == lId).Item2 + 3;
                                        }
                                    }
                               
                                    break;
                            }

                        }

                        // Writes the chosen column into the field for the current curve, so a
                        // later pair at the same instant overwrites an earlier value for that
                        // curve only.
                        switch (t)
                        {
                            case TestSide.Both:
                                foreach (object[] mpd in data20ms)
                                {
                                    float value = (float)mpd[arrayIndex];
                                    float time = ((int)mpd[0] - tOff) / 1000f;
                                    var exists = resultList.FirstOrDefault(t => t.Key == time);
                                    if (exists.IsDefault())
                                    {
                                        resultList.Add(time,
                                            new JumpTestDataContainer() { Time = time, BothData = value });
                                    }
                                    else
                                    {
                                        exists.Value.BothData = value;
                                    }
                                }

                                break;
                            case TestSide.Left:
                                foreach (object[] mpd in data20ms)
                                {
                                    float value = (float)mpd[arrayIndex];
                                    float time = ((int)mpd[0] - tOff) / 1000f;
                                    var exists = resultList.FirstOrDefault(t => t.Key == time);
                                    if (exists.IsDefault())
                                    {
                                        resultList.Add(time,
                                            new JumpTestDataContainer() { Time = time, LeftData = value });
                                    }
                                    else
                                    {
                                        exists.Value.LeftData = value;
                                    }
                                }

                                break;
                            case TestSide.Right:
                                foreach (object[] mpd in data20ms)
                                {
                                    float value = (float)mpd[arrayIndex];
                                    float time = ((int)mpd[0] - tOff) / 1000f;
                                    var exists = resultList.FirstOrDefault(t => t.Key == time);
                                    if (exists.IsDefault())
                                    {
                                        resultList.Add(time,
                                            new JumpTestDataContainer() { Time = time, RightData = value });
                                    }
                                    else
                                    {
                                        exists.Value.RightData = value;
                                    }
                                }

                                break;
                        }
                    }
                    else if (utId == Constants.MSE_FPL_01)
                    {
                        // Rows of unit type 3 read column 9 for every curve, so the side only
                        // decides which field receives it.
                        switch (t)
                        {
                            case TestSide.Both:
                                foreach (object[] row in data20ms)
                                {
                                    if (row.Length < 10)
                                    {
                                        continue;
                                    }

                                    float value = (float)row[9];
                                    float time = ((int)row[0] - tOff) / 1000f;
                                    var exists = resultList.FirstOrDefault(t => t.Key == time);
                                    if (exists.IsDefault())
                                    {
                                        resultList.Add(time,
                                            new JumpTestDataContainer() { Time = time, BothData = value });
                                    }
                                    else
                                    {
                                        exists.Value.BothData = value;
                                    }
                                }

                                break;
                            case TestSide.Left:
                                foreach (object[] row in data20ms)
                                {
                                    // Like the Both curve, leg curves skip rows too short to hold
                                    // column 9 instead of failing on them.
                                    if (row.Length < 10)
                                    {
                                        continue;
                                    }

                                    float value = (float)row[9];
                                    float time = ((int)row[0] - tOff) / 1000f;
                                    var exists = resultList.FirstOrDefault(t => t.Key == time);
                                    if (exists.IsDefault())
                                    {
                                        resultList.Add(time,
                                            new JumpTestDataContainer() { Time = time, LeftData = value });
                                    }
                                    else
                                    {
                                        exists.Value.LeftData = value;
                                    }
                                }

                                break;
                            case TestSide.Right:
                                foreach (object[] row in data20ms)
                                {
                                    if (row.Length < 10)
                                    {
                                        continue;
                                    }

                                    float value = (float)row[9];
                                    float time = ((int)row[0] - tOff) / 1000f;
                                    var exists = resultList.FirstOrDefault(t => t.Key == time);
                                    if (exists.IsDefault())
                                    {
                                        resultList.Add(time,
                                            new JumpTestDataContainer() { Time = time, RightData = value });
                                    }
                                    else
                                    {
                                        exists.Value.RightData = value;
                                    }
                                }

                                break;
                        }
                    }
                }
            }

            // Containers come back in dictionary enumeration order; nothing here sorts them by
            // time.
            return resultList.Select(t => t.Value).ToList();
        }
        #endregion
    }
}
