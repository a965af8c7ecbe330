/*
 * Turns one test and its result objects into time-aligned chart rows. The method first picks a
 * sensor layout from the test's template. It then chooses which trials to draw and pairs each
 * trial with the data streams and the column (Both, Left or Right) that each stream should fill.
 * For each pair it cuts the raw samples to the trial's Start..End window, picks one element per
 * sample from the unit's measurement id and the side, and writes it into a dictionary keyed by
 * shifted time. The dictionary and the isUnilateralData flag are shared across all trials, so samples from
 * different sides at equal times land in one row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects;
using MoreLinq;
using TestBase = Privivia.ObdeRex.Domain.Entities.Tests.TestBase;
using IsoTestDataContainer = Privivia.ObdeRex.Domain.Entities.Reports.DataEntities.IsoTestDataContainer;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    public partial class ReportsData
    {
        /// <summary>
        /// Returns one IsoTestDataContainer per distinct time value, with BothData, LeftData and
        /// RightData filled by whichever pairs hit that time. Every path casts results to
        /// IsometricStrengthTestResult. With bothGraph true, only the strongest Both-side trials
        /// are drawn. With it false, the method draws the strongest Left trial and the strongest
        /// Right trial from tests that had no Both entry. The attribute marks the method as a
        /// select method for object data sources.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<IsoTestDataContainer> GetIsoTestGraphData(TestBase test, object[] results, bool bothGraph)
        {
            // Default layout, kept when the template has no primary combined unit type and no
            // primary unit type with UnitTypeMseId 16.
            var sensorVariant = SensorVariant.SensorL;
            // Keyed by the time computed from each sample, so all sides and streams written at the
            // same time share one container. The lookups below scan the entries by key instead of
            // using the indexer.
            var dict = new Dictionary<float, IsoTestDataContainer>();

            // Empty results give an empty list before the template or the test data are touched.
            if (!results.Any())
                return dict.Select(rl => rl.Value).ToList();

            // The checks run in order, so a primary combined unit type wins over a primary unit
            // type with UnitTypeMseId 16. The null check covers only CombinedUnitTypes; UnitTypes
            // is read without one.
            if (test.ProtocolStep.Template.CombinedUnitTypes != null && test.ProtocolStep.Template.CombinedUnitTypes.Any(t => t.IsPrimary))
            {
                sensorVariant = SensorVariant.SensorsLR;
            }
            else if (test.ProtocolStep.Template.UnitTypes.Any(ut => ut.IsPrimary && ut.UnitTypeMseId == 16))
            {
                sensorVariant = SensorVariant.SensorA;
            }
            // else SensorVariant.SensorL

            test.ExtendRawData();

            // Trials to draw. The list starts empty so that the else branch can append to it.
            // Filling it comes after test.ExtendRawData(), so test.Data is read only after that call.
            var testResults = new List<IsometricStrengthTestResult>();
            if (bothGraph)
            {
                // Keeps the Both-side trials with the highest MaximumForce: for forces 80, 150 and
                // 120, only the 150 trial is kept.
                testResults = results.Cast<IsometricStrengthTestResult>()
                                    .Where(r => r.Side == TestSide.Both)
                                    .Maxima(r => r.MaximumForce)
                                    .ToList();
            }
            else
            {
                //remove test that were classified as bilateral, but as only one step was present
                var bilateralTests =
                    results.Cast<IsometricStrengthTestResult>()
                           .GroupBy(t => t.TestNumber)
                           .Where(g => g.All(e => e.Side != TestSide.Both))
                           .SelectMany(t => t);

                // Picks one winner per side among the kept tests. Take test 1 with Left 100 and
                // Right 90, test 2 with Both 150, and test 3 with Left 120. The filter above drops
                // test 2, and the winners are Left 120 from test 3 and Right 90 from test 1.
                var maxLeftRight = bilateralTests.GroupBy(r => r.Side)
                                                 .Select(rGroup => rGroup.ToList().Maxima(r => r.MaximumForce).Single());
                testResults.AddRange(maxLeftRight);
                // Sorting by Side fixes the order in which the sides are written, whatever the
                // order in results.
                testResults = testResults.OrderBy(r => r.Side).ToList();
            }

            // Set only in the SensorsLR branch and read in measurement case 0. It keeps its value
            // between trials, so a trial sees the last value assigned.
            var isUnilateralData = false;
            foreach (var r in testResults)
            {
                // Starts as the trial's side and is replaced by each pair's side before that
                // pair's samples are written.
                var side = r.Side;
                // Each pair names the chart column (Both, Left or Right) and the stream whose
                // samples fill it. One stream may appear in several pairs.
                var dataPairTuples = new List<(TestSide, ITestData)>();

                switch (sensorVariant)
                {
                    case SensorVariant.SensorL:
                        // Every primary stream with a TemplateUnit is drawn on the trial's own
                        // side; streams without a TemplateUnit are skipped.
                        foreach (ITestData data in test.Data.Where(t => t.TemplateUnit != null && t.TemplateUnit.IsPrimary))
                            dataPairTuples.Add((side, data));
                        break;
                    case SensorVariant.SensorA:
                        // Only the first primary stream is used. A Both trial fills all three
                        // columns from that one stream, and case 16 below later gives each column
                        // its own element. A Left or Right trial fills only its own column.
                        var testData = test.Data.FirstOrDefault(t => t.TemplateUnit != null && t.TemplateUnit.IsPrimary);
                        switch (side)
                        {
                            case TestSide.Both:
                                dataPairTuples.Add((TestSide.Both, testData));
                                dataPairTuples.Add((TestSide.Left, testData));
                                dataPairTuples.Add((TestSide.Right, testData));
                                break;

                            case TestSide.Left:
                                dataPairTuples.Add((TestSide.Left, testData));
                                break;

                            case TestSide.Right:
                                dataPairTuples.Add((TestSide.Right, testData));
                                break;
                        }

                        break;

                    case SensorVariant.SensorsLR:
                        // Takes the first stream with no TemplateUnit whose combined unit is
                        // primary. Because its TemplateUnit is null, it later reaches measurement
                        // case 0.
                        var testMultiData = test.Data.FirstOrDefault(t => t.TemplateUnit == null && ((MultiTestData)t).CombinedTemplateUnit.IsPrimary);

                        // The length of the first sample decides the layout. Fewer than four
                        // values set isUnilateralData; four or more mean the combined stream alone feeds every
                        // column.
                        var rawData = testMultiData.RawData.FirstOrDefault();
                        //check if RawData contains 3 or 4 items
                        isUnilateralData = rawData.Value == null || rawData.Value.Length < 4;
                        if (isUnilateralData)
                        {
                            // With isUnilateralData, both the primary single-unit streams and the primary
                            // combined stream are gathered, and each keeps its own side.
                            var tests = test.Data.Where(t => (t.TemplateUnit != null && t.TemplateUnit.IsPrimary) ||
                                                             (t.TemplateUnit == null && ((MultiTestData)t).CombinedTemplateUnit.IsPrimary))
                                            .ToList();
                            switch (side)
                            {
                                case TestSide.Both:
                                    // For a Both trial, the combined streams are drawn on the side
                                    // cast from CommonTempUnit.Side. The left and right single
                                    // units are then drawn on their template sides, so one trial
                                    // can fill all three columns.
                                    foreach (var combinedTempTest in tests.Where(t => t is MultiTestData))
                                    {
                                        dataPairTuples.Add(((TestSide)combinedTempTest.CommonTempUnit.Side, combinedTempTest));
                                    }

                                    foreach (var combinedTempTest in tests.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Left))
                                    {
                                        dataPairTuples.Add(((TestSide)combinedTempTest.TemplateUnit.Side, combinedTempTest));
                                    }

                                    foreach (var combinedTempTest in tests.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Right))
                                    {
                                        dataPairTuples.Add(((TestSide)combinedTempTest.TemplateUnit.Side, combinedTempTest));
                                    }

                                    break;

                                case TestSide.Left:
                                    // A Left trial draws only the left single unit; the combined
                                    // stream is not used.
                                    foreach (var combinedTempTest in tests.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Left))
                                    {
                                        dataPairTuples.Add(((TestSide)combinedTempTest.TemplateUnit.Side, combinedTempTest));
                                    }

                                    break;

                                case TestSide.Right:
                                    // A Right trial draws only the right single unit, the same way
                                    // as the Left case.
                                    foreach (var combinedTempTest in tests.Where(t => t.TemplateUnit != null && t.TemplateUnit.Side == BodySide.Right))
                                        dataPairTuples.Add(((TestSide)combinedTempTest.TemplateUnit.Side, combinedTempTest));
                                    break;
                            }
                        }
                        else
                        {
                            switch (side)
                            {
                                // Without isUnilateralData, the one combined stream feeds every requested
                                // column, and case 0 chooses a different element for each side.
                                case TestSide.Both:
                                    dataPairTuples.Add((TestSide.Both, testMultiData));
                                    dataPairTuples.Add((TestSide.Left, testMultiData));
                                    dataPairTuples.Add((TestSide.Right, testMultiData));
                                    break;

                                case TestSide.Left:
                                    dataPairTuples.Add((TestSide.Left, testMultiData));
                                    break;

                                case TestSide.Right:
                                    dataPairTuples.Add((TestSide.Right, testMultiData));
                                    break;
                            }
                        }
                        break;
                }

                // A trial with no pairs ends the method. It returns the rows that earlier trials
                // already added, and later trials are not processed.
                if (!dataPairTuples.Any())
                    return dict.Select(t => t.Value).ToList();

                foreach (var (dataPairSide, testData) in dataPairTuples)
                {
                    // From here on, side equals the pair's column, which cases 16 and 0 switch on.
                    side = dataPairSide;
                    // Streams without a TemplateUnit get 0, which sends them to the
                    // combined-stream handling in case 0.
                    var templateUnitMeasurementMseId = testData.TemplateUnit?.UnitTypeMseId ?? 0;
                    var start = r.Start;
                    var end = r.End;
                    var timestampOffset = r.TimestampOffset;
                    // Keeps the samples whose key lies within Start..End, both ends included, in
                    // key order. Element 0 of each sample is the timestamp used for the chart
                    // time.
                    var rawData = testData.RawData.Where(t => t.Key >= start && t.Key <= end)
                                          .OrderBy(t => t.Key)
                                          .Select(t => t.Value)
                                          .ToList();
                    // An empty window stops all further work and returns the rows gathered so far,
                    // which may already hold data from earlier pairs or trials.
                    if (!rawData.Any())
                    {
                        //there is no force data in this interval, return empty dict and graph will be flat
                        return dict.Select(t => t.Value).ToList();
                    }

                    // Chooses which element of each sample is drawn. Any id other than 2, 14, 3,
                    // 16 or 0 writes nothing for this pair.
                    switch (templateUnitMeasurementMseId)
                    {
                        //isometric strength testing
                        case 2:
                        case 14:
                            if (rawData.Any())
                            {
                                switch (dataPairSide)
                                {
                                    case TestSide.Both:
                                        foreach (var item in rawData)
                                        {
                                            // Element 1 is drawn. The time is the sample's
                                            // timestamp minus the trial's TimestampOffset, divided
                                            // by 1000: a timestamp of 2500 with an offset of 500
                                            // gives 2.0.
                                            var force = (float)item[1];
                                            var time = ((int)item[0] - timestampOffset) / 1000f;
                                            // If a row with exactly this float time exists, only
                                            // this side's field is overwritten, and values stored
                                            // by other sides stay. Otherwise a new row holds just
                                            // this side.
                                            var existingTime = dict.FirstOrDefault(t => t.Key == time);
                                            if (existingTime.IsDefault())
                                                dict.Add(time, new IsoTestDataContainer
                                                    { Time = time, BothData = force });
                                            else
                                                existingTime.Value.BothData = force;
                                        }

                                        break;

                                    case TestSide.Left:
                                        foreach (var item in rawData)
                                        {
                                            // Uses the same merge as the Both branch but writes
                                            // LeftData. A later sample with an equal time
                                            // overwrites the earlier value.
                                            var force = (float)item[1];
                                            var time = ((int)item[0] - timestampOffset) / 1000f;
                                            var existingTime = dict.FirstOrDefault(t => t.Key == time);
                                            if (existingTime.IsDefault())
                                                dict.Add(time, new IsoTestDataContainer
                                                    { Time = time, LeftData = force });
                                            else
                                                existingTime.Value.LeftData = force;
                                        }

                                        break;

                                    case TestSide.Right:
                                        foreach (var item in rawData)
                                        {
                                            // Uses the same merge but writes RightData, so left
                                            // and right samples at equal times share one row.
                                            var force = (float)item[1];
                                            var time = ((int)item[0] - timestampOffset) / 1000f;
                                            var existingTime = dict.FirstOrDefault(t => t.Key == time);
                                            if (existingTime.IsDefault())
                                                dict.Add(time, new IsoTestDataContainer
                                                    { Time = time, RightData = force });
                                            else
                                                existingTime.Value.RightData = force;
                                        }

                                        break;
                                }
                            }

                            break;

                        case (int)UnitTypes.ForcePlate:
                            switch (dataPairSide)
                            {
                                case TestSide.Both:
                                    foreach (var item in rawData)
                                    {
                                        // Element 9 of each sample is drawn for every side, with
                                        // the same time shift and merge as the case above.
                                        var angle = (float)item[9];
                                        var time = ((int)item[0] - timestampOffset) / 1000f;

                                        var existingTime = dict.FirstOrDefault(t => t.Key == time);
                                        if (existingTime.IsDefault())
                                            dict.Add(time, new IsoTestDataContainer
                                                { Time = time, BothData = angle });
                                        else
                                            existingTime.Value.BothData = angle;
                                    }

                                    break;

                                case TestSide.Left:
                                    foreach (var item in rawData)
                                    {
                                        var angle = (float)item[9];
                                        var time = ((int)item[0] - timestampOffset) / 1000f;

                                        var existingTime = dict.FirstOrDefault(t => t.Key == time);
                                        if (existingTime.IsDefault())
                                            dict.Add(time, new IsoTestDataContainer
                                                { Time = time, LeftData = angle });
                                        else
                                            existingTime.Value.LeftData = angle;
                                    }

                                    break;

                                case TestSide.Right:
                                    foreach (var item in rawData)
                                    {
                                        var angle = (float)item[9];
                                        var time = ((int)item[0] - timestampOffset) / 1000f;

                                        var existingTime = dict.FirstOrDefault(t => t.Key == time);
                                        if (existingTime.IsDefault())
                                            dict.Add(time, new IsoTestDataContainer
                                                { Time = time, RightData = angle });
                                        else
                                            existingTime.Value.RightData = angle;
                                    }

                                    break;
                            }

                            break;

                        case 16:
                            {
                                // The element depends on the side: 5 for Both, 6 for Left and 7
                                // for Right. Under SensorA, a Both trial sends one stream three
                                // times, so one row gets elements 5, 6 and 7 in its three fields.
                                var index = 0;
                                switch (side)
                                {
                                    case TestSide.Both:
                                        index = 5;
                                        break;

                                    case TestSide.Left:
                                        index = 6;
                                        break;

                                    case TestSide.Right:
                                        index = 7;
                                        break;
                                }

                                switch (side)
                                {
                                    case TestSide.Both:
                                        foreach (var item in rawData)
                                        {
                                            var time = ((int)item[0] - timestampOffset) / 1000f;
                                            var existingTime = dict.FirstOrDefault(t => t.Key == time);
                                            // Merges element index into the Both field by time, as
                                            // the other cases do; the Left and Right branches
                                            // below do the same for their own fields.
                                            if (existingTime.IsDefault())
                                                dict.Add(time,
                                                    new IsoTestDataContainer
                                                        { Time = time, BothData = (float)item[index] });
                                            else
                                                existingTime.Value.BothData = (float)item[index];
                                        }

                                        break;

                                    case TestSide.Left:
                                        foreach (var item in rawData)
                                        {
                                            var time = ((int)item[0] - timestampOffset) / 1000f;
                                            var existingTime = dict.FirstOrDefault(t => t.Key == time);
                                            if (existingTime.IsDefault())
                                                dict.Add(time,
                                                    new IsoTestDataContainer
                                                        { Time = time, LeftData = (float)item[index] });
                                            else
                                                existingTime.Value.LeftData = (float)item[index];
                                        }

                                        break;

                                    case TestSide.Right:
                                        foreach (var item in rawData)
                                        {
                                            var time = ((int)item[0] - timestampOffset) / 1000f;
                                            var existingTime = dict.FirstOrDefault(t => t.Key == time);
                                            if (existingTime.IsDefault())
                                                dict.Add(time,
                                                    new IsoTestDataContainer
                                                        { Time = time, RightData = (float)item[index] });
                                            else
                                                existingTime.Value.RightData = (float)item[index];
                                        }

                                        break;
                                }
                            }
                            break;

                        case 0:
                            {
                                // Only streams without a TemplateUnit get here, and in the
                                // SensorsLR branch those are the MultiTestData streams selected
                                // there.
                                var multi = testData as MultiTestData;

                                var index = 0;
                                // isUnilateralData holds the layout found from the first sample in the
                                // SensorsLR branch.
                                if (isUnilateralData)
                                {
                                    // CombinedUnitTypeId 1 reads element 1 and id 2 reads element
                                    // 2. Only Both pairs are written here, so Left or Right pairs
                                    // on a combined stream add nothing.
                                    var combinedType = multi.CombinedTemplateUnit.CombinedUnitTypeId;
                                    switch (combinedType)
                                    {
                                        case 1:
                                            index = 1;
                                            break;

                                        case 2:
                                            index = 2;
                                            break;
                                    }

                                    if (side == TestSide.Both)
                                    {
                                        foreach (var item in rawData)
                                        {
                                            var time = ((int)item[0] - timestampOffset) / 1000f;
                                            var existingTime = dict.FirstOrDefault(t => t.Key == time);
                                            if (existingTime.IsDefault())
                                                dict.Add(time,
                                                    new IsoTestDataContainer
                                                        { Time = time, BothData = (float)item[index] });
                                            else
                                                existingTime.Value.BothData = (float)item[index];
                                        }
                                    }
                                }
                                else
                                {
                                    // Without isUnilateralData, the fallback element depends on the combined
                                    // type and the side. Type 1 uses 2, 3 and 4 for Both, Left and
                                    // Right; type 2 uses 4, 5 and 6.
                                    var combinedType = multi.CombinedTemplateUnit.CombinedUnitTypeId;
                                    switch (combinedType)
                                    {
                                        case 1:
                                            switch (side)
                                            {
                                                case TestSide.Both:
                                                    index = 2;
                                                    break;

                                                case TestSide.Left:
                                                    // When GetDataStructure returns entries and a left
                                                    // unit exists, the element is taken from the entry
                                                    // whose Item1 equals that unit's Id, replacing the
                                                    // fallback of 3.
                                                    var dataSteps_1 = multi.GetDataStructure();
                                                    index = 3;
                                                    if (dataSteps_1 != null)
                                                    {
                                                        var lUnit = multi.CombinedTemplateUnit.TemplateUnits
                                                                         .FirstOrDefault(t => t.Side == BodySide.Left);
                                                        if (lUnit != null)
                                                        {
                                                            var lId = lUnit.Id;
                                                            var item = dataSteps_1.FirstOrDefault(t => t.Item1 == lId);
                                                            index = item.Item2;
                                                        }
                                                    }

                                                    break;

                                                case TestSide.Right:
                                                    // Uses the same lookup as Left with the right unit;
                                                    // an entry found there replaces the fallback of 4.
                                                    var dataSteps_2 = multi.GetDataStructure();
                                                    index = 4;
                                                    if (dataSteps_2 != null)
                                                    {
                                                        var rUnit = multi.CombinedTemplateUnit.TemplateUnits
                                                                         .FirstOrDefault(t => t.Side == BodySide.Right);
                                                        if (rUnit != null)
                                                        {
                                                            var rId = rUnit.Id;
                                                            var item = dataSteps_2.FirstOrDefault(t => t.Item1 == rId);
                                                            index = item.Item2;
                                                        }
                                                    }

                                                    break;
                                            }

                                            break;

                                        case 2:
                                            switch (side)
                                            {
                                                case TestSide.Both:
                                                    index = 4;
                                                    break;

                                                case TestSide.Left:
                                                    var dataSteps_1 = multi.GetDataStructure();
                                                    index = 5;
                                                    if (dataSteps_1 != null)
                                                    {
                                                        var lUnit = multi.CombinedTemplateUnit.TemplateUnits
                                                                         .FirstOrDefault(t => t.Side == BodySide.Left);
                                                        if (lUnit != null)
                                                        {
                                                            var lId = lUnit.Id;
                                                            var item = dataSteps_1.FirstOrDefault(t => t.Item1 == lId);
                                                            // For type 2, the looked-up position is shifted by
                                                            // 3: an entry with Item2 of 2 gives element 5.
                                                            index = item.Item2 + 3;
                                                        }
                                                    }

                                                    break;

                                                case TestSide.Right:
                                                    var dataSteps_2 = multi.GetDataStructure();
                                                    index = 6;
                                                    if (dataSteps_2 != null)
                                                    {
                                                        var rUnit = multi.CombinedTemplateUnit.TemplateUnits
                                                                         .FirstOrDefault(t => t.Side == BodySide.Right);
                                                        if (rUnit != null)
                                                        {
                                                            var rId = rUnit.Id;
                                                            var item = dataSteps_2.FirstOrDefault(t => t.Item1 == rId);
                                                            // Uses the same shift for the right unit: an Item2
                                                            // of 3 gives element 6.
                                                            index = item.Item2 + 3;
                                                        }
                                                    }

                                                    break;
                                            }

                                            break;
                                    }

                                    // The chosen element is merged by side, with the same time
                                    // shift and row sharing as the other cases.
                                    switch (side)
                                    {
                                        case TestSide.Both:
                                            foreach (var item in rawData)
                                            {
                                                var time = ((int)item[0] - timestampOffset) / 1000f;
                                                var existingTime = dict.FirstOrDefault(t => t.Key == time);
                                                if (existingTime.IsDefault())
                                                    dict.Add(time,
                                                        new IsoTestDataContainer
                                                            { Time = time, BothData = (float)item[index] });
                                                else
                                                    existingTime.Value.BothData = (float)item[index];
                                            }

                                            break;

                                        case TestSide.Left:
                                            foreach (var item in rawData)
                                            {
                                                var time = ((int)item[0] - timestampOffset) / 1000f;
                                                var existingTime = dict.FirstOrDefault(t => t.Key == time);
                                                if (existingTime.IsDefault())
                                                    dict.Add(time,
                                                        new IsoTestDataContainer
                                                            { Time = time, LeftData = (float)item[index] });
                                                else
                                                    existingTime.Value.LeftData = (float)item[index];
                                            }

                                            break;

                                        case TestSide.Right:
                                            foreach (var item in rawData)
                                            {
                                                var time = ((int)item[0] - timestampOffset) / 1000f;
                                                var existingTime = dict.FirstOrDefault(t => t.Key == time);
                                                if (existingTime.IsDefault())
                                                    dict.Add(time,
                                                        new IsoTestDataContainer
                                                            { Time = time, RightData = (float)item[index] });
                                                else
                                                    existingTime.Value.RightData = (float)item[index];
                                            }

                                            break;
                                    }
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
            }

            // Returns the rows without sorting them by Time. Each row carries only the fields that
            // some pair wrote at that time.
            return dict.Select(t => t.Value).ToList();
        }
    }
}
