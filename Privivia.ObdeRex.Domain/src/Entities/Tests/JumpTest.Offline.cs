/*
 * Replays stored jump-test samples to rebuild results and prepares the state a recalculation
 * needs. InitRecalculation runs first: it sets the status to recalculating, resets the
 * jump-detection fields, and works out body weight, sample rate and the per-condition jump state.
 * ProcessOfflineData then feeds the recorded rows into ProcessIrMat or ProcessForcePlatform one at
 * a time, flagging the final row. Combined left/right/both data is held in three tuple fields
 * until the last batch arrives. CheckDataCollections and CreateNewDataCollection can rebuild the
 * side collections from columns of the combined rows, so the rows can then be matched by
 * timestamp.
 */
using CircularStack;

using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;

using System.Windows;
using System.Windows.Controls;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

public sealed partial class JumpTest : TestBase
{
    protected override bool ProcessOfflineData(OfflineDataReceivedEventArgs eventArgs, ITestBase test, TemplateUnit templateUnit, CombinedTemplateUnit combinedTemplateUnit)
    {
        // Only recalculation requests are handled here, and every one of them returns true; all
        // other offline data goes to the base implementation.
        if (eventArgs.ShouldRecalculate)
        {
            if (eventArgs.Sensor is TriggerSensor)
            {
                // The counter is decremented inside the lazy Select, so it runs once per row in
                // enumeration order. With 3 rows it yields 2, 1, 0, so only the third row has
                // LastValue set.
                List<object[]> values = eventArgs.Data;
                int dataSetsDecrement = values.Count;
                foreach (DataReceivedEventArgs data in
                    values.Select(d => new DataReceivedEventArgs
                    {
                        Data = d,
                        Sensor = eventArgs.Sensor,
                        ShouldPlot = true,
                        ShouldSave = true,
                        LastValue = --dataSetsDecrement == 0
                    }))
                {
                    ProcessIrMat(data, templateUnit);
                }

                return true;
            }

            // Combined sensors deliver each body side in a separate call, so each batch is stored
            // by side and nothing is processed until the batch marked LastData arrives.
            if (_primarySensorCombined)
            {
                // The side comes from the plain template unit if there is one, otherwise from the
                // combined unit, and falls back to Both when neither is given.
                BodySide bodySide = BodySide.Both;
                if (templateUnit != null)
                {
                    bodySide = templateUnit.Side;
                } else if (combinedTemplateUnit != null)
                {
                    bodySide = combinedTemplateUnit.Side;
                }

                switch (bodySide)
                {
                    case BodySide.Both:
                        _bothOfflineData = (eventArgs.Sensor, eventArgs.Data, combinedTemplateUnit);
                        break;
                    case BodySide.Left:
                        _leftOfflineData = (eventArgs.Sensor, eventArgs.Data, templateUnit);
                        break;
                    case BodySide.Right:
                        _rightOfflineData = (eventArgs.Sensor, eventArgs.Data, templateUnit);
                        break;
                }

                if (eventArgs.LastData)
                {
                    // This must run before the loop, because it can replace the left and right
                    // collections with versions that have one row per combined row.
                    CheckDataCollections();

                    _lastDataIndex = _bothOfflineData.Item2.Count - 1;
                    int dataSetsCount = _bothOfflineData.Item2.Count;
                    int considered = 0;
                    // The combined rows drive the replay in timestamp order (column 0). Left and
                    // right rows are looked up by the same timestamp and processed before the
                    // combined row for that instant.
                    foreach (object[] item in _bothOfflineData.Item2.OrderBy(t => (int)t[0]))
                    {
                        int timestamp = (int)item[0];
                        object[] leftItem = _leftOfflineData.Item2.FirstOrDefault(t => (int)t[0] == timestamp);
                        // A side row is replayed only when that side's sensor is a
                        // ForcePlateSensor and a row with the same timestamp exists. Side rows
                        // never carry LastValue.
                        if (leftItem != null && _leftOfflineData.Item1 is ForcePlateSensor)
                        {
                            _isCalibrated = true;
                            if (_leftOfflineData.Item3.PreferredUnit != null)
                            {
                                // The recorded sample rate of the data is copied onto the unit
                                // before each replayed row, so processing uses the rate of the
                                // recording.
                                _leftOfflineData.Item3.PreferredUnit.SampleRate = eventArgs.DataSampleRate;
                            }
                            DataReceivedEventArgs leftData = new()
                            {
                                Data = leftItem,
                                Sensor = _leftOfflineData.Item1,
                                ShouldPlot = true,
                                ShouldSave = true,
                            };
                            ProcessForcePlatform(leftData, _leftOfflineData.Item3);
                        }

                        object[] rightItem = _rightOfflineData.Item2.FirstOrDefault(t => (int)t[0] == timestamp);
                        if (rightItem != null && _rightOfflineData.Item1 is ForcePlateSensor)
                        {
                            _isCalibrated = true;
                            if (_rightOfflineData.Item3.PreferredUnit != null)
                            {
                                _rightOfflineData.Item3.PreferredUnit.SampleRate = eventArgs.DataSampleRate;
                            }
                            DataReceivedEventArgs rightData = new()
                            {
                                Data = rightItem,
                                Sensor = _rightOfflineData.Item1,
                                ShouldPlot = true,
                                ShouldSave = true,
                            };
                            try
                            {
                                ProcessForcePlatform(rightData, _rightOfflineData.Item3);
                            }
                            catch (Exception e)
                            {
                            }
                        }

                        // Only a DualForcePlateSensor gets the combined row. The considered
                        // counter reaches dataSetsCount on the final sorted row, so only that row
                        // is marked LastValue.
                        if (_bothOfflineData.Item1 is DualForcePlateSensor)
                        {
                            considered++;
                            _isCalibrated = true;
                            if (_bothOfflineData.Item3.PreferredUnit != null)
                            {
                                _bothOfflineData.Item3.PreferredUnit.SampleRate = eventArgs.DataSampleRate;
                            }
                            DataReceivedEventArgs bothData = new()
                            {
                                Data = item,
                                Sensor = _bothOfflineData.Item1,
                                ShouldPlot = true,
                                ShouldSave = true,
                                LastValue = considered == dataSetsCount
                            };
                            try
                            {
                                ProcessForcePlatform(bothData, _bothOfflineData.Item3);
                            } catch (Exception e)
                            {

                            }
                        }
                    }
                }
            } else if (eventArgs.Sensor is ForcePlateSensor)
            {
                // A single force plate is replayed in timestamp order, with _lastDataIndex
                // pointing at the final sorted row, which is also the only one flagged LastValue.
                List<object[]> data = eventArgs.Data.OrderBy(t => (int)t[0]).ToList();
                _lastDataIndex = data.Count - 1;
                _isCalibrated = true;
                if (templateUnit.PreferredUnit != null)
                {
                    templateUnit.PreferredUnit.SampleRate = eventArgs.DataSampleRate;
                }
                int dataCount = data.Count;
                foreach (DataReceivedEventArgs d in
                    data.Select(d => new DataReceivedEventArgs
                        {
                            Data = d,
                            Sensor = eventArgs.Sensor,
                            ShouldPlot = true,
                            ShouldSave = true,
                            LastValue = --dataCount == 0
                    }))
                {
                    ProcessForcePlatform(d, templateUnit);
                }
            }
            return true;
        }

        return base.ProcessOfflineData(eventArgs, test, templateUnit, combinedTemplateUnit);
    }

