/*
 * Runs stride analysis for a sprint test, either from contact-grid data or from the left and right
 * leg IMU units. On the IMU path it logs the key range held for each unit with data, and when
 * online and both leg units are found it clears their recorded time gaps, recomputes them and
 * requests the remaining data through OnDataAvailable. It marks each unit's transfer state and
 * sets ShouldRecalculate if either is incomplete. It then copies each leg's raw data into the leg
 * buffers, resolves each leg's sample rate and passes both buffers and both rates to StrideCalc.
 * DefineSendingData and PrepareAnalysisData are virtual steps that derived tests can replace.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Services.Calc;
using Caliburn.Micro;
using MathNet.Numerics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public partial class TestBase : ITestBase
    {
        /// <summary>
        /// Unit-type id matched against UnitTypeMseId in every lookup below that selects a leg IMU
        /// unit, both in Data and in the protocol template.
        /// </summary>
        private const int ImuUnitTypeMseId = 4;

        /// <summary>
        /// Builds and returns the StrideCalc results; the StrideCalc instance is disposed before
        /// returning on either path.
        /// </summary>
        protected List<ITestResult> AnalyzeSprintData(Type resultType)
        {
            var analysisResults = new List<ITestResult>();
            var strideCalc = new StrideCalc();

            // On the contact-grid path, StrideCalc receives the motion, contact-grid and left-leg
            // buffers in their current state, with zero sample rates and no side or transfer step.
            if (_cgInUse)
            {
                analysisResults = strideCalc.PrepareAndAnalyzeStrideData(this, resultType,
                _motionDataBuffer.Select(t => t.Value).ToList(),
                _contactGridDataBuffer.Select(t => t.Value).ToList(),
                _leftLegDataBuffer.Select(t => t.Value).ToList(),
                null,
                _nextSide,
                false,
                0,
                0).ToList();
            }
            else
            {
                // Only entries with raw data are logged, so Min and Max always have at least one
                // key.
                foreach (var testData in Data.Where(t => t.RawData.Any()))
                {
                    // Any logging failure for one entry is caught and logged, so it never stops
                    // the analysis.
                    try
                    {
                        var unitName = testData.TemplateUnit.Name;
                        var start = testData.RawData.Min(t => t.Key);
                        var finish = testData.RawData.Max(t => t.Key);
                        IoC.Get<Castle.Core.Logging.ILogger>().Info($"Available data for>{unitName} from>{start} to>{finish}");
                    }
                    catch (Exception ex)
                    {
                        IoC.Get<Castle.Core.Logging.ILogger>().Error("[TestBase] > Error occurred while processing test data", ex);
                    }
                }

                // In this class the connection is always -1 and either unit may be null; derived
                // tests can return other values.
                var sendingData = DefineSendingData();
                var sensor = sendingData.Sensor;
                var sensorConnection = sendingData.Connection;
                var leftUnit = sendingData.LeftUnit;
                var rightUnit = sendingData.RightUnit;

                if (!Offline)
                {
                    // The payload for OnDataAvailable is the connection, if one was given,
                    // followed by the list holding both leg units.
                    var dataToSend = new List<object>();

                    if (sensorConnection != -1)
                        dataToSend.Add(sensorConnection);

                    // Data is requested only when both leg units exist; with one missing, transfer
                    // flags and ShouldRecalculate are left as they are.
                    if (leftUnit != null && rightUnit != null)
                    {
                        dataToSend.Add(new List<ITemplateUnit> { leftUnit, rightUnit });

                        var gap = GetUnitDataRange();

                        //Removing Imu data gaps recorded like [start .. end]
                        if (UnitTimeGaps != null)
                        {
                            // The matching entries are copied into a list first, so removing them
                            // from UnitTimeGaps does not disturb the enumeration.
                            var pairsToDelete = UnitTimeGaps.Where(t => t.Key == leftUnit.PreferredUnit || t.Key == rightUnit.PreferredUnit).ToList();

                            if (pairsToDelete.Any())
                            {
                                foreach (KeyValuePair<IUnit, int[]> pair in pairsToDelete.ToList())
                                {
                                    UnitTimeGaps.Remove(pair);
                                }
                            }
                        }

                        // Removing the old entries first means the gaps found for the current data
                        // range are not mixed with gaps recorded earlier for the same units.
                        FindUnitDataGaps(gap, new List<IUnit>
                        {
                            leftUnit.PreferredUnit,
                            rightUnit.PreferredUnit
                        });

                        OnDataAvailable(sensor, dataToSend.ToArray(), null);

                        // Each flag is read after OnDataAvailable returns, so it reflects whatever
                        // that request left untransferred.
                        leftUnit.DataFullyTransferred = !leftUnit.PreferredUnit.UntransferredDataIsAvailable;
                        rightUnit.DataFullyTransferred = !rightUnit.PreferredUnit.UntransferredDataIsAvailable;

                        // One incomplete leg is enough to flag the whole test for recalculation.
                        if (!leftUnit.DataFullyTransferred || !rightUnit.DataFullyTransferred)
                        {
                            ShouldRecalculate = true;
                        }
                    }
                }

                // The property pattern also rejects entries whose TemplateUnit is null; a side
                // with no matching entry yields a null list.
                List<KeyValuePair<int, object[]>> leftImuData = Data.FirstOrDefault(t =>
                        t.TemplateUnit is
                        {
                            IsPrimary: true,
                            UnitTypeMseId: ImuUnitTypeMseId,
                            Side: BodySide.Left
                        })?.RawData
                        .ToList(),
                    rightImuData = Data.FirstOrDefault(t =>
                            t.TemplateUnit is
                            {
                                IsPrimary: true,
                                UnitTypeMseId: ImuUnitTypeMseId,
                                Side: BodySide.Right
                            })
                        ?.RawData.ToList();

                // Derived tests can trim or replace either list here; the base method leaves both
                // unchanged.
                PrepareAnalysisData(ref leftImuData, ref rightImuData);

                // A null list leaves that leg's buffer holding its previous contents; ToDictionary
                // throws if the list repeats a key.
                if (leftImuData != null)
                {
                    _leftLegDataBuffer = leftImuData.ToDictionary(t => t.Key, t => t.Value);
                }

                if (rightImuData != null)
                {
                    _rightLegDataBuffer = rightImuData.ToDictionary(t => t.Key, t => t.Value);
                }

                // The rate stored with the test data is used first, and 0 when there is no
                // matching entry.
                int leftLegSensorRate = Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary
                                                              && t.TemplateUnit.UnitTypeMseId == ImuUnitTypeMseId
                                                              && t.TemplateUnit.Side == BodySide.Left)
                                            ?.SampleRate ?? 0;

                // The fallback applies only when the unit's own SampleRate is also 0: data rate 0,
                // unit SampleRate 0 and RecordingSampleRate 200 gives 200, but a unit SampleRate
                // of 100 leaves the rate at 0.
                if (leftLegSensorRate == 0)
                {
                    var templateUnit = Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary
                                                        && t.TemplateUnit.UnitTypeMseId == ImuUnitTypeMseId
                                                        && t.TemplateUnit.Side == BodySide.Left)?.TemplateUnit;

                    if (templateUnit?.PreferredUnit != null && templateUnit.PreferredUnit.SampleRate == 0)
                    {
                        leftLegSensorRate = templateUnit.PreferredUnit.RecordingSampleRate;
                    }
                }

                int rightLegSensorRate = Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary
                                                              && t.TemplateUnit.UnitTypeMseId == ImuUnitTypeMseId
                                                              && t.TemplateUnit.Side == BodySide.Right)
                                            ?.SampleRate ?? 0;

                if (rightLegSensorRate == 0)
                {
                    var templateUnit = Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary
                                                        && t.TemplateUnit.UnitTypeMseId == ImuUnitTypeMseId
                                                        && t.TemplateUnit.Side == BodySide.Right)?.TemplateUnit;

                    if (templateUnit?.PreferredUnit != null && templateUnit.PreferredUnit.SampleRate == 0)
                    {
                        rightLegSensorRate = templateUnit.PreferredUnit.RecordingSampleRate;
                    }
                }

                // On the IMU path the right-leg buffer takes the contact-grid slot, with
                // TestSide.Right, a true flag and both resolved rates.
                analysisResults = strideCalc.PrepareAndAnalyzeStrideData(this, resultType,
                    _motionDataBuffer.Select(t => t.Value).ToList(),
                    _leftLegDataBuffer.Select(t => t.Value).ToList(),
                    _rightLegDataBuffer.Select(t => t.Value).ToList(),
                    null,
                    TestSide.Right,
                    true,
                    leftLegSensorRate,
                    rightLegSensorRate).ToList();
            }

            strideCalc.Dispose();
            strideCalc = null;

            return analysisResults;
        }

        #region [Methods]

        /// <summary>
        /// Picks the first primary IMU unit with a preferred unit on each side, logs whether each
        /// one was found and takes the sending sensor from the left unit, or from the right when
        /// the left is missing.
        /// </summary>
        protected virtual ( ISensor? Sensor, int Connection, ITemplateUnit? LeftUnit, ITemplateUnit? RightUnit ) DefineSendingData()
        {
            ITemplateUnit? leftLegSensorUnit = ProtocolStep.Template.UnitTypes.FirstOrDefault(t =>
                t != null && t.IsPrimary
                          && t.PreferredUnit != null
                          && t.UnitTypeMseId == ImuUnitTypeMseId
                          && t.Side == BodySide.Left);

            if (leftLegSensorUnit != null)
            {
                IoC.Get<Castle.Core.Logging.ILogger>().Info($"Left Imu selected> Key> {leftLegSensorUnit.PreferredUnit.Key}");
            }
            else
            {
                IoC.Get<Castle.Core.Logging.ILogger>().Warn($"Left Imu is missing");
            }

            //Проверяем ИМУ блоки на правой стороне
            ITemplateUnit? rightLegSensorUnit = ProtocolStep.Template.UnitTypes.FirstOrDefault(t =>
                t != null && t.IsPrimary
                          && t.PreferredUnit != null
                          && t.UnitTypeMseId == ImuUnitTypeMseId
                          && t.Side == BodySide.Right);

            if (rightLegSensorUnit != null)
            {
                IoC.Get<Castle.Core.Logging.ILogger>().Info($"Right Imu selected> Key> {rightLegSensorUnit.PreferredUnit.Key}");
            }
            else
            {
                IoC.Get<Castle.Core.Logging.ILogger>().Warn($"Right Imu is missing");
            }

            var sensor = default(ISensor);

            // The sensor is the first one listed on the chosen unit, so it is null when that unit
            // has no sensors or when neither side is found.
            if (leftLegSensorUnit != null)
            {
                sensor = leftLegSensorUnit.PreferredUnit.Sensors
                    .FirstOrDefault();
            }
            else if (rightLegSensorUnit != null)
            {
                sensor = rightLegSensorUnit.PreferredUnit.Sensors
                    .FirstOrDefault();
            }

            // The connection is always -1, which makes AnalyzeSprintData leave it out of the
            // payload.
            return (sensor, -1, leftLegSensorUnit, rightLegSensorUnit)!;
        }

        /// <summary>
        /// Hook that runs after the raw leg data is copied and before the leg buffers are filled;
        /// either list may arrive null.
        /// </summary>
        protected virtual void PrepareAnalysisData(ref List<KeyValuePair<int, object[]>>? leftImuData, ref List<KeyValuePair<int, object[]>>? rightImuData)
        {
        }

        /// <summary>
        /// Hook with an empty body in this class; derived tests can override it.
        /// </summary>
        protected virtual void TransferDataBeforeCalc()
        {
        }

        #endregion
    }
}
