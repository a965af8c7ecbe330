/*
 * Turns raw sensor samples into jump results. DisplayData forwards each hardware sample's
 * timestamp and position for display. CheckStability compares two consecutive 25-sample force
 * windows to decide whether the athlete is standing still. ManageResult and CalculateVariables
 * share the _result field: ManageResult opens a result at landing, and CalculateVariables
 * completes it, stores it and then clears the field. In live mode, the first stored jump also
 * switches the test status, and each jump can publish a biofeedback message. Offline results are
 * kept separately.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

public sealed partial class JumpTest : TestBase
{
    #region ObdeRex Methods

    private void DisplayData(DataReceivedEventArgs e, ITemplateUnit t)
    {
        // Soft sensors produce no display data, so their samples are dropped here.
        if (e.Sensor is SoftSensor)
        {
            return;
        }

        var ts = (int)e.Data[0];
        var position = 0.0f;

        position = (float)e.Data[1];

        // The payload is a leading zero byte, then the int timestamp, then the float position.
        OnDataAvailable(e.Sensor, new object[]
        {
            (byte)0,
            ts,
            position,
        }, t);
    }

    private bool CheckStability()
    {
        var tmpFirstWindow = new float[25];
        var tmpSecondWindow = new float[25];

        // This needs at least 50 force samples, because copying a full window from an index past
        // the list's end throws.
        _forceList.Select(d => d.force).ToList().CopyTo(0, tmpFirstWindow, 0, 25);
        _forceList.Select(d => d.force).ToList().CopyTo(25, tmpSecondWindow, 0, 25);

        tmpFirstWindow.Max();
        tmpFirstWindow.Min();

        var avgValFirst = tmpFirstWindow.Sum() / tmpFirstWindow.Length;

        tmpSecondWindow.Max();
        tmpSecondWindow.Min();

        var avgValSecond = tmpSecondWindow.Sum() / tmpSecondWindow.Length;

        var delta = Math.Abs(avgValFirst - avgValSecond);

        // Stable means a mean force above 100 in the first window and means that differ by at most
        // 2. For example, means of 702 and 701 pass. A first mean of 80 fails and clears the list,
        // so a fresh 50 samples must be collected.
        if (avgValFirst > 100 && delta <= 2)
        {
            return true;
        }

        _forceList.Clear();
        return false;
    }

    private void CalculateVariables(ISensor sensor, byte edge, TemplateUnit t)
    {
        var testCondition = ProtocolStep.Template.Condition.Code;
        var tf = _result.FlightTime;
        var height = _result.Height;
        var dropHeight = DropHeight;

        _result.End = _timestamp - TimestampOffset;
        _result.UserWeight = UsedWeight;

        if (Offline)
        {
            if (testCondition == "DJ")
            {
                // The count of offline results already stored picks the init entry, so the nth
                // offline drop jump uses djInitData[n].
                var djOrder = _recalculatedResults.Count;
                var initData = djInitData[djOrder];

                _result.Taken = initData.taken;
                _result.DropHeight = initData.bodyWeight;
                _result.Side = initData.side;
            }
        }

        var power = 0.0f;

        if (testCondition == "RJ" || testCondition == "DJ" || testCondition == "H")
        {
            var tfInSec = tf / 1000.00f;
            var contactInSec = _contactTime / 1000.00f;

            // Height divided by contact time in seconds, e.g. 30 / 0.2 gives 150.
            var heightCnt = _result.Height / contactInSec;

            var powerPerKgBW = 0.0f;
            var kLeg = 0.0f;
            var previousHeight = (float)dropHeight;

            if (testCondition == "DJ")
            {
                // Velocities use 9.80665 as standard gravity, and the heights in centimetres are
                // divided by 100.
                var vDrop = Math.Sqrt(19.6133f * DropHeight / 100f); // m/s
                var vTakeOff = Math.Sqrt(19.6133f * height / 100f); // m/s - immediately after take off (v0)
                var vToMax = 2 * vDrop / Constants.GRAVITY; // time from taking off, through reaching max height and then falling back to ground
                var scmDj = (contactInSec * tfInSec) / (tfInSec + vToMax);

                powerPerKgBW = (float)(96.17039f * tfInSec * (contactInSec + tfInSec) / (8 * scmDj));
            }
            else
            {
                // For a flight time of 500 ms and a contact time of 200 ms, this gives 96.17039 ×
                // 0.5 × 0.7 / 0.8 ≈ 42.07.
                powerPerKgBW = (float)(96.17039f * tfInSec * (contactInSec + tfInSec) / (4 * contactInSec));
                kLeg = (float)JumpCalc.CalcHoppingStiffness(_bodyWeight, contactInSec, tfInSec) / 1000;
                // Hopping tests use the previous hop's height, while drop jumps keep the drop
                // height set above.
                previousHeight = _previousHcg;
            }

            var dri = (height + previousHeight) / (Constants.GRAVITY * contactInSec * contactInSec);

            // Absolute power is only set when the person has a biometric record with a weight,
            // taking the latest one by date. Otherwise it stays 0.
            if (Person != null && Person.Biometrics.Count > 0)
            {
                var biometry = Person.Biometrics.OrderBy(d => d.DateAndTime).LastOrDefault(d => d.Weight.HasValue);
                if (biometry != null)
                {
                    var selectedWeight = biometry.Weight.Value;
                    power = powerPerKgBW * selectedWeight;
                }
            }

            _result.ContactTime = _contactTime;
            _result.PowerPerKgBw = powerPerKgBW;
            _result.Power = power;
            _result.Stiffness = kLeg;
            _result.HcIndex = heightCnt;
            _result.Dri = dri;

            // This height becomes previousHeight for the next hop in a hopping test.
            _previousHcg = height;
        }
        TestEndTime = DateTime.Now;

        if (!Offline)
        {
            // Start had the offset subtracted, so the offset is added back before validation. Only
            // results that pass are stored and signalled.
            if (ValidateResultStart(_result.Start + TimestampOffset))
            {
                Results.Add(_result);
                OnDataAvailable(sensor, new object[] { 0, edge }, t);
            }

            // The status changes only when the stored count is exactly one, which is the first
            // accepted jump.
            if (Results.Count == 1)
            {
                var testId = ProtocolStep.Template.Condition.TestConditionId;

                var havingTimerSecondarySensor = ProtocolStep.Template.TimerBasedTest;

                if (testId == TestConditionCode.H || testId == TestConditionCode.Rj)
                {
                    // A recalculation keeps its status. Only the custom status text is replaced.
                    if (TestStatusses != TestStatuses.Recalculating)
                    {
                        TestStatusses = TestStatuses.Recording;
                    }

                    if (havingTimerSecondarySensor)
                    {
                        ChangeCustomStatus("Recording", "Press RESET to stop the test");
                    }
                    else
                    {
                        ChangeCustomStatus("Recording", "Press STOP or RESET to stop the test");
                    }
                }
                else
                {
                    ChangeTestStatus(TestStatuses.Recording);
                }
            }

            if (_feedbackEnabled)
            {
                IMessage message;
                // Variables other than power, contact time and jump height publish no message.
                switch (_feedbackVariable)
                {
                    case Variable.Power:
                        message = new MessageForBiofeedback(MessageActions.Biofeedback, [
                            ProtocolStep.Template,
                            _feedbackVariable,
                            _result.Power
                        ]);

                        EventAggregator.PublishOnUIThreadAsync(message);
                        break;

                    case Variable.ContactTime:
                        message = new MessageForBiofeedback(MessageActions.Biofeedback, [
                            ProtocolStep.Template,
                            _feedbackVariable,
                            _result.ContactTime
                        ]);

                        EventAggregator.PublishOnUIThreadAsync(message);
                        break;

                    case Variable.JumpHeight:
                        message = new MessageForBiofeedback(MessageActions.Biofeedback, [
                            ProtocolStep.Template,
                            _feedbackVariable,
                            _result.Height
                        ]);

                        EventAggregator.PublishOnUIThreadAsync(message);
                        break;
                }
            }
        }
        else
        {
            _recalculatedResults.Add(_result);
        }

        // Clearing the result means a new one must come from ManageResult before the next call.
        _result = null;
    }

    private void Sensor_CalcDataReceived(DataReceivedEventArgs e)
    {
    }

    private void OnCalibrate()
    {
        // Does nothing when there are no subscribers.
        Calibrate?.Invoke();
    }

    #endregion
    #region Helper Methods

    private void ManageResult(bool onlyNewResult = true, Tuple<ISensor, byte, TemplateUnit> data = null)
    {
        // When called with data, the current jump is finished before a new one is opened. Because
        // CalculateVariables clears _result, creating the new result must come after it.
        if (!onlyNewResult)
        {
            if (data != null)
            {
                CalculateVariables(data.Item1, data.Item2, data.Item3);
            }

            _result = new JumpTestResult(this)
            {
                Start = _landingTime - TimestampOffset,
                Taken = DateTime.Now
            };

            return;
        }

        // Either path opens the next result with its start taken from the latest landing time.
        _result = new JumpTestResult(this)
        {
            Start = _landingTime - TimestampOffset,
            Taken = DateTime.Now
        };
    }

    #endregion
}