    /// <summary>
    /// Runs only when the combined collection and the side collections differ in length, and only
    /// when combined rows have at least four columns. MultiTestData then supplies (unit id, column
    /// index) pairs, and the pairs whose id matches the left or right template unit rebuild that
    /// side from the combined rows.
    /// </summary>
    private void CheckDataCollections()
    {
        if (_bothOfflineData.Item2.Count != _leftOfflineData.Item2.Count ||
            _bothOfflineData.Item2.Count != _rightOfflineData.Item2.Count)
        {
            if (_bothOfflineData.Item2.First().Length >= 4)
            {
                ITestData multiTestData = Data.FirstOrDefault(d => d is MultiTestData);
                if (multiTestData != null)
                {
                    foreach ((int, int) dataStruct in multiTestData.GetDataStructure())
                    {
                        if (dataStruct.Item1 == _leftOfflineData.Item3.Id)
                        {
                            _leftOfflineData = CreateNewDataCollection(dataStruct, _leftOfflineData);
                        }

                        if (dataStruct.Item1 == _rightOfflineData.Item3.Id)
                        {
                            _rightOfflineData = CreateNewDataCollection(dataStruct, _rightOfflineData);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Builds one five-column row per combined row and keeps the original sensor and template unit.
    /// With dataStruct (7, 2) and the combined row {100, 1.5f, 2.5f, 3.5f}, the new row is {100,
    /// 2.5f, 0f, 0f, 0f}. The cast requires that column to hold a boxed float.
    /// </summary>
    private ValueTuple<ISensor, List<object[]>, ITemplateUnit> CreateNewDataCollection(
        (int, int) dataStruct, ValueTuple<ISensor, List<object[]>, ITemplateUnit> dataSource)
    {
        ISensor sensor = dataSource.Item1;
        ITemplateUnit templateUnit = dataSource.Item3;
        List<object[]> collection = new();
        foreach (object[] dataSource1 in _bothOfflineData.Item2)
        {
            int timestamp = (int)dataSource1[0];
            float left = (float)dataSource1[dataStruct.Item2];
            collection.Add(new object[] { timestamp, left, 0f, 0f, 0f });
        }

        return
            new ValueTuple<ISensor, List<object[]>, ITemplateUnit>(sensor, collection, templateUnit);
    }

    /// <summary>
    /// Widens the shown range around all jump results. For example, if the earliest Start is 4000,
    /// the latest End is 6000 and TimestampOffset is 0, the range is [2500, 6500].
    /// </summary>
    protected override int[] GetUnitDataRange()
    {
        if (Results != null && Results.Any())
        {
            int start = Results.Min(t => (t as JumpTestResult).Start) + TimestampOffset - 1500;
            int end = Results.Max(t => (t as JumpTestResult).End) + TimestampOffset + 500;
            return new int[] { start, end };
        }

        return base.GetUnitDataRange();
    }

    /// <summary>
    /// With timestamp triggering, a request to go idle, including a call with no argument, is
    /// turned into Started, so the test is never set back to idle this way.
    /// </summary>
    public override TestStatuses ChangeTestStatus(TestStatuses newStatus = TestStatuses.Idle)
    {
        if (_triggerType == TriggerType.Timestamp && newStatus == TestStatuses.Idle)
        {
            newStatus = TestStatuses.Started;
        }
        return base.ChangeTestStatus(newStatus);
    }

    protected override bool InitRecalculation(ITestResult initResult = null)
    {
        // The status changes before anything else, so the state is already Recalculating while the
        // base initialisation runs.
        ChangeTestStatus(TestStatuses.Recalculating);

        // The force plate counts as primary if a primary unit type or a primary combined unit type
        // has the matching id. This flag decides whether the force-plate setup below runs.
        _forcePlatePrimary = ProtocolStep.Template.UnitTypes.Any(t => t.IsPrimary && t.UnitTypeMseId == (int)UnitTypes.ForcePlate);
        if (!_forcePlatePrimary)
        {
            _forcePlatePrimary = ProtocolStep.Template.CombinedUnitTypes.Any(t => t.IsPrimary && t.CombinedUnitTypeId == 2);
        }

        if (ProtocolStep.Template.CombinedUnitTypes.Any(t => t.IsPrimary))
        {
            _primarySensorCombined = true;
        }

        // Detection fields are reset only if the base initialisation succeeds; if it fails, false
        // is returned with the old state left unchanged.
        bool result = base.InitRecalculation(initResult);
        if (result)
        {
            _testData = null;
            _testIsRunning = false;
            _edge = 1;
            _jumpNumber = 0;
            _jumping = false;
            _timestamp = 0;
            _prellTimestamp = 0;
            _lastFallTimestamp = 0;
            _ignoreTime = 0;
            _prell = false;
            _result = null;
            _tmpTimeStamp = 0;
            _takeoffValidating = false;
            _canProcessData = true;
            // Body weight in newtons, computed from the person's current weight in kilograms times
            // standard gravity. The force-plate branch overwrites it.
            _bodyWeight = (float)Person.CurrentWeight * Constants.GRAVITY;
            // Weight in kilograms comes from the result being recalculated if there is one,
            // otherwise from UsedWeight.
            if (initResult is JumpTestResult jumpResult)
            {
                _bWkg = jumpResult.UserWeight;
            }
            else
            {
                _bWkg = UsedWeight;
            }
            // If that weight is more than 20% below the current weight, the biometric record taken
            // closest to Taken is used instead. For example, with a current weight of 80 the
            // threshold is 64, so a stored 60 is replaced.
            if (_bWkg < Person.CurrentWeight - (Person.CurrentWeight * 0.2))
            {
                IBiometrics biometrics = Person.Biometrics.OrderBy(dt => Math.Abs((dt.DateAndTime - Taken).Ticks)).First();
                _bWkg = biometrics.Weight.Value;
            }
            _bWN = _bWkg * Constants.GRAVITY;

            // The default value, which only the Rj and H cases below change, and only when the
            // force plate is primary.
            _stateH = 1;
            if (_forcePlatePrimary)
            {
                // With a force plate primary, body weight and mass come from _bWkg rather than the
                // current weight, so _mass ends up equal to _bWkg.
                _detectedWeight = _bWkg * Constants.GRAVITY;
                _bodyWeight = _detectedWeight;
                _mass = _bodyWeight / Constants.GRAVITY;
                _readyToJump = true;
                _forceList.Clear();
                _played = false;
                _jumped = false;
                _startIdx = 0;
                _waitMilliseconds = 0;
                _bothDataBuffer?.Clear();
                _leftDataBuffer?.Clear();
                _rightDataBuffer?.Clear();
                ITestData data = Data.FirstOrDefault(d => d.TemplateUnit.IsPrimary && d.TemplateUnit.UnitTypeMseId == (int)UnitTypes.ForcePlate);
                if (data != null)
                {
                    // A missing sample rate is derived from the gap between the first two raw-data
                    // keys in order; keys 0 and 5 give 1000 / 5 = 200. With fewer than two samples
                    // it defaults to 200.
                    if (data.SampleRate <= 0)
                    {
                        if (data.RawData != null && data.RawData.Any() && data.RawData.Count >= 2)
                        {
                            List<KeyValuePair<int, object[]>> list = data.RawData
                                .OrderBy(a => a.Key)
                                .ToList();
                            data.SampleRate = 1000 / (list[1].Key - list[0].Key);
                        }
                        else
                        {
                            data.SampleRate = 200;
                        }
                    }
                    _sampleRate = data.SampleRate;
                }
                TestConditionCode code = ProtocolStep.Template.Condition.TestConditionId;
                switch (code)
                {
                    case TestConditionCode.Rj:
                        _stateH = 0;
                        _jumpNumber = 1;
                        break;
                    case TestConditionCode.H:
                        // The property changes the state only if it parses as a bool. If it does
                        // not, _stateH stays 1 and _jumpNumber keeps its reset value of 0.
                        string includeZero = ProtocolStep.Template.GetProperty("IncludeJumpZero");
                        if (!string.IsNullOrEmpty(includeZero) && bool.TryParse(includeZero, out _includeJumpZero))
                        {
                            _stateH = _includeJumpZero ? 1 : 0;
                            _jumpNumber = 1;
                        }
                        break;
                    case TestConditionCode.Sj:
                    case TestConditionCode.Cmj:
                    case TestConditionCode.Lj:
                        _fpJumpState = FpJumpStates.WaitingMovementStart;
                        break;
                    case TestConditionCode.Dj:
                        // A full recalculation starts by searching for the zero state.
                        // Recalculating a single result reuses its stored ForceZeroOffset and
                        // waits for the first landing.
                        if (initResult == null)
                        {
                            _fpJumpState = FpJumpStates.GettingZeroState;
                            _zeroFound = false;
                            _zeroWeight = 0;
                        }
                        else
                        {
                            _fpJumpState = FpJumpStates.WaitingFirstLanding;
                            _zeroFound = true;
                            _zeroWeight = ((JumpTestResult)initResult).ForceZeroOffset;
                            _mass = _bWkg;
                        }
                        // Holds (Taken, DropHeight, Side) for each drop jump: the single result
                        // when one is given, otherwise every result ordered by Start.
                        djInitData = new();
                        if (initResult != null)
                        {
                            var res = (JumpTestResult)initResult;
                            djInitData.Add((res.Taken, res.DropHeight, res.Side));
                        }
                        else
                        {
                            foreach (JumpTestResult testResult in Results.Cast<JumpTestResult>().OrderBy(t => t.Start))
                            {
                                djInitData.Add((testResult.Taken, testResult.DropHeight, testResult.Side));
                            }
                        }

                        if (initResult is JumpTestResult { } r)
                        {
                            // The drop height is truncated to an int.
                            DropHeight = (int)r.DropHeight;
                        }
                        break;
                }
            }
            // A single-result recalculation takes its side from that result; a full one keeps the
            // current side.
            TestSide = initResult == null ? TestSide : initResult.Side;
        }

        return result;
    }
}
