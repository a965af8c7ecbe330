/*
 * Prepares one recording's raw sensor samples for display. A sensor that can process the samples
 * is chosen, and a property bag is built from the test's weight, height, condition, start mark and
 * load. That sensor then extends the raw collection in place. The template's condition code picks
 * the path: some codes extend the whole collection once, some also take the sensor's calculated
 * objects onto the test, and the rest cut timing windows around each stored result. Every path
 * ends by wrapping the ordered sample rows in OfflineDataReceivedEventArgs and handing them to
 * ProcessOfflineData, with plotting on and saving and recalculation off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Reports;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.System;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Calc;



namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public partial class TestBase : ITestBase, IResultsSource, ICloneable, INotifyPropertyChanged, IExportable, IReportDataContainer
    {
        /// <summary>
        /// Works on one data record of the test and returns nothing. Its effects are the rows of
        /// d.RawData extended by the sensor, calc objects that may be added to the test, test
        /// properties that may be rewritten, and a final call to ProcessOfflineData.
        /// </summary>
        private void ExtendCollectionData(ITestData d)
        {
            // Stays null when no sensor can be found, and then everything after the RawData check
            // is skipped.
            ISensor offlineSensor = null;
            TemplateUnit templateUnit = null;
            // Any other ITestData template unit leaves templateUnit null, so only a MultiTestData
            // can supply a sensor then.
            if (d.TemplateUnit is TemplateUnit)
            {
                templateUnit = d.TemplateUnit as TemplateUnit;
                IoC.Get<Castle.Core.Logging.ILogger>().Info("Fetching data for " + templateUnit.Name);
            }


        
            // Passed to the sensor as key/value pairs. Later branches use Dictionary.Add, which
            // throws on a key that already exists, so each path adds "load" only once (the
            // per-result loop removes it again after each use).
            Dictionary<string, object> properties = new Dictionary<string, object>
                                                        {
                                                        { "weight", this.UsedWeight },
                                                        { "height", this.UsedHeight },
                                                        { "condition", this.ProtocolStep.Template.Condition?.TestConditionId },
                                                        { "triggerStart", this.StartTimeMark }
                                                        };
            ObjectArrayDictionary2 extendedData;
            // A MultiTestData always takes the else branch, even when it also carries a template
            // unit.
            if (!(d is MultiTestData) && templateUnit != null)
            {
                switch (templateUnit.UnitType.MainboardId)
                {
                    // For this mainboard id, Width and Length are read from the record; a value
                    // that fails to parse is added as 0.
                    case 12:
                        int width, length;
                        int.TryParse(d.GetProperty("Width"), out width);
                        properties.Add("width", width);
                        int.TryParse(d.GetProperty("Length"), out length);
                        properties.Add("length", length);
                        break;
                    default:
                        break;
                }

                // With no preferred sensor, a Unit of the type named by UnitType.FullName is built
                // through its parameterless constructor and its first sensor is used. If
                // Type.GetType returns null, the constructor is missing, or the object is not a
                // Unit, offlineSensor stays null.
                if (templateUnit.PreferredSensor == null)
                {
                    var type = Type.GetType(templateUnit.UnitType.FullName);
                    if (type != null)
                    {
                        var constructor = type.GetConstructor(Type.EmptyTypes);

                        if (constructor != null)
                        {
                            Unit t = constructor.Invoke(new object[0]) as Unit;
                            if (t != null)
                            {
                                // The sensor is also handed to AssignOfflineSensor on the template
                                // unit, so the unit and this method use the same sensor object.
                                offlineSensor = t.Sensors[0];
                                templateUnit.AssignOfflineSensor(offlineSensor);
                            }
                        }
                    }
                }
                else
                {
                    offlineSensor = templateUnit.PreferredSensor;
                }
            }
            else
            {
                if (d is MultiTestData md)
                {
                    if (md.CombinedTemplateUnit != null)
                    {
                        // CreateSensor is called before PreferredSensor is read, so the read below
                        // sees whatever that call set.
                        if (md.CombinedTemplateUnit.PreferredSensor == null)
                        {
                            //Backwards comptiblity
                            md.CombinedTemplateUnit.CreateSensor();
                        }

                        offlineSensor = md.CombinedTemplateUnit.PreferredSensor;
                    }
                }
            }

            // A null or empty RawData, or a null sensor, means nothing is extended or processed.
            if (d.RawData != null)
            {
                // extendedData refers to the same object as d.RawData, so the Clear/Add and Remove
                // calls in the per-result path change the record's own raw data.
                extendedData = d.RawData;
                if (extendedData.Count > 0)
                {

                    if (offlineSensor != null)
                    {
                        OfflineDataReceivedEventArgs dataReceivedEventArgs;
                        // Left at its default so the IsDefault check near the end can tell whether
                        // a tapping branch already built the event arguments.
                        dataReceivedEventArgs = default(OfflineDataReceivedEventArgs);
                        // CanExtend selects the rule-driven extension below; otherwise only
                        // OverrideRules can still trigger an extension.
                        if (extendedData.CanExtend)
                        {

                            // Without a condition, the method returns before anything is plotted
                            // or processed.
                            if (ProtocolStep.Template.Condition == null) return;

                            // This group of codes, and any tapping test, has the whole collection
                            // extended in one call rather than window by window.
                            if (ProtocolStep.Template.Condition.Code == "PVM"
                                || ProtocolStep.Template.Condition.Code == "RDT"
                                || ProtocolStep.Template.Condition.Code == "END"
                                || ProtocolStep.Template.Condition.Code == "H"
                                || ProtocolStep.Template.Condition.Code == "RJ"
                                || ProtocolStep.Template.Condition.Code == "TMA"
                                || ProtocolStep.Template.Condition.Code == "FA"
                                || ProtocolStep.Template.Condition.Code == "GPW"
                                || ProtocolStep.Template.Condition.Code == "PSO"
                                || ProtocolStep.Template.Condition.Code == "PSC"
                                || ProtocolStep.Template.Condition.Code == "DPL"
                                || ProtocolStep.Template.Condition.Code == "SST"
                                || ProtocolStep.Template.Condition.Code == "LPS"
                                || ProtocolStep.Template.Condition.Code == "COD"
                                || ProtocolStep.Template.Condition.Code == "CT"
                                || ProtocolStep.Template.TestType.TestTypeId == TypeOfTest.TappingTest)
                            {
                                // The IsExtended guard stops a collection that was already
                                // extended from being extended again.
                                if (!extendedData.IsExtended)
                                {
                                    // For END, the load comes from the first result, read as a
                                    // DynamicStrengthTestResult. With no results, ExternalLoad is
                                    // used instead.
                                    if (ProtocolStep.Template.Condition.Code == "END" && Results.Any())
                                    {
                                        var load = Results.Cast<DynamicStrengthTestResult>().FirstOrDefault().TotalLoad;

                                        properties.Add("load", load);
                                        offlineSensor.ExtendCollection(ref extendedData, properties.ToArray());
                                    }
                                    else
                                    {
                                        // All other codes in this group use the test's
                                        // ExternalLoad.
                                        properties.Add("load", this.ExternalLoad);

                                        // For COD, singleCodCycle defaults to false and is
                                        // overwritten only when the template's SingleCycle parses:
                                        // "True" gives true, while "abc" leaves false.
                                        if (ProtocolStep.Template.Condition.TestConditionId == TestConditionCode.Cod)
                                        {
                                            properties.Add("personVelOn20m", this.PersonVelOn20M);
                                            properties.Add("singleCodCycle", false);
                                            bool isSingleCod;
                                            if (bool.TryParse(ProtocolStep.Template.GetProperty("SingleCycle"), out isSingleCod))
                                            {
                                                properties["singleCodCycle"] = isSingleCod;
                                            }
                                        }
                                        offlineSensor.ExtendCollection(ref extendedData, properties.ToArray());

                                        // Tapping data is plotted from the sensor's
                                        // ExtendedCollection ordered by key, not from the raw
                                        // rows.
                                        if (offlineSensor is TappingPadSensor)
                                        {
                                            List<object[]> tappingData = extendedData.ExtendedCollection.OrderBy(t => t.Key).Select(measurement => measurement.Value).ToList();

                                            dataReceivedEventArgs = new OfflineDataReceivedEventArgs()
                                            {
                                                Data = tappingData,
                                                Sensor = offlineSensor,
                                                ShouldPlot = true,
                                                ShouldSave = false,
                                                ShouldRecalculate = false
                                            };

                                        }
                                    }
                                }
                                else if (extendedData.IsExtended && offlineSensor is TappingPadSensor)
                                {
                                    // An already extended tapping collection still gets its
                                    // arguments from ExtendedCollection, so the raw-row fallback
                                    // further down does not replace them.
                                    List<object[]> tappingData = extendedData.ExtendedCollection.OrderBy(t => t.Key).Select(measurement => measurement.Value).ToList();

                                    dataReceivedEventArgs = new OfflineDataReceivedEventArgs()
                                    {
                                        Data = tappingData,
                                        Sensor = offlineSensor,
                                        ShouldPlot = true,
                                        ShouldSave = false,
                                        ShouldRecalculate = false
                                    };

                                }

                                // SST gets at most one ForceVelocitySprint per test, because
                                // CalcObjectExists is checked before it is built.
                                if (ProtocolStep.Template.Condition.Code == "SST" && !CalcObjectExists(typeof(ForceVelocitySprint)))
                                {
                                    var intervalResults = Results.Cast<SpeedTestResult>().Where(r => r.IntervalResult).ToList();
                                    if (intervalResults.Any())
                                    {

                                        // Each interval result becomes a point with X = run time
                                        // and Y = distance. The largest interval distance is the
                                        // final distance and is truncated by the int cast:
                                        // intervals at 10, 20 and 30.5 give 30.
                                        var intervals = intervalResults.Select(t => new Point() { X = t.RunTime, Y = t.Distance }).ToList();
                                        var finalDistance = intervalResults.Max(r => r.Distance);
                                        ForceVelocitySprint fvs = new ForceVelocitySprint(intervals, (int)finalDistance, this.UsedWeight, this.UsedHeight);
                                        AddCalcObject(fvs);
                                    }
                                }
                            }
                            else if (ProtocolStep.Template.Condition.Code == "RES" 
                                || ProtocolStep.Template.Condition.Code == "OVR" 
                                || ProtocolStep.Template.Condition.Code == "RUS" 
                                || ProtocolStep.Template.Condition.Code == "LFV" 
                                || ProtocolStep.Template.Condition.Code == "ADA")
                            {
                                // This second group is also extended only once. Unlike the first
                                // group, it adds distance or threshold properties and then takes
                                // the sensor's calculated objects onto the test.
                                if (!extendedData.IsExtended)
                                {


                                    TestConditionCode condition = ProtocolStep.Template.Condition.TestConditionId;
                                    float startThreshold;
                                    // float.TryParse here reads the invariant form that the test
                                    // stores, whatever the current culture, so "0.05" gives 0.05.
                                    if (float.TryParse(this.GetProperty("StartThreshold"), CultureInfo.InvariantCulture, out startThreshold))
                                    {
                                        this.SetProperty("StartThreshold", startThreshold.ToString(CultureInfo.InvariantCulture));
                                    }

                                    // A StartThreshold that is missing, unparsable or zero falls
                                    // back to 0.01 for the sensor, while the stored property stays
                                    // unchanged.
                                    if (startThreshold == 0)
                                    {
                                        startThreshold = 0.01f;
                                    }

                                    switch (condition)
                                    {
                                        case TestConditionCode.Lfv:
                                            //backwards compatible;
                                            float totalDistance;
                                            // When the test has no parsable TotalDistance, a laser
                                            // recording supplies one from the second column of its
                                            // last sample divided by 1000. For example, 30000
                                            // gives 30, which is stored on the test and persisted
                                            // through IAppDataManager.
                                            if (!float.TryParse(this.GetProperty("TotalDistance"), CultureInfo.InvariantCulture, out totalDistance))
                                            {
                                                if (offlineSensor is LaserSensor)
                                                {
                                                    var final = extendedData.OrderBy(a => a.Key).LastOrDefault();
                                                    if (!final.IsDefault())
                                                    {
                                                        totalDistance = (int)final.Value[1] / 1000f;
                                                        this.SetProperty("TotalDistance", totalDistance.ToString(CultureInfo.InvariantCulture));
                                                        IoC.Get<IAppDataManager>().Persist(this);
                                                    }
                                                }
                                                // If the distance is still 0, the template's
                                                // TotalDistance is used; if that does not parse
                                                // either, 0 is passed on.
                                                if (totalDistance == 0)
                                                {
                                                    float.TryParse(this.ProtocolStep.Template.GetProperty("TotalDistance"), CultureInfo.InvariantCulture, out totalDistance);
                                                }
                                            }

                                            properties.Add("totalDistance", totalDistance);
                                            properties.Add("startThreshold", startThreshold);
                                            break;
                                        case TestConditionCode.Ada:
                                            float adaTotalDistance;
                                            if (!float.TryParse(this.GetProperty("TotalDistance"), CultureInfo.InvariantCulture, out adaTotalDistance))
                                            {
                                                if (adaTotalDistance == 0)
                                                {
                                                    float.TryParse(this.ProtocolStep.Template.GetProperty("TotalDistance"), CultureInfo.InvariantCulture, out adaTotalDistance);
                                                }
                                            }

                                            properties.Add("totalDistance", adaTotalDistance);
                                            properties.Add("startThreshold", startThreshold);
                                            break;
                                        // The skating flag is added only when the template's
                                        // Skating property parses; otherwise the sensor gets no
                                        // "skating" key at all.
                                        case TestConditionCode.Res:
                                        case TestConditionCode.Ovr:
                                            //skating uses own peak logic with isPositive true regardless of the signal polarity
                                            bool isSkatingProp;
                                            if (bool.TryParse(this.ProtocolStep.Template.GetProperty("Skating"), out isSkatingProp))
                                            {
                                                properties.Add("skating", isSkatingProp);
                                            }
                                            properties.Add("startThreshold", startThreshold);
                                            break;
                                        // Obas and Gfm add nothing beyond the common properties.
                                        case TestConditionCode.Obas:
                                            break;
                                        case TestConditionCode.Gfm:
                                            break;
                                    }

                                    // Extension runs for every template unit, but reading
                                    // calculated objects below is limited to the primary unit.
                                    offlineSensor.ExtendCollection(ref extendedData, properties.ToArray());
                                    /* only run calcs on the primary template unit */
                                    if ((ProtocolStep.Template.Condition.Code == "RBAS"
                                        || ProtocolStep.Template.Condition.Code == "OBAS"
                                        || ProtocolStep.Template.Condition.Code == "RES"
                                        || ProtocolStep.Template.Condition.Code == "OVR"
                                        || ProtocolStep.Template.Condition.Code == "RUS"
                                        || ProtocolStep.Template.Condition.Code == "ADA"
                                        || ProtocolStep.Template.Condition.Code == "LFV") && templateUnit != null && templateUnit.IsPrimary)
                                    {
                                        // The sensor's main calc becomes the test's
                                        // CalculatedDataObject: LaserCalc for LFV and RUS,
                                        // DynaSpeedCalc for RBAS, OBAS, RES and OVR. The sensor's
                                        // list is then cleared, so a later run on the same sensor
                                        // cannot pick these objects up again.
                                        if (offlineSensor.CalculatedDataObjects.Any())
                                        {
                                            if (ProtocolStep.Template.Condition.Code == "LFV")
                                            {
                                                CalculatedDataObject = offlineSensor.CalculatedDataObjects.FirstOrDefault(obj => obj is LaserCalc);

                                                if (CalculatedDataObject != null)
                                                {
                                                    // A ForceVelocitySprint from the sensor is added to
                                                    // the test only when the main LaserCalc was found.
                                                    var fv = offlineSensor.CalculatedDataObjects.FirstOrDefault(obj => obj is ForceVelocitySprint);
                                                    if (fv != null)
                                                    {
                                                        AddCalcObject(fv);
                                                    }
                                                }

                                            }
                                            else if (ProtocolStep.Template.Condition.Code == "RBAS"
                                                || ProtocolStep.Template.Condition.Code == "OBAS"
                                                || ProtocolStep.Template.Condition.Code == "RES"
                                                || ProtocolStep.Template.Condition.Code == "OVR")
                                            {
                                                CalculatedDataObject = offlineSensor.CalculatedDataObjects.FirstOrDefault(obj => obj is DynaSpeedCalc);

                                                if (CalculatedDataObject != null)
                                                {
                                                    // The same rule applies here: the sprint object is
                                                    // added only alongside a found DynaSpeedCalc.
                                                    var fv = offlineSensor.CalculatedDataObjects.FirstOrDefault(obj => obj is ForceVelocitySprint);
                                                    if (fv != null)
                                                    {
                                                        AddCalcObject(fv);
                                                    }
                                                }
                                            }

                                            else if (ProtocolStep.Template.Condition.Code == "RUS")
                                            {
                                                CalculatedDataObject = offlineSensor.CalculatedDataObjects.FirstOrDefault(
                                                    obj => obj is LaserCalc);
                                            }

                                            /* finally clear out the calcs */
                                            offlineSensor.CalculatedDataObjects.Clear();
                                        }
                                        else
                                        {
                                            // Only LFV on a laser sensor treats missing calculated
                                            // objects as an error; every other code carries on
                                            // without a calc object.
                                            if (ProtocolStep.Template.Condition.Code == "LFV" && offlineSensor is LaserSensor)
                                            {
                                                throw new Exception("Laser calculation failed");
                                            }
                                        }
                                    }
                                }

                            }
                            else if (!extendedData.IsExtended)
                            {
                                /* lets figure there probably is a good chance
                                 * we are a new test and need to generate a fake time stamp */
                                int minTimeStamp = 0;
                                // The loop tracks minTimeStamp as the earliest window start across
                                // all results, and a value of 0 counts as not yet set.
                                foreach (dynamic r in this.Results)
                                {
                                    // Start and End are dynamic, so the arithmetic below resolves
                                    // at run time on whatever type each result uses.
                                    dynamic start = r.Start;
                                    dynamic end = r.End;

                                    /* build artificial timestamps */
                                    if (r is DynamicStrengthTestResult)
                                    {
                                        // The last DynamicStrengthTestResult in the loop sets
                                        // TotalLoad, which becomes the "load" for its own window
                                        // and every later one.
                                        this.TotalLoad = (r as DynamicStrengthTestResult).TotalLoad;
                                    }


                                    // Jump results get a wider window, from 1500 before to 1000
                                    // after. For example, Start 10000 and End 12000 become
                                    // 8500..13000.
                                    if (r is JumpTestResult)
                                    {
                                    
                                        start -= 1500;
                                        end += 1000;
                                    }
                                    else
                                    {
                                        // All other results get 500 on each side. For example,
                                        // 10000..12000 becomes 9500..12500.
                                        start -= 500;
                                        end += 500;
                                    }

                                    if (r is IsometricStrengthTestResult)
                                    {
                                        /* person has pressed the start button, we need to correct for that delay (client device timestamp) as we match start a TimeStamp in the offline data */
                                        int ts = (int)r.Start;
                                        // For isometric results, the window start is replaced by
                                        // the sync-related timestamp only when Item1 reports a
                                        // match; the end is not shifted by TimestampOffset.
                                        var t = this.GetSyncRelatedTs(ts, false);
                                        if (t.Item1)
                                        {
                                            start = t.Item2;
                                        }
                                    }
                                    else
                                    {
                                        // Both ends are moved into the recording's time base. With
                                        // an offset of 200, 9500..12500 becomes 9700..12700.
                                        start += this.TimestampOffset;
                                        end += this.TimestampOffset;
                                    }
                                    if (minTimeStamp == 0 || minTimeStamp > start)
                                    {
                                        minTimeStamp = start;
                                    }

                                    // Only samples whose key falls inside the window, ends
                                    // included, are extended.
                                    Dictionary<int, object[]> dat = extendedData.OrderBy(t => t.Key).Where(t => t.Key >= start && t.Key <= end).ToDictionary(t => t.Key, t => t.Value);

                                    // The copy keeps CanExtend, so the sensor sees the same
                                    // extension setting as the full collection.
                                    ObjectArrayDictionary2 removalDictionary = new ObjectArrayDictionary2() { CanExtend = extendedData.CanExtend };
                                    foreach (var kvp in dat.OrderBy(t => t.Key))
                                    {
                                        removalDictionary.Add(kvp.Key, kvp.Value);
                                    }

                                    // Windows without samples are skipped. "load" is removed again
                                    // after each use so the next result can add it without a
                                    // duplicate-key exception.
                                    if (removalDictionary.Any())
                                    {
                                        properties.Add("load", this.TotalLoad);
                                        offlineSensor.ExtendCollection(ref removalDictionary, properties.ToArray());
                                        properties.Remove("load");
                                        // Concat places the extended rows after the raw ones, so
                                        // for a key present in both (for example 9700),
                                        // group.Last() keeps the extended row.
                                        Dictionary<int, object[]> fix = extendedData.Concat(removalDictionary).GroupBy(i => i.Key)
                                            .ToDictionary(group => group.Key, group => group.Last().Value);

                                        // Clearing and re-adding in key order leaves extendedData
                                        // holding the merged rows sorted by key.
                                        extendedData.Clear();

                                        foreach (var kvp in fix.OrderBy(t => t.Key))
                                        {
                                            extendedData.Add(kvp.Key, kvp.Value);
                                        }
                                    }
                                }

                                // Keys are copied to a list first, because removing entries while
                                // enumerating the dictionary's own keys would throw.
                                var keys = extendedData.Keys.ToList();

                                // Samples before the earliest window are dropped, while samples
                                // after the last window remain. With no results, minTimeStamp
                                // stays 0, so only negative keys could go.
                                if (keys.Any(k => k < minTimeStamp))
                                {
                                    foreach (var k in keys.Where(k => k < minTimeStamp))
                                    {
                                        extendedData.Remove(k);
                                    }
                                }

                                // Marking the collection as extended stops the windows from being
                                // applied a second time on a later call.
                                extendedData.IsExtended = true;
                            }
                        }
                        else if (OverrideRules)
                        {
                            // When CanExtend is false, OverrideRules still forces a
                            // whole-collection extension, using the same load rule as the first
                            // group but without the COD or threshold properties.
                            if (ProtocolStep.Template.Condition.Code == "END" && Results.Any())
                            {
                                var load = Results.Cast<DynamicStrengthTestResult>().FirstOrDefault().TotalLoad;

                                properties.Add("load", load);
                                offlineSensor.ExtendCollection(ref extendedData, properties.ToArray());
                            }
                            else
                            {
                                properties.Add("load", this.ExternalLoad);
                                offlineSensor.ExtendCollection(ref extendedData, properties.ToArray());
                            }
                        }//End Extension

                        // Unless a tapping branch already built them, the arguments carry the raw
                        // or extended rows ordered by key.
                        if (dataReceivedEventArgs.IsDefault())
                        {
                            List<object[]> data = extendedData.OrderBy(t => t.Key).Select(measurement => measurement.Value).ToList();

                            dataReceivedEventArgs = new OfflineDataReceivedEventArgs()
                            {
                                Data = data,
                                Sensor = offlineSensor,
                                ShouldPlot = true,
                                ShouldSave = false,
                                ShouldRecalculate = false
                            };

                        }

                        // A SoftSensor is processed with the MultiTestData's combined template
                        // unit and no template unit; any other sensor is processed with d's own
                        // template unit.
                        if (offlineSensor is SoftSensor)
                        {
                            ProcessOfflineData(dataReceivedEventArgs, this, null, (CombinedTemplateUnit)(d as MultiTestData).CombinedTemplateUnit);
                        }
                        else
                        {
                            ProcessOfflineData(dataReceivedEventArgs, this, (TemplateUnit)d.TemplateUnit, null);
                        }

                    }
                }
            }
        }
    }
}
