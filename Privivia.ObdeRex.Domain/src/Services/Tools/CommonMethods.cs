/*
 * Turns a test's recorded sensor rows into export columns, and adds small helpers for the UI and
 * for colours. FindDataRange picks the time window to keep, either for one result or for a whole
 * test. CreateExportData takes that window and works in two passes over the same data sets. The
 * first pass builds one or more empty panels per sensor unit. The second pass trims each unit's
 * rows, shifts their times to zero, smooths force rows and hands them to the matching panels.
 * Along the way it writes TestResultTimeOffset on the test and TimestampAdjusted on template
 * units, so it changes entity state as a side effect. The other helpers map sensor ids to
 * technologies, read Description attributes, search the WPF visual tree and turn a position along
 * a hue range into an RGB colour.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Dew.Math;
using Dew.Signal.Units;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using WPFLocalizeExtension.Extensions;
using Matrix = Dew.Math.Matrix;
using TemplateUnit = Privivia.ObdeRex.Domain.Entities.Template.TemplateUnit;
using Vector = Dew.Math.Vector;

#endregion

namespace Privivia.ObdeRex.Domain.Services.Tools
{
    /// <summary>
    /// Helper Methods that are common for different classes
    /// </summary>
    public static class CommonMethods
    {
        /// <summary>
        /// Gives back the curated name of the sensor
        /// </summary>
        /// <param name="templateUnit"></param>
        /// <returns></returns>
        private static string ConvertSensorName(ITemplateUnit templateUnit)
        {
            // A null unit gives an empty string, so callers can append header suffixes to the
            // result without a null check.
            string sensorName = string.Empty;
            if (templateUnit != null)
            {
                sensorName = templateUnit.Name;
                // A side suffix is added for unit type 5 when a side is set, for every combined
                // unit and for every partial unit; all other units keep their plain name.
                if ((templateUnit.UnitType != null && templateUnit.UnitType.UnitTypeId == 5 &&
                     templateUnit.Side != BodySide.Na) ||
                    templateUnit is CombinedTemplateUnit
                    || templateUnit.PartialUnit)
                {
                    // The Side value is looked up by its number in the TestSide enum; when no
                    // TestSide member has that number, GetName gives null and the name is returned
                    // without a suffix.
                    string testSide = Enum.GetName(typeof (TestSide), templateUnit.Side);
                    if (testSide != null)
                    {
                        string suffix;
                        // The side name is the localisation key, so the suffix is the translated
                        // side text; a unit named "Loadcell" becomes "Loadcell" plus a space and
                        // the resolved text.
                        new LocExtension(testSide).ResolveLocalizedValue(out suffix);
                        sensorName = sensorName + " " + suffix;
                    }
                }
            }
            return sensorName;
        }

        /// <summary>
        /// Finds the result section from the test results
        /// </summary>
        /// <param name="result">Test data of the test</param>
        /// <param name="testBase">Test entity to use to find section</param>
        /// <returns>Markings, from beginning to end</returns>
        public static (int[], bool) FindDataRange(ITestResult result = null, ITestBase testBase = null)
        {
            // Set only in the branches whose window covers every result of the test or every raw
            // row; both values are returned together as a tuple.
            bool phaseImpulse = false;
            // With neither argument given, the method returns this empty array together with
            // false.
            int[] range = new int[0];
            if (result != null)
            {
                // The chain from result to condition id is followed without null checks, so a
                // result must carry its test, protocol step, template and condition.
                var testCond = result.Test.ProtocolStep.Template.Condition.TestConditionId;
                // Adding TimestampOffset moves Start and End onto the same scale as the raw data
                // keys, which CreateExportData compares against these range values.
                var sensorTimeOffset = result.Test.TimestampOffset;
                ITestBase testEntity = result.Test;
                switch (testCond)
                {
                    case TestConditionCode.Rc1:
                    case TestConditionCode.Rc2:
                    case TestConditionCode.Rc3:
                    case TestConditionCode.Tc1:
                    case TestConditionCode.Tc2:
                    case TestConditionCode.Tc3:
                    case TestConditionCode.Tc4:
                    case TestConditionCode.Wc1:
                    case TestConditionCode.Wc2:
                    case TestConditionCode.Wc3:
                    case TestConditionCode.Wc4:
                    case TestConditionCode.Wc5:
                        // For example, Start 200, End 900 and offset 50 give the window [250,
                        // 950].
                        range = new[] {result.Start + sensorTimeOffset, result.End + sensorTimeOffset};
                        break;
                    case TestConditionCode.Cmj:
                    case TestConditionCode.Con:
                    case TestConditionCode.Ecc:
                    case TestConditionCode.Sj:
                    case TestConditionCode.Lj:
                    case TestConditionCode.Dj:
                    case TestConditionCode.Pvm:
                    case TestConditionCode.Rdt:
                    case TestConditionCode.Jmm:
                    case TestConditionCode.Gpw:
                    case TestConditionCode.Pso:
                    case TestConditionCode.Psc:
                    case TestConditionCode.Lfv:
                    case TestConditionCode.Rus:
                        // Same single-result window as the first group, shifted by the sensor
                        // offset in the same way.
                        range = new[] {result.Start + sensorTimeOffset, result.End + sensorTimeOffset};
                        break;
                    case TestConditionCode.End:
                    case TestConditionCode.Rj:
                    case TestConditionCode.H:
                    case TestConditionCode.Lps:
                    case TestConditionCode.Sst:
                    case TestConditionCode.Shs:
                    case TestConditionCode.Tma:
                    case TestConditionCode.Fa:
                    case TestConditionCode.Dpl:
                    case TestConditionCode.Res:
                    case TestConditionCode.Ovr:
                        // The window runs from the earliest start to the latest end over all
                        // results of the test, not only this one; results 100-400 and 600-900 with
                        // offset 50 give [150, 950].
                        int rangeStart = testEntity.Results.Min(t => t.Start); // all results are in the same range
                        int rangeEnd = testEntity.Results.Max(t => t.End);
                        range = new[] {rangeStart + sensorTimeOffset, rangeEnd + sensorTimeOffset};
                        phaseImpulse = true;
                        break;
                    case TestConditionCode.Iso:
                    case TestConditionCode.Trh:
                        // These two conditions use Start and End as they are, without the sensor
                        // offset.
                        range = new[] {result.Start, result.End};
                        break;
                    default:
                        // Any condition code not listed above throws, so a new code has to be
                        // added to one of the groups before it can be exported.
                        throw new ArgumentOutOfRangeException();
                }
            }
            else if (testBase != null)
            {
                // Without a result, the window spans every raw key of every data set that has
                // rows. These keys are already raw times, so no offset is added. Min and Max throw
                // when no data set has any rows.
                int rangeStart = testBase.Data.Where(t => t.RawData.Any()).SelectMany(t => t.RawData).Min(t => t.Key);
                // length of the raw data
                int rangeEnd = testBase.Data.Where(t => t.RawData.Any()).SelectMany(t => t.RawData).Max(t => t.Key);
                range = new[] {rangeStart, rangeEnd};
                phaseImpulse = true;
            }
            return (range, phaseImpulse);
        }

        /// <summary>
        /// Creates raw data list for export
        /// </summary>
        /// <param name="testBase"></param>
        /// <param name="range"></param>
        /// <returns>List of <see cref="IRawDataPanel"/> and calculate maximum length of both of the lists</returns>
        public static (List<IRawDataPanel>, int, int) CreateExportData(ITestBase testBase, int[] range)
        {
            // No data at all gives (null, 0, 0), the same tuple used by the other early exits
            // below; data sets without rows are skipped in both passes.
            if (testBase.Data == null || !testBase.Data.Any()) return (null, 0, 0);

            // First pass: create empty panels for each data set, one per exported variable,
            // without adding any rows yet.
            var completeDataList = new List<IRawDataPanel>();
            foreach (var data in testBase.Data.Where(t => t.RawData.Any()))
            {
                var foundPanel = false;
                if (data.SampleRate == 0)
                {
                    // A missing sample rate is filled in on the data entity itself, so the value
                    // stays on the entity after the export.
                    data.SampleRate = data.GetMissingSampleRate();
                }
                if (data.TemplateUnit != null)
                {
                    // This name, with a side suffix where ConvertSensorName adds one, is the base
                    // for every sibling header below.
                    var templateUnitName = ConvertSensorName(data.TemplateUnit);
                    IRawDataPanel emptyRawDataPanel;
                    // All trigger units share one panel. The first trigger unit creates it and
                    // later ones reuse it. The "Triggers" header set below is how the second pass
                    // finds it again.
                    if (data.TemplateUnit.PreferredSensor is TriggerSensor)
                    {
                        //make one trigger panel for all trigger sensors
                        // Is there any trigger panel? -> its the panel
                        if (completeDataList.Any(t => t.TemplateSensor.PreferredSensor is TriggerSensor))
                        {
                            //find the trigger panel
                            emptyRawDataPanel =
                                completeDataList.FirstOrDefault(t => t.TemplateSensor.PreferredSensor is TriggerSensor);
                        }
                        else
                        {
                            //no trigger data yet
                            emptyRawDataPanel = new RawDataExportPanel
                            {
                                TemplateSensor = data.TemplateUnit, 
                                SampleRate = data.SampleRate
                            };
                        }
                    }
                    else
                    {
                        // Non-trigger units always get a fresh main panel; the switch below sets
                        // its header and variable and adds sibling panels for extra channels.
                        emptyRawDataPanel = new RawDataExportPanel
                        {
                            TemplateSensor = data.TemplateUnit, 
                            SampleRate = data.SampleRate
                        };
                    }

                    if (data.TemplateUnit.PreferredSensor is TriggerSensor && emptyRawDataPanel != null)
                        emptyRawDataPanel.Header = "Triggers";

                    // Step detection is read only for unit type 4. GetProperty gives text, and
                    // TryParse leaves the flag false when the property is missing or is not a
                    // boolean.
                    var stepDetection = false;
                    if (data.TemplateUnit.UnitTypeMseId == Constants.MSE_IMU_01)
                    {
                        // Gyro sensor
                        bool.TryParse(data.TemplateUnit.GetProperty("StepDetection"), out stepDetection);
                    }

                    // Each case sets the main panel's Variable and usually its header, then adds
                    // one sibling per extra channel. All siblings share the data's TemplateSensor,
                    // which is how the second pass matches them. Ids not handled leave foundPanel
                    // false.
                    switch (data.TemplateUnit.UnitTypeMseId)
                    {
                        // The encoder gives four columns: position on the main panel plus
                        // velocity, force and power siblings. A unit named "Bar" gives "Bar
                        // (pos.)", "Bar (vel.)", "Bar (force)" and "Bar (pwr.)".
                        case 1: //Encoder - Velocity and displecement
                            emptyRawDataPanel.Header = templateUnitName + " (pos.)";
                            emptyRawDataPanel.Variable = Variable.Displacement;
                            foundPanel = true;
                            var subpanel1 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " (vel.)",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Velocity
                            };
                            var subpanel2 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " (force)",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Force
                            };
                            var subpanel3 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " (pwr.)",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Power
                            };
                            completeDataList.Add(subpanel1);
                            completeDataList.Add(subpanel2);
                            completeDataList.Add(subpanel3);
                            break;
                        // DynaSpeed gives five columns with velocity on the main panel; the
                        // pull-force column uses Variable.ForceDyna so the second pass can tell it
                        // from the true-force column.
                        case 11: //DynaSpeed
                            emptyRawDataPanel.Header = templateUnitName + " (Velocity [m/s])";
                            emptyRawDataPanel.Variable = Variable.Velocity;
                            foundPanel = true;
                            var dynaSpeedSubPanel1 = new RawDataExportPanel
                            {
                                Header = templateUnitName + " (Distance[m])",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Displacement
                            };
                            var dynaSpeedSubPanel2 = new RawDataExportPanel
                            {
                                Header = templateUnitName + " (True force)",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Force
                            };
                            var dynaSpeedSubPanel3 = new RawDataExportPanel
                            {
                                Header = templateUnitName + " (Pull force[kg])",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.ForceDyna
                            };
                            var dynaSpeedSubPanel4 = new RawDataExportPanel
                            {
                                Header = templateUnitName + " (Power[W/kg])",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Power
                            };

                            completeDataList.Add(dynaSpeedSubPanel1);
                            completeDataList.Add(dynaSpeedSubPanel2);
                            completeDataList.Add(dynaSpeedSubPanel3);
                            completeDataList.Add(dynaSpeedSubPanel4);


                            break;
                        // Loadcell and, below, the dual force sensor each export a single force
                        // column on the main panel.
                        case 2: //Loadcell
                            emptyRawDataPanel.Header = emptyRawDataPanel.Header + " (N)";
                            emptyRawDataPanel.Variable = Variable.Force;
                            foundPanel = true;
                            break;
                        case 14: //Dualforcesensor
                            emptyRawDataPanel.Header = emptyRawDataPanel.Header + " (N)";
                            emptyRawDataPanel.Variable = Variable.Force;
                            foundPanel = true;
                            break;
                        // The force plate exports force on the main panel plus five siblings:
                        // centre of pressure, acceleration, velocity, power and displacement.
                        case 3: //Forceplate - force, cop, acc, vel, power and displecement
                            emptyRawDataPanel.Header = emptyRawDataPanel.Header + " (N)";
                            emptyRawDataPanel.Variable = Variable.Force;
                            foundPanel = true;
                            var subpanel4 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " COP",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.CenterOfPressure
                            };
                            var subpanel5 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " Acc.",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Acceleration
                            };
                            var subpanel6 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " Vel.",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Velocity
                            };
                            var subpanel7 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " Power",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Power
                            };
                            var subpanel8 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " Displacement",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Displacement
                            };

                            completeDataList.Add(subpanel4);
                            completeDataList.Add(subpanel5);
                            completeDataList.Add(subpanel6);
                            completeDataList.Add(subpanel7);
                            completeDataList.Add(subpanel8);
                            break;
                        // The linear force sensor puts velocity on the main panel, then adds
                        // distance, force and power siblings.
                        case 12: //Linearforce sensor - velocity and force
                            emptyRawDataPanel.Header = emptyRawDataPanel.Header + " (Velocity (m/s))";
                            emptyRawDataPanel.Variable = Variable.Velocity;
                            foundPanel = true;
                            var lienarForcesubpanel4 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " (Distance (m))",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Distance
                            };
                            var lienarForcesubpanel5 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " (Force (N/kg))",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Force
                            };
                            var lienarForcesubpanel7 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " (Power (W/kg))",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Power
                            };

                            completeDataList.Add(lienarForcesubpanel4);
                            completeDataList.Add(lienarForcesubpanel5);
                            completeDataList.Add(lienarForcesubpanel7);
                            break;
                        // For the IMU, acceleration is always exported; the angular-velocity, tilt
                        // and Euler-angle columns are added only when step detection is off.
                        case 4: //Imu- acceleration and angular velocity
                            emptyRawDataPanel.Header = emptyRawDataPanel.Header + " (acc)";
                            emptyRawDataPanel.Variable = Variable.Acceleration;
                            foundPanel = true;

                            if (!stepDetection)
                            {
                                var subpanel10 = new RawDataExportPanel()
                                {
                                    Header = templateUnitName + " (ang. vel.)",
                                    SampleRate = data.SampleRate,
                                    TemplateSensor = data.TemplateUnit,
                                    Variable = Variable.AngularVelocity
                                };
                                var subpanel11 = new RawDataExportPanel()
                                {
                                    Header = templateUnitName + " (tilt angles)",
                                    SampleRate = data.SampleRate,
                                    TemplateSensor = data.TemplateUnit,
                                    Variable = Variable.TiltAngle
                                };
                                var subpanel12 = new RawDataExportPanel()
                                {
                                    Header = templateUnitName + " (euler angles)",
                                    SampleRate = data.SampleRate,
                                    TemplateSensor = data.TemplateUnit,
                                    Variable = Variable.EulerAngle
                                };

                                completeDataList.Add(subpanel10);
                                completeDataList.Add(subpanel11);
                                completeDataList.Add(subpanel12);
                            }
                            break;
                        // The sibling headers built here are the exact strings the PvmSensor step
                        // searches for, since that step finds its panels by header text rather
                        // than by Variable.
                        case 248: // DAQC_IMU
                            emptyRawDataPanel.Header = emptyRawDataPanel.Header + " (acc)";
                            emptyRawDataPanel.Variable = Variable.Acceleration;
                            foundPanel = true;

                            var daqcimuSubPanel10 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " (ang. vel.)",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Acceleration
                            };
                            var daqcimuSubPanel11 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " (force)",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Force
                            };
                            var daqcimuSubPanel12 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " (motor)",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Motor
                            };
                            var daqcimuSubPanel13 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " (tilt angles)",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.TiltAngle
                            };
                            var daqcimuSubPanel14 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " (damping)",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.Damping
                            };
                            var daqcimuSubPanel15 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " (acc. avg.)",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.AverageAcceleration
                            };

                            completeDataList.Add(daqcimuSubPanel10);
                            completeDataList.Add(daqcimuSubPanel11);
                            completeDataList.Add(daqcimuSubPanel12);
                            completeDataList.Add(daqcimuSubPanel13);
                            completeDataList.Add(daqcimuSubPanel14);
                            completeDataList.Add(daqcimuSubPanel15);

                            break;
                        // EMG gets a single µV column tagged Variable.Volt, which the EMG step
                        // uses to find it.
                        case 5: //EMG
                            emptyRawDataPanel.Header = emptyRawDataPanel.Header + " (µV)";
                            emptyRawDataPanel.Variable = Variable.Volt;
                            foundPanel = true;
                            break;
                        // EGM puts angle on the main panel, whose header is left unchanged, plus
                        // an angular-velocity sibling.
                        case 6: //EGM - angle and velocity
                            emptyRawDataPanel.Variable = Variable.Angle;
                            foundPanel = true;
                            var subpanel13 = new RawDataExportPanel()
                            {
                                Header = templateUnitName + " (ang. vel.)",
                                SampleRate = data.SampleRate,
                                TemplateSensor = data.TemplateUnit,
                                Variable = Variable.AngularVelocity
                            };

                            completeDataList.Add(subpanel13);
                            break;
                        // These ids get no column setup here, so foundPanel stays false and the
                        // main panel is tagged Variable.None below.
                        case 7: //Laser
                        case 8: //PVM
                        case 9: //Reppinreader
                        case 10: //Tryolasti
                        case 13: //Dualforceplate
                        default:
                            break;
                    }

                    // Panels with no recognised channel are tagged None rather than dropped; the
                    // fallback at the end of the second pass can still fill them.
                    if (!foundPanel)
                        emptyRawDataPanel.Variable = Variable.None;

                    // Stops the shared trigger panel from being added a second time when a later
                    // trigger unit reuses it.
                    if (!completeDataList.Contains(emptyRawDataPanel))
                        completeDataList.Add(emptyRawDataPanel);
                }
                else if (data is MultiTestData && (data as MultiTestData).CombinedTemplateUnit != null)
                {
                    // Data without its own TemplateUnit is set up from its CombinedTemplateUnit,
                    // and the combined type id decides the columns instead of the sensor id.
                    var combinedData = data as MultiTestData;
                    var combinedTemplateName = ConvertSensorName(combinedData.CombinedTemplateUnit);
                    int sampleRate = 0;
                    if (data.RawData.Any())
                    {
                        // The sample rate is 1000 divided by the gap between the first two raw
                        // keys; keys 10 and 12 give 1000 / 2 = 500. Integer division drops any
                        // remainder, and at least two rows are needed.
                        var len = data.RawData.Select(t => t.Key).ToList()[1] - data.RawData.Select(t => t.Key).ToList()[0];
                        sampleRate = 1000 / len;
                    }

                    // The combined panel starts with the combined name as its header; the switch
                    // then appends a unit.
                    var emptyRawDataPanel = new RawDataExportPanel()
                    {
                        TemplateSensor = combinedData.CombinedTemplateUnit,
                        SampleRate = sampleRate
                    };
                    emptyRawDataPanel.Header = combinedTemplateName;

                    // Combined types 1 and 2 export one force column. Type 3 adds a forward-force
                    // column and a ratio column tagged Variable.None. These are the three
                    // variables the ForcePoleSensor step searches for.
                    switch (combinedData.CombinedTemplateUnit.CombinedUnitType.CombinedUnitTypeId)
                    {
                        case Constants.DualForceSensor: // Linear force sensor + loadcell
                            emptyRawDataPanel.Header = emptyRawDataPanel.Header + " (N)";
                            emptyRawDataPanel.Variable = Variable.Force;
                            foundPanel = true;
                            break;
                        case Constants.DualForcePlate: // loadcell + loadcell
                            emptyRawDataPanel.Header = emptyRawDataPanel.Header + " (N)";
                            emptyRawDataPanel.Variable = Variable.Force;
                            foundPanel = true;
                            break;
                        case Constants.ForcePoleSensor: // forceplate fwd and fwd/fcw
                            emptyRawDataPanel.Header = emptyRawDataPanel.Header + " fF(N)";
                            emptyRawDataPanel.Variable = Variable.Force;

                            var forcePlateSubPanel = new RawDataExportPanel()
                            {
                                TemplateSensor = combinedData.CombinedTemplateUnit,
                                SampleRate = sampleRate,
                                Header = combinedTemplateName + " fF(N)",
                                Variable = Variable.ForwardForce
                            };
                            var forcePlateRatio = new RawDataExportPanel()
                            {
                                TemplateSensor = combinedData.CombinedTemplateUnit,
                                SampleRate = sampleRate,
                                Header = combinedTemplateName + " fF/Fcw",
                                Variable = Variable.None
                            };

                            foundPanel = true;

                            completeDataList.Add(forcePlateSubPanel);
                            completeDataList.Add(forcePlateRatio);

                            break;
                    }

                    // Combined type ids other than 1, 2 and 3 end up with only an untagged main
                    // panel.
                    if (!foundPanel)
                        emptyRawDataPanel.Variable = Variable.None;

                    if (!completeDataList.Contains(emptyRawDataPanel))
                        completeDataList.Add(emptyRawDataPanel);
                }
            }

            // Second pass: for each data set with rows, trim and shift its rows and add them to
            // the panels created above.
            foreach (var data in testBase.Data.Where(t => t.RawData.Any()))
            {
                ITemplateUnit templateUnit;
                // Combined data is matched through its CombinedTemplateUnit, which is the
                // TemplateSensor its panels were given in the first pass.
                if (data is MultiTestData)
                {
                    var combinedData = (MultiTestData) data;
                    templateUnit = combinedData.CombinedTemplateUnit;
                }
                else
                {
                    templateUnit = data.TemplateUnit;
                }

                // The runtime class of the preferred sensor picks the distribution block further
                // down, while the numeric ids picked the panels in the first pass.
                var sensor = templateUnit.PreferredSensor;
                var tr = data.Test;
                // Rows are object arrays with the timestamp at index 0 and the sample at index 1,
                // sorted by timestamp; later steps rely on the first row being the earliest.
                var pureData = data.RawData.Select(t => t.Value).OrderBy(d => d[0]).ToList().Clone().ToList();
                // Filled only for EMG sensors, one list per segment, and later stored as
                // RawSegmentsData on the EMG panel.
                var filteredData = new List<List<object[]>>();
                // Read again here because the first-pass variable does not carry over between the
                // loops; it decides which IMU panels get rows.
                var stepDetection = false;
                
                // Get step detection state
                if (templateUnit.UnitTypeMseId == Constants.MSE_IMU_01)
                {
                    // Gyro sensor
                    bool.TryParse(templateUnit.GetProperty("StepDetection"), out stepDetection);
                }

                // TEMP: if trigger sensor (probably a bug that all the data is not there)
                if (sensor is TriggerSensor)
                {
                    // If the trigger log starts after the test's timestamp offset, a low row is
                    // added at the offset so the column starts there. When the first logged state
                    // is high, an extra low row one tick earlier keeps the rising edge. Offset 100
                    // and a first row (250, 1) give (100, 0), (249, 0), (250, 1) after sorting.
                    var timestampOffset = tr.TimestampOffset;

                    var firstData = pureData.FirstOrDefault();
                    if (firstData != null && (int) firstData[0] > timestampOffset)
                    {
                        if ((byte) firstData[1] == 1)
                            pureData.Add(new object[] {((int) firstData[0] - 1), (byte) 0});
                        pureData.Add(new object[] {timestampOffset, (byte) 0});
                        pureData = pureData.OrderBy(d => d[0]).ToList();
                    }
                }

                // Raw-data and PVM tests only shift timestamps by the test offset; every other
                // test type is first cut to the range window.
                switch (tr.TestType.TestTypeId)
                {
                    case TypeOfTest.RawDataTest:
                    case TypeOfTest.PvmTest: //Raw data is not yet parsed adv results has much more info.
                        //Add firstOffset to all values
                        var firstOffset = tr.TimestampOffset;
                        // Rows are shifted only when the data starts no more than 30 before the
                        // offset. Otherwise the first row's own time becomes TestResultTimeOffset
                        // and the rows stay as they are. With offset 1000, a first row at 980
                        // gives -20 and is shifted; one at 960 gives -40 and is not.
                        if ((int) pureData[0][0] - firstOffset > -30)
                        {
                            if (!tr.Segmented) // non-segmented
                            {
                                // With offset 1000, times 1000 and 1050 become 0 and 50; the row
                                // arrays are changed in place.
                                foreach (var pir in pureData)
                                    pir[0] = ((int) pir[0] - firstOffset);
                                filteredData.Add(pureData);
                                // Records on the test entity the offset the rows were shifted by.
                                tr.TestResultTimeOffset = firstOffset;
                            }
                            else // segmented
                            {
                                // For segmented tests, rows outside every result's [Start, End]
                                // are dropped and the segments are joined, so each gap between
                                // segments shrinks to 1000.
                                var sortedResults = tr.Results.Cast<AdvancedTestResult>().OrderBy(t => t.Start);
                                // i marks the first result, whose rows are shifted by the test
                                // offset only; lastEnd and timeOffsetToSubtract carry over from
                                // one segment to the next.
                                int i = 1;
                                int lastEnd = 0;
                                var joinedSegments = new List<object[]>();
                                var timeOffsetToSubtract = 0;
                                foreach (var result in sortedResults)
                                {
                                    if (i == 1)
                                    {
                                        // Offset raw data to match raw data and cut to fit test results only.
                                        var extraData = pureData.Where(t => (int)t[0] >= result.Start && !((int)t[0] > result.End)).ToList();
                                        foreach (var vector in extraData)
                                            vector[0] = (((int)vector[0] - firstOffset));
                                        joinedSegments.AddRange(extraData);

                                        // EMG also keeps each segment as its own list, next to the
                                        // joined data.
                                        if (sensor is EmgSensor)
                                            filteredData.Add(extraData);

                                        // lastEnd keeps the raw result time, the same scale in
                                        // which the next segment's first row is read.
                                        lastEnd = result.End;
                                        i++;
                                    }
                                    else
                                    {
                                        var extraData = pureData.Where(t => (int)t[0] >= result.Start && !((int)t[0] > result.End)).ToList();
                                        // Segments without rows are skipped, and lastEnd stays at
                                        // the last segment that had data, so the next gap is
                                        // measured from there.
                                        if (extraData.Any()) // only if there is sensor data during the segment
                                        {
                                            // deltaLastEnd is how much the gap to this segment's
                                            // first row exceeds 1000, and the excess adds up over
                                            // segments. A previous end of 5000 and a first row at
                                            // 9000 give 3000, so 9000 becomes 6000 minus the
                                            // offset, which is 1000 after the previous end.
                                            int deltaLastEnd = ((int)extraData.FirstOrDefault()[0] - lastEnd) - 1000;
                                            timeOffsetToSubtract = timeOffsetToSubtract + deltaLastEnd;

                                            foreach (var vector in extraData)
                                                vector[0] = (((int) vector[0] - firstOffset) - timeOffsetToSubtract);
                                            joinedSegments.AddRange(extraData);

                                            if (sensor is EmgSensor)
                                                filteredData.Add(extraData);

                                            lastEnd = result.End;
                                        }
                                    }
                                }

                                // Only the test offset is stored as the time offset; the added
                                // segment shifts are applied to the rows alone.
                                tr.TestResultTimeOffset = firstOffset;

                                // pureData is refilled with the joined segments, so rows outside
                                // every result are left out of the export.
                                pureData.Clear();
                                pureData.AddRange(joinedSegments);
                            }
                        }
                        else
                        {
                            tr.TestResultTimeOffset = (int) pureData[0][0];
                        }

                        break;
                    default:

                        // The baseline is used only for encoder units (MseId 1); it is subtracted
                        // from every value so the encoder reads 0 at the start.
                        var timeOffsetYaxis = 0.0f;
                        var hasTimeOffset = false;                        
                        
                        if (range != null)
                        {
                            // range needs at least two elements here: start at index 0 and end at
                            // index 1.
                            int rangeStart = range[0];
                            int rangeEnd = range[1];

                            //Fix the data range a bit to account for small ranges. 
                            int addStart = tr.TestType.TestTypeId == TypeOfTest.JumpTest ? 1500 : 500;
                            // Padding is applied only when the test has extra data. A jump test
                            // with range [10000, 12000] keeps rows from 8500 to 13000; other test
                            // types keep 9500 to 12500.
                            int addEnd = tr.TestType.TestTypeId == TypeOfTest.JumpTest ? 1000 : 500;

                            // Both branches set TestResultTimeOffset to the test's timestamp
                            // offset. Without extra data this is overwritten with range[0] further
                            // down.
                            if (tr.HasExtraData)
                            {
                                rangeStart = range[0] - addStart;
                                rangeEnd = range[1] + addEnd;
                                tr.TestResultTimeOffset = tr.TimestampOffset;
                            }
                            else
                            {
                                tr.TestResultTimeOffset = tr.TimestampOffset;
                            }

                            // Rows outside the inclusive, possibly padded window are removed.
                            var removableRows = pureData.ToList().Where(d => rangeStart > (int) d[0] || rangeEnd < (int) d[0]).ToList();
                            foreach (var removableRow in removableRows)
                            {
                                pureData.Remove(removableRow);
                            }

                            // If nothing survives the cut, this data set is skipped and its empty
                            // panels are removed at the end.
                            if (pureData.Count == 0) continue;

                            // Boundary rows copy the first and last trigger state onto rangeStart
                            // and rangeEnd, so the trigger column spans the whole window. A window
                            // of 500-2500 with a first row (800, 1) adds (500, 1).
                            if (sensor is TriggerSensor) //TEMP: if trigger sensor (probably a bug that all the data is not there)
                            {
                                var firstPoint = pureData.FirstOrDefault();
                                var lastPoint = pureData.LastOrDefault();

                                if (firstPoint != null && (int) firstPoint[0] > rangeStart)
                                {
                                    if ((byte) firstPoint[1] == 1)
                                        pureData.Add(new object[] {rangeStart, (byte) 1});
                                    else if ((byte) firstPoint[1] == 0)
                                        pureData.Add(new object[] {rangeStart, (byte) 0});
                                }

                                if (lastPoint != null && (int) lastPoint[0] < rangeEnd)
                                {
                                    if ((byte)lastPoint[1] == 1)
                                        pureData.Add(new object[] { rangeEnd, (byte)1 });
                                    else if ((byte)lastPoint[1] == 0)
                                        pureData.Add(new object[] { rangeEnd, (byte)0 });
                                }
                            }

                            // Sorting again puts the boundary rows added above into time order.
                            pureData = pureData.OrderBy(d => d[0]).ToList();
                            var timestampOffset = (int) pureData[0][0];
                            
                            if (tr.HasExtraData)
                            {
                                // The rows are then shifted by rangeStart + addStart, which is
                                // range[0]. The test start lands on 0 and the leading padding gets
                                // negative times; in the jump example above, rows run from -1500
                                // to 3000.
                                if (rangeStart > timestampOffset)
                                {
                                    rangeStart = timestampOffset;
                                }

                                //subtract all time stamps to move test to t0
                                foreach (var data2 in pureData)
                                    data2[0] = (((int) data2[0] - (rangeStart + addStart)));

                                // For encoder units the value at time 0 becomes the baseline;
                                // Single throws unless exactly one row sits at time 0.
                                if (templateUnit != null && templateUnit.UnitType != null && templateUnit.UnitType.MseId == Constants.MSE_ENC_01)
                                {
                                    timeOffsetYaxis =
                                        (float) pureData.Single(t => (int) t[0] == 0)[1];
                                    hasTimeOffset = true;
                                }

                                // Every value is reduced by that baseline, so the encoder reads 0
                                // at the test start.
                                if (hasTimeOffset)
                                foreach (var data2 in pureData)
                                {
                                    if(hasTimeOffset)
                                        data2[1] = (((float)data2[1]) - timeOffsetYaxis);
                                }
                                    

                                // EMG gets the trimmed rows as its single segment.
                                if (sensor is EmgSensor)
                                    filteredData.Add(pureData);

                                // This break leaves the switch early, so extra-data tests skip the
                                // zeroing below and are not flagged TimestampAdjusted; their times
                                // are already shifted.
                                break;
                            }
                            else
                            {
                                // Without extra data, EMG also keeps the trimmed rows as one
                                // segment and goes on to the zeroing below.
                                if (sensor is EmgSensor)
                                    filteredData.Add(pureData);
                            }
                        }
                        else
                        {
                            // Without a range nothing is trimmed, and the rows are shifted by the
                            // test's timestamp offset below.
                            tr.TestResultTimeOffset = tr.TimestampOffset;
                        }
                        
                        

                        // Outside the extra-data path, the encoder baseline is the first row's
                        // value rather than the value at time 0.
                        if (templateUnit != null && templateUnit.UnitType != null)
                        {
                            if ((templateUnit.UnitType.MseId == Constants.MSE_ENC_01))
                            {
                                timeOffsetYaxis = (float)pureData[0][1];
                                hasTimeOffset = true;
                            }
                        }

                        if (range != null && !tr.HasExtraData)
                        {
                            // With a range, times are shifted by range[0] so they read from the
                            // window start; range[0] 10000 turns a row at 10250 into 250.
                            tr.TestResultTimeOffset = range[0];
                        }
                        // Subtract values from time stamp to start at 0
                        foreach (var pureSegment in pureData)
                        {
                            // Every timestamp is shifted by the same offset and, for the encoder,
                            // every value by the same baseline.
                            pureSegment[0] = ((int) pureSegment[0] - tr.TestResultTimeOffset);                            
                            // Subtract to zero when EncoderSensor
                            if(hasTimeOffset)
                                pureSegment[1] = (((float)pureSegment[1]) - timeOffsetYaxis);
                        }
                        // Flags the template unit as having shifted timestamps; the raw-data
                        // branch and the extra-data path leave this flag unset.
                        templateUnit.TimestampAdjusted = true;
                        break;
                }

                // Trigger data is matched through the shared "Triggers" header; other units
                // through reference equality on their template unit.
                IEnumerable<IRawDataPanel> currentPanels;
                if (sensor is TriggerSensor) //TEMP: if trigger sensor (probably a bug that all the data is not there)
                {
                    currentPanels = completeDataList.Where(t => ((string) t.Header == "Triggers"));
                }
                else
                {
                    currentPanels = completeDataList.Where(t => t.TemplateSensor == templateUnit);
                }

                // Built once so the repeated FirstOrDefault lookups below do not rerun the query.
                var panelsArray = currentPanels as IRawDataPanel[] ?? currentPanels.ToArray();
                var currentPanel = panelsArray.FirstOrDefault();
                // A unit whose rows were all removed loses its first panel; its siblings stay and
                // are removed at the end if still empty. A unit with no panel at all ends the
                // whole export with (null, 0, 0).
                if (pureData.Count == 0)
                    completeDataList.Remove(currentPanel); //Remove this coloum since its empty

                //if nothing on currenet panel then return
                if (currentPanel == null)
                    return (null, 0, 0);

                // Needed for the PVM header lookups and the trigger keys below.
                var templateUnitName = ConvertSensorName(templateUnit);
                // Several panels can receive the same rows. They hold references to the same row
                // arrays, so an in-place change to a row shows in every one of them.
                if (sensor is EncoderSensor)
                {
                    // The encoder sensor has 3 channels by default, but only one channel may be active
                    var encoderPosPanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Displacement);
                    var encoderVelPanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Velocity);
                    var encoderForcePanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Force);
                    var encoderPowerPanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Power);

                    // The null-conditional adds skip any channel whose panel was not created for
                    // this unit.
                    encoderPosPanel?.Data.AddRange(pureData);
                    encoderVelPanel?.Data.AddRange(pureData);
                    encoderForcePanel?.Data.AddRange(pureData);
                    encoderPowerPanel?.Data.AddRange(pureData);
                }

                if (sensor is DynaSpeedSensor)
                {
                    var dynaSpeedVelPanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Velocity);
                    var dynaSpeedPosPanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Displacement);
                    var dynaSpeedForcePanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Force);
                    var dynaSpeedPullForcePanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.ForceDyna);
                    var dynaSpeedPowerPanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Power);

                    dynaSpeedVelPanel?.Data.AddRange(pureData);
                    dynaSpeedPosPanel?.Data.AddRange(pureData);
                    dynaSpeedForcePanel?.Data.AddRange(pureData);
                    dynaSpeedPullForcePanel?.Data.AddRange(pureData);
                    dynaSpeedPowerPanel?.Data.AddRange(pureData);
                }

                // The force value at index 1 of every row is smoothed before export.
                // SavGolayImpulse fills filterCoefficients, SavGolayFilter applies them
                // to the values, and the results are written back into the rows by position.
                if (sensor is ForceSensor) //Loadcell
                {
                    // Original filters
                    var filterCoefficients = new Matrix(0, 0);
                    var fftCut = new Matrix(0, 0);
                    SignalUtils.SavGolayImpulse(filterCoefficients, fftCut, 15, 2);

                    //Filter force values
                    var forcePanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Force);
                    // Index 1 must hold a boxed float, because the cast unboxes it directly.
                    var forcePanelData = (Vector)pureData.Select(t => (float)t[1]).ToArray();
                    SignalUtils.SavGolayFilter(forcePanelData, filterCoefficients);

                    // col walks the rows in the same order the vector was built, so the n-th
                    // filtered value goes back to the n-th row.
                    var col = 0;
                    foreach (var forcePanelDataPoint in pureData)
                    {
                        forcePanelDataPoint[1] = (float)forcePanelData[col];
                        col++;
                    }
                    // Rows are handed on after filtering, so the exported force column holds the
                    // smoothed values.
                    forcePanel?.Data.AddRange(pureData);

                }
                // The dual force soft sensor gets the same smoothing as the loadcell.
                if (sensor is DualForceSensor) //softsensor
                {
                    // Original filters
                    var filterCoefficients = new Matrix(0, 0);
                    var fftCut = new Matrix(0, 0);
                    SignalUtils.SavGolayImpulse(filterCoefficients, fftCut, 15, 2);

                    //Filter force values
                    var forcePanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Force);

                    var forcePanelData = (Vector)pureData.Select(t => (float)t[1]).ToArray();
                    SignalUtils.SavGolayFilter(forcePanelData, filterCoefficients);

                    var col = 0;
                    foreach (var forcePanelDataPoint in pureData)
                    {
                        forcePanelDataPoint[1] = (float)forcePanelData[col];
                        col++;
                    }
                    forcePanel?.Data.AddRange(pureData);
                }
                // The dual force plate soft sensor gets the same smoothing again.
                if (sensor is DualForcePlateSensor) //softsensor
                {
                    // Original filters
                    var filterCoefficients = new Matrix(0, 0);
                    var fftCut = new Matrix(0, 0);
                    SignalUtils.SavGolayImpulse(filterCoefficients, fftCut, 15, 2);

                    //Filter force values
                    var forcePanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Force);
                    var forcePanelData = (Vector)pureData.Select(t => (float)t[1]).ToArray();
                    SignalUtils.SavGolayFilter(forcePanelData, filterCoefficients);

                    var col = 0;
                    foreach (var forcePanelDataPoint in pureData)
                    {
                        forcePanelDataPoint[1] = (float)forcePanelData[col];
                        col++;
                    }
                    forcePanel?.Data.AddRange(pureData);
                }
                // Force pole rows go, in time order, to the force, forward-force and ratio panels
                // that combined type 3 creates.
                if (sensor is ForcePoleSensor)
                {
                    var forcePoleForcePanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Force);
                    var forcePoleFwdForcePanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.ForwardForce);
                    var forcePoleFwdFcwPanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.None);

                    // Each panel gets its own sorted sequence of the same row arrays.
                    forcePoleForcePanel?.Data.AddRange(pureData.OrderBy(t=>(int)t[0]));
                    forcePoleFwdForcePanel?.Data.AddRange(pureData.OrderBy(t => (int)t[0]));
                    forcePoleFwdFcwPanel?.Data.AddRange(pureData.OrderBy(t => (int)t[0]));
                }
                // Force plate rows fill the force and centre-of-pressure panels; the plate's other
                // siblings get no rows here and are dropped at the end if still empty.
                if (sensor is ForcePlateSensor) //Forceplate
                {
                    var forcePlateForcePanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Force);
                    var forcePlateCoPPanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.CenterOfPressure);

                    if (forcePlateForcePanel != null)
                    {
                        forcePlateForcePanel.Data.AddRange(pureData);
                        // A force panel whose template unit has no PreferredUnit takes this data's
                        // unit instead; the cast needs the concrete TemplateUnit type.
                        if (((TemplateUnit)forcePlateForcePanel.TemplateSensor).PreferredUnit == null)
                        {
                            forcePlateForcePanel.TemplateSensor = templateUnit;
                        }
                    }
                    forcePlateCoPPanel?.Data.AddRange(pureData);
                }
                if (sensor is EmgSensor) //EMG
                {
                    var emgPanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Volt);
                    emgPanel?.Data.AddRange(pureData);

                    // filteredData has entries only when an EMG branch above added segments or
                    // trimmed rows.
                    emgPanel?.RawSegmentsData.AddRange(filteredData); //Added for raw data exports

                    //Export data to percent vlaues if norm has set with 100% value
                    if (data.NormValue > 0)
                    {
                        // With a norm value, every row is also exported as a percentage of it:
                        // value / norm * 100. Norm 500 and value 250 give 50. Convert.ToInt16
                        // first turns the value into a whole number, so 250.4 counts as 250.
                        if (emgPanel != null)
                        {
                            emgPanel.EmgNormValue = (float) data.NormValue;
                            var exportPercentData = new List<object[]>();
                            // Reads from currentPanel, which for an EMG unit is the single Volt
                            // panel created in the first pass.
                            foreach (var rawData in currentPanel.Data)
                            {
                                var time = (int) rawData[0];
                                var percentValue = (Convert.ToInt16(rawData[1])/currentPanel.EmgNormValue)*100;
                                exportPercentData.Add(new object[] {time, percentValue});
                            }

                            // Percentage rows are new arrays, so the rows in Data keep their raw
                            // values.
                            currentPanel.DataPercent.AddRange(exportPercentData);
                        }
                    }
                }
                // For the IMU, acceleration is always filled and the angle columns only when step
                // detection is off, matching the panels built in the first pass.
                if (sensor is ImuSensor)
                {
                    var imuPanelAcc = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Acceleration);

                    if (imuPanelAcc != null)
                    {
                        imuPanelAcc.Data.AddRange(pureData);
                    }

                    if (stepDetection == false)
                    {
                        var imuPanelAngular = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.AngularVelocity);
                        var imuPanelTilt = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.TiltAngle);
                        var imuPanelEuler = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.EulerAngle);

                        if (imuPanelAngular != null)
                        {
                            imuPanelAngular.Data.AddRange(pureData);
                        }

                        if (imuPanelTilt != null)
                        {
                            imuPanelTilt.Data.AddRange(pureData);
                        }

                        if (imuPanelEuler != null)
                        {
                            imuPanelEuler.Data.AddRange(pureData);
                        }
                    }
                }
                // Laser rows go to whichever of the four variable panels exist; any that are
                // missing are skipped.
                if (sensor is LaserSensor) //Laser
                {
                    var laserVelPanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Velocity);
                    var laserDisPanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Distance);
                    var laserForcePanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Force);
                    var laserPowerPanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Power);

                    if (laserVelPanel != null)
                    {
                        laserVelPanel.Data.AddRange(pureData);
                    }

                    if (laserDisPanel != null)
                    {
                        laserDisPanel.Data.AddRange(pureData);
                    }

                    if (laserForcePanel != null)
                    {
                        laserForcePanel.Data.AddRange(pureData);
                    }

                    if (laserPowerPanel != null)
                    {
                        laserPowerPanel.Data.AddRange(pureData);
                    }
                }
                // PVM panels are found by exact header text, so these strings must match the
                // headers built for id 248. Rows with 0 at index 1 go to acceleration, angular
                // velocity, tilt and average acceleration; rows with 1 go to force, motor and
                // damping.
                if (sensor is PvmSensor) //PVM-sensor
                {
                    var pvmAccPanel = panelsArray.FirstOrDefault(t => t.Header.ToString() == templateUnitName + " (acc)");
                    var pvmAngPanel = panelsArray.FirstOrDefault(t => t.Header.ToString() == templateUnitName + " (ang. vel.)");
                    var pvmForcePanel = panelsArray.FirstOrDefault(t => t.Header.ToString() == templateUnitName + " (force)");
                    var pvmMotorPanel = panelsArray.FirstOrDefault(t => t.Header.ToString() == templateUnitName + " (motor)");
                    var pvmTiltPanel = panelsArray.FirstOrDefault(t => t.Header.ToString() == templateUnitName + " (tilt angles)");
                    var pvmDampPanel = panelsArray.FirstOrDefault(t => t.Header.ToString() == templateUnitName + " (damping)");
                    var pvmAvgAccPanel = panelsArray.FirstOrDefault(t => t.Header.ToString() == templateUnitName + " (acc. avg.)");

                    // Rows whose index-1 value is neither 0 nor 1 go to no panel, and
                    // Convert.ToUInt16 throws for values it cannot convert, such as negatives.
                    var accData = pureData.Where(t => Convert.ToUInt16(t[1]) == 0).ToList();
                    var angData = pureData.Where(t => Convert.ToUInt16(t[1]) == 1).ToList();

                    if (pvmAccPanel != null)
                        pvmAccPanel.Data.AddRange(accData);

                    if (pvmAngPanel != null)
                        pvmAngPanel.Data.AddRange(accData);

                    if (pvmForcePanel != null)
                        pvmForcePanel.Data.AddRange(angData);

                    if (pvmMotorPanel != null)
                        pvmMotorPanel.Data.AddRange(angData);

                    if (pvmTiltPanel != null)
                        pvmTiltPanel.Data.AddRange(accData);

                    if (pvmDampPanel != null)
                        pvmDampPanel.Data.AddRange(angData);

                    if (pvmAvgAccPanel != null)
                        pvmAvgAccPanel.Data.AddRange(accData);
                }
                // EGM rows fill both the angle and the angular-velocity panel.
                if (sensor is EgmSensor)
                {

                    var emgAngPanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.Angle);
                    var emgVelPanel = panelsArray.FirstOrDefault(t => t.TemplateSensor == templateUnit && t.Variable == Variable.AngularVelocity);

                    emgAngPanel?.Data.AddRange(pureData);
                    emgVelPanel?.Data.AddRange(pureData);
                }
                if (sensor is TriggerSensor) //TEMP: if trigger sensor (probably a bug that all the data is not there)
                {
                    // Number in front of the sensor name
                    int dataIndex;
                    // The trigger key is the leading number of the unit name, so "3 Start" gives
                    // 3. Otherwise it is one more than the last stored key, or 0 when none is
                    // stored yet, because a failed TryParse leaves 0.
                    if (!int.TryParse(templateUnitName.Split(' ')[0], out dataIndex))
                    {
                        var indexRecord = currentPanel.TriggerData.LastOrDefault();
                        if (!indexRecord.Equals(default(KeyValuePair<int, KeyValuePair<string, List<object[]>>>)))
                        {
                            dataIndex = indexRecord.Key + 1;
                        }
                    }
                    // Each trigger unit keeps its own row list under its own name inside the
                    // shared panel.
                    KeyValuePair<string, List<object[]>> anotherData = new KeyValuePair<string, List<object[]>>(templateUnitName, pureData);
                    currentPanel.TriggerData.Add(dataIndex, anotherData);
                }

                // If the sensor-specific blocks gave the first panel nothing, it takes all rows,
                // so units with unrecognised sensors still export one column.
                if (currentPanel.Data.Count == 0)
                {
                    currentPanel.Data.AddRange(pureData);
                }
            }

            // The returned min and max are the earliest and latest shifted timestamps over all
            // panels; both stay 0 when there are no panels.
            int minTimeStamp = 0;
            int maxTimeStamp = 0;
            if (completeDataList.Any())
            {
                // When no data set kept any rows, the export gives (null, 0, 0).
                if (!completeDataList.Any(t => t.Data.Any())) return (null, 0, 0);
                // Find the length of the test
                minTimeStamp = completeDataList.SelectMany(t => t.Data).Min(t => (int)t[0]);
                // Computed before empty panels are removed; the check above leaves at least one
                // panel with rows for Min and Max.
                maxTimeStamp = completeDataList.SelectMany(t => t.Data).Max(t => (int)t[0]);

                //if no data found then destory this panel
                var removePanels = new List<IRawDataPanel>();
                foreach (var panel in completeDataList)
                {
                    // UpdateDataDescription runs on every panel, including the empty ones removed
                    // right after.
                    panel.UpdateDataDescription();
                    if (!panel.Data.Any())
                        removePanels.Add(panel);
                }

                // Removal happens in a second loop because a list cannot change while it is being
                // enumerated.
                foreach (var removePanel in removePanels)
                {
                    completeDataList.Remove(removePanel);
                }
            }

            return (completeDataList, minTimeStamp, maxTimeStamp);
        }

        /// <summary>
        /// Searches the visual tree depth-first and returns the first element whose runtime type
        /// equals type exactly. Subclasses do not match, and children are searched in index order.
        /// </summary>
        public static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
            {
                return null;
            }
            if (element.GetType() == type)
            {
                return element;
            }
            Visual foundElement = null;
            // ApplyTemplate builds a control's template children first, so a control that has not
            // been rendered yet still has a visual subtree to search.
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }
            // Stops at the first child subtree that returns a match; gives null when nothing below
            // matches.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                    break;
            }
            return foundElement;

        }

        /// <summary>
        /// Find all properties that have "Description"-attribute
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static IEnumerable<PropertyInfo> GetDescribedProperties<T>(T source) where T : class
        {
            // Uses the runtime type of source, so properties of a derived instance are included
            // even when T is a base type; only public properties are examined.
            return source.GetType().GetProperties().Where(prop => prop.IsDefined(typeof(DescriptionAttribute)));
        }

        public static IEnumerable<PropertyInfo> GetDescribedProperties(Type type)
        {
            // Returns the described properties of type minus any whose name is also described on
            // its direct base type. A base that describes Name and a derived type that adds Mass
            // leave only Mass. BaseType must not be null.
            var baseProps = type.BaseType.GetProperties().Where(prop => prop.IsDefined(typeof(DescriptionAttribute))).ToList();
            var properties = type.GetProperties().Where(prop => prop.IsDefined(typeof(DescriptionAttribute))).ToList();
            foreach (var baseProp in baseProps)
            {
                var found = properties.FirstOrDefault(a => a.Name.Equals(baseProp.Name));
                if(found!=null)
                    properties.Remove(found);
            }
            return properties;
        }
        /// <summary>
        /// Get value for enum description
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string GetEnumDescription(Enum value)
        {
            // Reads the Description of the enum member's field and falls back to the member name.
            // value must be a single named member, because GetField finds no field for an unnamed
            // or combined value.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }
        
        public static SensorTechnology DefineTechnology(int mseId, bool softSensor = false)
        {
            // Ids not listed below, in either numbering, give None.
            var selectedTechnology = SensorTechnology.None;
            if (softSensor)
            {
                switch (mseId)
                {
                    // Soft sensor ids use their own numbering: 1 is the dual force sensor and 2
                    // the dual force plate.
                    case 1:
                        selectedTechnology = SensorTechnology.DualForceSensor;
                        break;
                    case 2:
                        selectedTechnology = SensorTechnology.DualForcePlate;
                        break;
                }
            }
            else
            {
                switch (mseId)
                {
                    case 1: //Encoder - Velocity and displecement
                    case 2: //Loadcell
                    case 3: //Forceplate - force, cop, acc, vel, power and displecement
                    case 4: //Imu- acceleration and angular velocity
                    case 5: //EMG
                    case 6: //EGM - angle and velocity
                    case 7: //Laser
                    case 8: //PVM
                    case 9: //Reppinreader
                    case 10: //Tryolasti
                    case 11: //DynaSpeed
                    case 12: //LinearForce - velocity and force
                        // The cast relies on SensorTechnology members having the same numbers as
                        // ids 1 to 12.
                        selectedTechnology = (SensorTechnology) mseId;
                        break;
                    // Ids 13 and 14 map to named members instead of a cast.
                    case 13: //Trigger
                        selectedTechnology = SensorTechnology.Photocell;
                        break;
                    case 14: //Dualforcesensor
                        selectedTechnology = SensorTechnology.ForceSensor;
                        break;
                }
            }

            return selectedTechnology;
        }

        /// <summary>
        /// Color transition over a hue range, based on: 
        /// 
        /// https://www.sitepoint.com/javascript-generate-lighter-darker-color/
        /// </summary>
        /// <param name="percentage"></param>
        /// <param name="startHue"></param>
        /// <param name="endHue"></param>
        /// <returns></returns>
        public static Color TransitionOfHueRange(double percentage, int startHue, int endHue)
        {
            // percentage 0 gives startHue and 1 gives endHue, linear in between; dividing the
            // degrees by 360 gives the 0..1 hue HslColorToRgb expects. 0.75 between 0 and 120
            // gives 90 / 360 = 0.25, which becomes RGB (102, 204, 0).
            double hue = (percentage * (endHue - startHue) + startHue) / 360;

            // Saturation and lightness are fixed, so only the hue changes across the range.
            double saturation = 1.0;

            double lightness = 0.4;

            return HslColorToRgb(hue, saturation, lightness);
        }

        /// <summary>
        /// Methods used to calculate the color codes.
        /// 
        /// https://www.sitepoint.com/javascript-generate-lighter-darker-color/
        /// </summary>
        /// <param name="hue"></param>
        /// <param name="saturation"></param>
        /// <param name="lightness"></param>
        /// <returns></returns>
        public static Color HslColorToRgb(double hue, double saturation, double lightness)
        {
            byte red;
            byte greeen;
            byte blue;

            // Zero saturation gives grey, with all three channels equal to the lightness; 0.4
            // becomes 102.
            if (saturation == 0)
            {
                red = greeen = blue = PercToColor(lightness);
            }
            else
            {
                double q;

                // q is the upper channel level; lightness 0.4 with saturation 1 gives q = 0.4 × 2
                // = 0.8.
                if (lightness < 0.5)
                {
                    q = lightness * (1.0 + saturation);
                }
                else
                {
                    q = lightness + saturation - lightness * saturation;
                }

                // p is the lower level, placed so that p and q average to the lightness; the
                // example above gives p = 0.
                double p = 2.0 * lightness - q;

                // Red, green and blue sample the hue one third of a turn apart. With hue 0.25, red
                // reads 0.5833, green 0.25 and blue -0.0833, which HueToRgb wraps to 0.9167.
                double huef = 1.0 / 3.0;

                red = PercToColor(HueToRgb(p, q, hue + huef));
                greeen = PercToColor(HueToRgb(p, q, hue));
                blue = PercToColor(HueToRgb(p, q, hue - huef));
            }

            // Color.FromRgb gives a fully opaque colour.
            return Color.FromRgb(red, greeen, blue);
        }


        /// <summary>
        /// Methods used to calculate the color codes.
        /// 
        /// https://www.sitepoint.com/javascript-generate-lighter-darker-color/
        /// </summary>
        /// <param name="p"></param>
        /// <param name="q"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static double HueToRgb(double p, double q, double t)
        {
            // t is wrapped by one turn only, so inputs from -1 to 2 land in 0..1; hues from 0 to
            // 1, shifted by a third either way, stay inside that range.
            if (t < 0.0)
                t++;
            if (t > 1.0)
                t--;
            // Over the turn the level rises from p to q in the first sixth, holds q until one half
            // and falls back to p by two thirds. p 0, q 0.8 and t 0.5833 give 0.8 × 0.0833 × 6 =
            // 0.4.
            if (t < 1.0 / 6.0)
                return p + (q - p) * 6.0 * t;
            if (t < 1.0 / 2.0)
                return q;
            if (t < 2.0 / 3.0)
                return p + (q - p) * (2.0 / 3.0 - t) * 6.0;
            // The last third of the turn stays at the low level p.
            return p;
        }


        /// <summary>
        /// Methods used to calculate the color codes.
        /// 
        /// https://www.sitepoint.com/javascript-generate-lighter-darker-color/
        /// </summary>
        /// <param name="percentage"></param>
        /// <returns></returns>
        public static byte PercToColor(double percentage)
        {
            // Scales a 0..1 level to a byte with rounding; 0.8 becomes 204 and 0.4 becomes 102.
            return ((byte)Math.Round(percentage * 255));
        }
    }
}
