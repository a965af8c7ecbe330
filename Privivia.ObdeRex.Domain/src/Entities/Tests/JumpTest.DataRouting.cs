/*
 * JumpTest replays stored jump recordings for analysis and routes live sensor readings.
 * Recalculate visits each primary data entry, whether plain or combined, and gives its template
 * unit a preferred sensor when it has none. It then cuts the raw samples to a time window, orders
 * them by timestamp and passes them to ProcessOfflineData, marking the final entry as LastData.
 * FinalizeRecalculation runs only if the loop finishes. ProcessData handles live input: force
 * plates go to ProcessForcePlatform, and a trigger sensor calibrates once through the shared
 * _isCalibrated flag before going to ProcessIrMat.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public sealed partial class JumpTest : TestBase
    {

        public override void Recalculate(object result = null)
        {
            // A false result ends the run before any entry is processed and before
            // FinalizeRecalculation.
            if (!InitRecalculation(result as ITestResult))
                return;

            var jumpType = ProtocolStep.Template.Condition.TestConditionId;
            CalculatedDataObject = null;
            CalcObjectCollection = [];

            // The count matches the entries the loop will visit and goes down by one before each
            // entry. With 3 entries it becomes 2, then 1, then 0, so only the third entry gets
            // LastData = true.
            var primaryData = Data.Where(t =>
                t.TemplateUnit is { IsPrimary: true } ||
                t is MultiTestData { CombinedTemplateUnit.IsPrimary: true });
            var count = primaryData.Count();

            foreach (var test in primaryData)
            {
                count--;

                var multiTestDataInside = test is MultiTestData ? true : false;

                ISensor sensor = null;
                var templateUnit = test.CommonTempUnit;

                // The chosen sensor is stored on the template unit, so later recalculations reuse
                // it instead of building a new unit.
                if (templateUnit.PreferredSensor == null)
                {
                    var type = templateUnit is TemplateUnit
                        ? Type.GetType(templateUnit.UnitType.FullName)
                        : Type.GetType(templateUnit.CombinedUnitType.FullName);

                    if (type != null)
                    {
                        if(!multiTestDataInside)
                        {  
                            var constructorInfo = type.GetConstructor(Type.EmptyTypes);

                            if (constructorInfo != null)
                            {
                                // If the built object is not a Unit, the whole Recalculate
                                // returns: later entries and FinalizeRecalculation are skipped.
                                if (constructorInfo.Invoke([]) is not Unit unittype)
                                    return;

                                sensor = unittype.Sensors[0];

                                // Kept as the template unit's offline sensor: the built unit is
                                // never saved, so it must not become the stored PreferredUnit.
                                templateUnit.AssignOfflineSensor(sensor);
                            }
                        }
                        else
                        {
                            var constructorInfo =
                                type.GetConstructor([typeof(IEnumerable<Sensor>), typeof(ICombinedUnitType)]);

                            if (constructorInfo != null)
                            {
                                // A null sensor list is passed along with the combined unit type.
                                // Only PreferredSensor is set on this path; PreferredUnit is left
                                // unchanged.
                                if(constructorInfo.Invoke([null, templateUnit.CombinedUnitType]) is not DualForcePlateSensor dualForcePlateUnit) 
                                    return;
                                
                                sensor = dualForcePlateUnit;

                                templateUnit.PreferredSensor = sensor;
                            }
                        }
                    }
                }

                var rawData = test.RawData;

                // An empty recording is passed over; the other entries are still processed.
                if (rawData.Count == 0)
                    continue;

                int start, end;

                // H and Rj conditions always use the whole recording. Other conditions trim around
                // the result window only when a result is given.
                if (jumpType != TestConditionCode.H && jumpType != TestConditionCode.Rj)
                {
                    if (result != null)
                    {
                        // The result is read dynamically, so it must expose Start and End values
                        // that convert to int. The window reaches 1500 before Start and 200 after
                        // End, then shifts by TimestampOffset. For example, Start 5000, End 6000
                        // and offset 100 give a window of 3600 to 6300.
                        start = ((dynamic)result).Start - 1500;
                        end = ((dynamic)result).End + 200;

                        start += TimestampOffset;
                        end += TimestampOffset;
                    }
                    else
                    {
                        start = rawData.Min(t => t.Key);
                        end = rawData.Max(t => t.Key);
                    }
                }
                else
                {
                    start = rawData.Min(t => t.Key);
                    end = rawData.Max(t => t.Key);
                }

                // Both ends of the window are inclusive.
                var ad0 = rawData.Where(t => t.Key >= start && t.Key <= end)
                    .ToDictionary(t => t.Key, t => t.Value);

                // Sorting restores time order, because dictionary order is not guaranteed. Only
                // the values are kept, so timing comes from DataSampleRate.
                var formsDict = ad0.OrderBy(t => t.Key).Select(measurement => measurement.Value).ToList();

                var eventArgs = new OfflineDataReceivedEventArgs
                {
                    Data = formsDict,
                    DataSampleRate = test.SampleRate,
                    Sensor = templateUnit.PreferredSensor,
                    TemplateUnit = templateUnit,
                    ShouldPlot = true,
                    ShouldSave = false,
                    ShouldRecalculate = true,
                    LastData = count == 0
                };

                if (test is MultiTestData multiTestData)
                {
                    // Both casts throw if the units are not the concrete TemplateUnit and
                    // CombinedTemplateUnit types.
                    ProcessOfflineData(eventArgs, this, (TemplateUnit)multiTestData.TemplateUnit, (CombinedTemplateUnit)multiTestData.CombinedTemplateUnit);
                }
                else
                {
                    // The cast throws if the common unit is any other ITemplateUnit.
                    ProcessOfflineData(eventArgs, this, (TemplateUnit)templateUnit, null);
                }
            }

            FinalizeRecalculation(result as ITestResult);

             
        }

        public override void Destroy()
        {
            if (_activeSensors != null && _activeSensors.Any())
                _activeSensors.Clear();

            base.Destroy();
        }

        protected override bool ProcessData(DataReceivedEventArgs e, ITestBase t, ITemplateUnit u)
        {
            // In offline mode the base handles every reading, before the primary check.
            if (Offline)
                return base.ProcessData(e, t, u);

            if (!u.IsPrimary)
                return false;

            // Readings from either force-plate type go to ProcessForcePlatform whatever the
            // concrete unit type is.
            if (e.Sensor is ForcePlateSensor || e.Sensor is DualForcePlateSensor)
                return ProcessForcePlatform(e, u);

            // A trigger reading needs a concrete TemplateUnit to reach the IR mat path.
            if (e.Sensor is TriggerSensor && u.IsPrimary && u is TemplateUnit templateUnit)
            {
                if (!_isCalibrated)
                {
                    // The flag is set before OnCalibrate runs, so calibration is not attempted
                    // again even if the call throws.
                    _isCalibrated = true;
                    OnCalibrate();
                }

                return ProcessIrMat(e, templateUnit);
            }

            // Readings from any other sensor type are not handled.
            return false;
        }
    }
}
