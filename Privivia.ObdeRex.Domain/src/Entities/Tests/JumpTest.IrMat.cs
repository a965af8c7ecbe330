/*
 * Turns a stream of contact-mat edge events into jump results, handling one event per ProcessIrMat
 * call. Each event carries a millisecond timestamp in Data[0] and an edge in Data[1]: 1 is a
 * contact or landing, 0 is a take-off. The previous edge is kept in _edge, so only real
 * transitions are acted on, and the timing fields persist between calls. The template's condition
 * code selects the rules: DJ, RJ/H, or SJ/CMJ/LJ. Flight times become heights in centimetres,
 * implausible values are dropped, and accepted jumps are completed through CalculateVariables or
 * ManageResult while debug text goes out through the event aggregator.
 */
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using System;
namespace Privivia.ObdeRex.Domain.Entities.Tests;

public sealed partial class JumpTest: TestBase
{
    #region Private Methods

    /// <summary>
    /// Returns true when the event was accepted as a take-off or landing, and false when it was
    /// ignored, rejected or only armed or restarted the test.
    /// </summary>
    private bool ProcessIrMat(DataReceivedEventArgs e, TemplateUnit t)
    {
        var conditionCode = t.Template.Condition.Code;
        // 1 means the mat reports contact and 0 means the athlete left it; comparing this with
        // _edge tells take-off, landing and repeats apart.
        var edge = (byte)e.Data[1];

        if (conditionCode == "DJ")
        {
            if (!_jumping)
            {
                // A drop jump is armed only by a contact that follows a contact, meaning the
                // athlete is standing after the drop; any other event is ignored until then.
                if (_edge == 1 && edge == 1)
                {
                    _jumping = true;

                    _timestamp = (int)e.Data[0];

                    var messageForTestDebugger = new MessageForTestDebugger(MessageActions.TestDebug, new object[] { "Start/Restart the test, timestamp: " + _timestamp });

                    EventAggregator.PublishOnUIThreadAsync(messageForTestDebugger);
                }
                else
                {
                    return false;
                }
            }
            // A landing more than 1000 ms after the last timestamp restarts timing. Setting _edge
            // to 1 makes the take-off and landing checks below skip this event, so it falls
            // through and returns false.
            if (edge == 1 && _edge == 0 && ((int)e.Data[0] - _timestamp) > 1000)
            {
                _timestamp = (int)e.Data[0];
                _edge = 1;

                var messageForTestDebugger = new MessageForTestDebugger(MessageActions.TestDebug, new object[] { "Landing outside the mat and restarting the drop jump " });

                EventAggregator.PublishOnUIThreadAsync(messageForTestDebugger);


            }
            // Take-off: contact time runs from the stored contact timestamp. For example, contact
            // at 1000 ms and take-off at 1250 ms give 250 ms.
            if (edge == 0 && _edge == 1)
            {
                if (_timestamp > 0)
                {
                    _contactTime = ((int)e.Data[0])-_timestamp;
                }

                // Contact times outside 10–600 ms disarm the jump; _edge is left unchanged here.
                if (_contactTime < 10 || _contactTime > 600) {
                    Logger.InfoFormat("Skipped ----> contact time = {0}",_contactTime);
                    var messageForTestDebugger = new MessageForTestDebugger(MessageActions.TestDebug, new object[] { "Skipped ----> contact time 10 > tc or 600 < tc " });

                    EventAggregator.PublishOnUIThreadAsync(messageForTestDebugger);
                    _jumping = false;
                    return false;
                }

                _timestamp = (int)e.Data[0];

                // The first result fixes TimestampOffset, so its Start is 0 and later Starts are
                // relative to it.
                if (Results.Count == 0)
                {
                    TimestampOffset = _timestamp;
                }
                _result = new JumpTestResult(this)
                {
                    Start = _timestamp - TimestampOffset,
                    DropHeight = DropHeight,
                    Taken = DateTime.Now
                };

                _edge = edge;

                var takeoffMessage = new MessageForTestDebugger(MessageActions.TestDebug, new object[] { "Take off ok, timestamp : " + _timestamp });

                EventAggregator.PublishOnUIThreadAsync(takeoffMessage);

                return true;
            }
            if (edge == 1 && _edge == 0)
            {
                // A take-off seen while already airborne is a bounce. If flight measured from that
                // bounce reaches 1 cm, the bounce becomes the take-off time; otherwise the landing
                // is dropped and _edge stays 0.
                if (_prell)
                {
                    var prellElapsedTime = (int)e.Data[0] - _prellTimestamp;
                    // Height in cm is g·t²/8 scaled by 100. For example, 500 ms of flight gives
                    // 9.80665 × 0.25 / 0.08 ≈ 30.6 cm.
                    var landingPrellHcg = (float)(Constants.GRAVITY * Math.Pow(prellElapsedTime / 1000f, 2) / 0.08);
                    _prell = false;

                    if (landingPrellHcg >= 1)
                    {
                        _timestamp = _prellTimestamp;
                    }
                    else
                    {
                        return false;
                    }
                }

                var elapsedTime = (int)e.Data[0] - _timestamp;
                var hcg = (float)(Constants.GRAVITY * Math.Pow(elapsedTime / 1000f, 2) / 0.08);
                Logger.InfoFormat("hcg: {0}", hcg);

                // The jump is disarmed after every landing, so another contact-after-contact event
                // is needed before the next drop jump counts.
                _jumping = false;
                _edge = edge;
               
                // 1 cm corresponds to about 90 ms of flight.
                if (hcg < 1)
                {
                    var messageForTestDebugger = new MessageForTestDebugger(MessageActions.TestDebug, new object[] { "Skip anything less than 1cm" });
                    EventAggregator.PublishOnUIThreadAsync(messageForTestDebugger);

                    return false;
                }

                _timestamp = (int)e.Data[0];
                _lastFallTimestamp = _timestamp;

                // 100 cm is about 903 ms of flight. _timestamp has already moved to this landing,
                // so a rejected jump still resets the timing.
                if (hcg > 100)
                {
                    var messageForTestDebugger = new MessageForTestDebugger(MessageActions.TestDebug, new object[] { "Skipped -----> hcg > 100 " });
                    EventAggregator.PublishOnUIThreadAsync(messageForTestDebugger);

                    return false;
                }

                if (_result != null && e.ShouldSave)
                {
                    _result.Height = hcg;
                    _result.FlightTime = elapsedTime;
                    _result.Side = TestSide;
                    var messageForTestDebugger = new MessageForTestDebugger(MessageActions.TestDebug, new object[] { "Landing ok, timestamp : " + _timestamp });

                    EventAggregator.PublishOnUIThreadAsync(messageForTestDebugger);

                    CalculateVariables(e.Sensor, edge, t);
                }

                return true;
            }
            else if (_edge == 0 && edge == 0)
            {
                _prell = true;
                _prellTimestamp = (int)e.Data[0];
                return false;
            }
        }

        if (conditionCode != "DJ")
        {
            // The first contact-after-contact before the test runs records the start and forces
            // _edge to 0, so the same event passes the landing check below; for RJ/H this starts
            // the test.
            if (edge == 1 && _edge == 1 && !_testIsRunning)
            {
                _timestamp = (int)e.Data[0];
                TestStartTime = DateTime.Now;
                _edge = 0;
            }

            // Flight and contact here use _takeoffTime and _landingTime, not _timestamp.
            if (conditionCode == "RJ" || conditionCode == "H" ) 
            {
                _timestamp = (int)e.Data[0];
            }

            if (conditionCode == "RJ" || conditionCode == "H")
            {
                Logger.Info($"New IrMat data; time: {_timestamp} , edge: {edge}, _edge: {_edge}");

                if (edge == 1 && _edge == 0)
                {
                    if (!_testIsRunning)
                    {
                        _testIsRunning = true;

                        // The counter starts at -1 when online for RJ, or for H without
                        // _includeJumpZero, so the first landing only brings it to 0. Offline, or
                        // H with jump zero included, the first landing already counts.
                        if (Offline)
                        {
                            _jumpNumber = 0;
                            
                        }else

                        if (conditionCode == "RJ" || (conditionCode == "H"  &&  !_includeJumpZero))
                        {
                            _jumpNumber = -1;
                        }
                        else
                        {
                            _jumpNumber = 0;
                        }

                        _landingTime = (int)e.Data[0];

                        _edge = edge;

                        Logger.InfoFormat("Jump test is running now.");

                        return false;
                    }

                    // This is the flight time since the last take-off. Anything of 100 ms or less
                    // (about 1.2 cm) is rejected without updating _edge, so a later contact is
                    // measured from the same take-off.
                    var currentCycleTakeoffTimeMs = (int)e.Data[0] - _takeoffTime;
                    
                    if (currentCycleTakeoffTimeMs <= 100)
                    {
                        Logger.InfoFormat("takeoff time is too small");
                        return false;
                    }


                    _edge = edge;

                    // With the counter at 0, the offset becomes the previous landing (or the start
                    // contact), before _landingTime moves to this event.
                    if (_jumpNumber == 0)
                    {
                        TimestampOffset = _landingTime;
                    }

                    _landingTime = (int)e.Data[0];

                    var hcg = (float)(Constants.GRAVITY * Math.Pow(currentCycleTakeoffTimeMs / 1000f, 2) / 0.08);


                    if (hcg > 100)
                    {
                        Logger.InfoFormat("Skipped -----> hcg: {0}", hcg);

                        // A too-high jump before any result exists stops the test, so the next
                        // landing starts it again.
                        if (Results.Count == 0)
                        {
                            _jumpNumber = 0;
                            _testIsRunning = false;
                            _result = null;
                        }

                        return false;
                    }

                    _jumpNumber++;

                   
                    var elapsedTime = _landingTime - _takeoffTime;

                    // ManageResult(true, …) is called only when the counter reaches 1, and that
                    // result starts at 0.
                    if (_jumpNumber == 1)
                    {
                        ManageResult(true, null);
                        _result.Start = 0;
                    }

                    if (_result != null && e.ShouldSave)
                    {
                        _result.Height = hcg;
                        _result.FlightTime = elapsedTime;
                        _result.Side = TestSide;
                        ManageResult(false, new Tuple<ISensor, byte, TemplateUnit>(e.Sensor, edge, t));
                    }

                    return true;
                }
                else if (edge == 0 && _edge == 1)
                {
                    if (_testIsRunning)
                    {
                        int contacttTime = ((int)e.Data[0]) - _landingTime;
                        // A contact of 70 ms or less keeps _edge at 1, so the next contact is not
                        // treated as a landing, but _takeoffTime still moves to this event.
                        if (contacttTime > 70)
                        {
                            _contactTime = contacttTime;
                            _edge = edge;
                        }

                        _takeoffTime = (int)e.Data[0];
                    }
                    else
                    {
                        _edge = edge;
                    }

                    
                    return true;
                }
                else if (_edge == 0 && edge == 0)
                {
                    _prell = true;
                    _prellTimestamp = (int)e.Data[0];
                    return false;
                }
            }

            // Single jumps: each take-off opens a new result, and the matching landing fills in
            // height and flight time.
            if (conditionCode == "SJ" || conditionCode == "CMJ" || conditionCode == "LJ")
            {
                if (edge == 0 && _edge == 1)
                {
                    _timestamp = (int)e.Data[0];

                    if (Results.Count == 0)
                    {
                        TimestampOffset = _timestamp;
                    }

                    _result = new JumpTestResult(this)
                    {
                        Start = _timestamp - TimestampOffset,
                        Taken = DateTime.Now
                    };

                    _edge = edge;

                    return true;
                }
                else if (edge == 1 && _edge == 0)
                {
                    // _edge is set before the bounce and range checks, so a rejected landing still
                    // waits for the next take-off.
                    _edge = edge;

                    if (_prell)
                    {
                        var prellElapsedTime = (int)e.Data[0] - _prellTimestamp;
                        var prellHcg = (float)(Constants.GRAVITY * Math.Pow(prellElapsedTime / 1000f, 2) / 0.08);
                        _prell = false;

                        if (prellHcg >= 1)
                        {
                            _timestamp = _prellTimestamp;
                        }
                        else
                        {
                            return false;
                        }
                    }

                    var elapsedTime = (int)e.Data[0] - _timestamp;
                    var hcg = (float)(Constants.GRAVITY * Math.Pow(elapsedTime / 1000f, 2) / 0.08);

                    // This keeps flights of roughly 90–903 ms.
                    if (hcg < 1 || hcg > 100)
                    {
                        return false;
                    }

                    // The result ends at the landing, as a drop jump's does.
                    _timestamp = (int)e.Data[0];

                    if (_result != null && e.ShouldSave)
                    {
                        _result.Height = hcg;
                        _result.FlightTime = elapsedTime;
                        _result.Side = TestSide;
                        _result.ExternalLoad = ExternalLoad;

                        CalculateVariables(e.Sensor, edge, t);
                    }

                    return true;
                }
                else if (_edge == 0 && edge == 0)
                {
                    _prell = true;
                    _prellTimestamp = (int)e.Data[0];
                    Logger.Info("Prell");
                    return false;
                }
            }
        }

        // Condition codes not handled above, and events that match no transition, are ignored.
        return false;
        #endregion
    }
}
