/*
 * Derives jump metrics for one pass over a time-sorted force buffer. It relies on the class fields
 * _startIdx, _landIdx1, _takeoffIdx, _landIdx2, _endIdx, _mass and _sampleRate. Net force per mass
 * is integrated backward and forward to find the eccentric start, the concentric onset and the
 * concentric end. Force is then summed over those phase windows for averages and peaks, with a
 * sliding curve fit for RFD. A Both pass resets the phase indexes and creates _result, and later
 * Left and Right passes reuse those indexes and fill side-specific fields of the same result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Castle.Core.Logging;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Services.Calc;
namespace Privivia.ObdeRex.Domain.Entities.Tests;

public sealed partial class JumpTest : TestBase
{
    /// <summary>
    /// Evaluates one force curve of a drop, hopping or countermovement jump for the side under
    /// the template's condition; the sampling and body-weight values come from the caller's
    /// sample loop.
    /// </summary>
    private void CalcJump(List<(int, float)> dataBuffer, TestSide side, int activeSensors, ref int sampleInterval,
        ref float sampleIntervalSec, ref float massInNewton)
    {
        UpDateResults(dataBuffer, side, ProtocolStep.Template.Condition.TestConditionId, sampleIntervalSec,
            sampleInterval, massInNewton, activeSensors);
    }

    /// <summary>
    /// sampleIntervalSec drives the integrations, while sampleInterval scales sample counts into
    /// the time units that are later divided by 1000 to give seconds.
    /// </summary>
    private void UpDateResults(List<(int ts, float forceKg)> dataBuffer, TestSide side, TestConditionCode condition, float sampleIntervalSec, float sampleInterval, float bwNewton, int activeSensors = 1)
    {
        // Sorting puts samples in timestamp order so the index fields and the walks follow time;
        // only the local list is replaced, and the caller's list is left unchanged.
        dataBuffer = dataBuffer.OrderBy(av => av.ts).ToList();
        IoC.Get<ILogger>().Info($"-------- Calculating data for Side: {side} | Active sensors: {activeSensors} -------");
        // With a single sensor, a side request is handled as Both, so it resets the indexes and
        // builds a fresh result.
        if (side != TestSide.Both && activeSensors == 1)
        {
            side = TestSide.Both;
        }
        
        var maxLandingForce = 0f;
        var maxConForce = 0f;
        var endIdx = dataBuffer.Count - 1;

        // Window length for the RFD fit; for example, 1000 Hz gives 20 samples, one fiftieth of a
        // second.
        var numDataPoints = _sampleRate / 50;

        float[] forceData = new float[numDataPoints];

        // Per-sample period passed to the curve fit with each window.
        double totalTimeData = 1.0 / _sampleRate;
        var maxRfd = 0d;
        
        var avgEccF = 0f;
        var avgCon = 0f;
        var eccCount = 0;
        var conCount = 0;
        var leftData = new List<float>();
        var rightData = new List<float>();
        var bothData = new List<float>();
        var velocity = 0f;
        var avgRforHeight = 0f;
        var height = 0f;
        try
        {
            // Integrates backward from the last sample to the second landing: velocity holds net
            // force per mass, avgRforHeight is its running sum and height is the sum of that; the
            // final avgRforHeight seeds velocityAtTakeoffM.
            for (var i = _endIdx; i >= _landIdx2; i--)
            {
                velocity = (dataBuffer[i].forceKg - bwNewton) / _mass;
                avgRforHeight += velocity * sampleIntervalSec;
                height += avgRforHeight * sampleIntervalSec;
                bothData.Add(velocity);
                leftData.Add(avgRforHeight);
                rightData.Add(height);
            }
        }
        catch (Exception e)
        {
            IoC.Get<ILogger>().Error(e.Message);
            throw;
        }
        // Flight time in timestamp units, from the takeoff sample to the second landing sample.
        var flightTime = dataBuffer[_landIdx2].ts - dataBuffer[_takeoffIdx].ts;
        var takeoffTime = dataBuffer[_takeoffIdx];
        var landingTime = dataBuffer[_landIdx1];
        var velocityAtTakeoffM = avgRforHeight; //m/sec
        var eccentricTime = 0f;
        var contactEndTime = 0f;
        // Use Departure from the floor to get eccentric phase onset
        if (side == TestSide.Both)
        {
            // Zero marks an index as not yet found for the < 1 guards below; Left and Right passes
            // skip this reset, so they keep the boundaries found by the preceding Both pass.
            _eccConIdx = 0;
            _conEndIdx = 0;
            _eccStartIdx = 0;
        }
        // Walks backward from takeoff, and the first sample met at or above body weight becomes
        // _conEndIdx. Subtracting net force per mass unwinds the takeoff velocity, and the first
        // point where it reaches zero or below becomes _eccConIdx. Example: landing 200, crossing
        // 350, takeoff 500, interval 1 gives eccentricTime 150 and contactEndTime 150. With no
        // crossing, both times stay 0.
        for (var i = _takeoffIdx; i >= _landIdx1; i--)
        {
            // Force under BW

            var underBw = dataBuffer[i].forceKg - bwNewton;
            if (dataBuffer[i].forceKg >= bwNewton && _conEndIdx < 1)
            {
                _conEndIdx = i; // End of Con phase

            }

            velocity = (underBw) / _mass;
            velocityAtTakeoffM -= velocity * sampleIntervalSec;
            if (velocityAtTakeoffM <= 0 && _eccConIdx < 1)
            {
                eccentricTime = (_takeoffIdx - i) * sampleInterval;
                contactEndTime = (i - _landIdx1) * sampleInterval;

                _eccConIdx = i; // Start of Con phase
            }
        }

        // The first sample from the first landing at or above body weight is found, and the sample
        // after it is taken as the eccentric start.
        for (var i = _landIdx1; i <= _takeoffIdx; i++)
        {
            if (dataBuffer[i].forceKg >= bwNewton && _eccStartIdx < 1)
            {
                _eccStartIdx = i + 1; // Start of Ecc phase
                break;
            }
        }
        velocity = 0f;
        avgRforHeight = 0f;
        height = 0f;
        bothData.Clear();
        leftData.Clear();
        rightData.Clear();
        // The forward integration restarts at zero from the concentric onset, so velocity there is
        // zero by construction.
        var integralVBw = 0f;
        for (var i = _eccConIdx; i <= _landIdx2; i++)
        {

            velocity = (dataBuffer[i].forceKg - bwNewton) / _mass;
            avgRforHeight += velocity * sampleIntervalSec;
            height += avgRforHeight * sampleIntervalSec;
            bothData.Add(velocity);
            leftData.Add(avgRforHeight);
            rightData.Add(height);
            if (i == _takeoffIdx)
            {
                // Keeps the integrated value at the takeoff sample as takeoff velocity.
                integralVBw = avgRforHeight;
            }
        }
        var maxHeight = rightData.Max();
        var minHeight = rightData.Min();
        var maxVel = leftData.Max();
        // Computes v²/(2g)×100, where 19.6133 = 2×9.80665; for example, a takeoff velocity of 2.0
        // gives 4/19.6133×100 ≈ 20.4.
        var height2 = integralVBw * integralVBw / 19.6133f * 100f;

        var velNeg = 0f;
        // Integrates from the first landing to the concentric onset; the squaring below drops the
        // sign, so the same formula yields a drop height.
        for (var i = _landIdx1; i <= _eccConIdx; i++)
        {
            velocity = (dataBuffer[i].forceKg - bwNewton) / _mass;
            velNeg += velocity * sampleIntervalSec;
        }

        var calculatedDropHeight = velNeg * velNeg / 19.6133f * 100f;

        // Create New result object
        if ((side == TestSide.Both) ||
            (side != TestSide.Both && activeSensors == 1))
        {
            // Only a Both pass builds a new result; Left and Right passes write into it, so a Both
            // call must come first for the same test.
            _result = new JumpTestResult(this)
            {
                Start = dataBuffer[_startIdx].ts - TimestampOffset,
                End = dataBuffer[_endIdx].ts - TimestampOffset,
                Taken = DateTime.Now,
                DropHeight = DropHeight,
                CalculatedDropHeight = calculatedDropHeight,
                TimeStampAtTakeoff = dataBuffer[_takeoffIdx].ts,
                ForceZeroOffset = _zeroWeight,
                UserWeight = _mass,
                LinkId = Guid.NewGuid()
            };
        }

        IoC.Get<ILogger>().Info("Data on _eccStartIdx");
        IoC.Get<ILogger>().Info($"Time: {dataBuffer[_eccStartIdx].ts} | Force: {dataBuffer[_eccStartIdx].forceKg}");
        IoC.Get<ILogger>().Info("Data on _eccConIdx");
        IoC.Get<ILogger>().Info($"Time: {dataBuffer[_eccConIdx].ts} | Force: {dataBuffer[_eccConIdx].forceKg}");
        IoC.Get<ILogger>().Info("Data on _conEndIdx");
        IoC.Get<ILogger>().Info($"Time: {dataBuffer[_conEndIdx].ts} | Force: {dataBuffer[_conEndIdx].forceKg}");
        // Stops one sample before the last. Before takeoff, the loop tracks peak force, sums force
        // over [_eccStartIdx, _eccConIdx) and [_eccConIdx, _conEndIdx], and fits each window. From
        // takeoff on, it tracks the peak that is stored as landing force.
        for (var i = _startIdx; i < endIdx; i++)
        {

            if (i < _takeoffIdx)
            {

                if (dataBuffer[i].forceKg > maxLandingForce)
                {
                    maxLandingForce = dataBuffer[i].forceKg;
                }
                if (i >= _eccStartIdx && i < _eccConIdx) // Use _eccStartIdx for better precision on eccentric vs concentric
                {
                    avgEccF += dataBuffer[i].forceKg;
                    eccCount += 1;

                }
                else if (i >= _eccConIdx && i <= _conEndIdx)
                {
                    avgCon += dataBuffer[i].forceKg;
                    conCount += 1;
                }

                var forceIdx = 0;
                // j only counts; the window copies numDataPoints samples starting at i, so each
                // pre-takeoff i needs that many samples left in the buffer.
                for (var j = i; j - i < numDataPoints; j++)
                {
                    forceData[forceIdx] = dataBuffer[i + forceIdx].forceKg;
                    forceIdx += 1;
                }

                var thisTestRfd = CurveFit.BestFitAry(forceData, totalTimeData, numDataPoints);
                // Keeps the largest element 1 of the fit results over all windows; it is scaled by
                // 1/1000 when stored.
                if (maxRfd < thisTestRfd[1])
                {
                    maxRfd = thisTestRfd[1];
                }
            }
            else
            {
                if (dataBuffer[i].forceKg > maxConForce)
                {
                    maxConForce = dataBuffer[i].forceKg;
                }
            }
        }
        IoC.Get<ILogger>().Info($"Side: {side}, startIndx: {_startIdx}, endIndx: {endIdx}, value at start: {dataBuffer[_startIdx].ts} --> {dataBuffer[_startIdx].forceKg} , value at end: {dataBuffer[endIdx - 1].ts} --> {dataBuffer[endIdx - 1].forceKg}");
        IoC.Get<ILogger>().Info($"EccF: {avgEccF}, eccCount: {eccCount}, ConF: {avgCon}, conCount: {conCount}");
        switch (side)
        {
            case TestSide.Both:
            {
                // Equals (_takeoffIdx − _landIdx1) × sampleInterval / 1000 when a crossing was
                // found and 0 otherwise; 0 makes the float ratios below infinite or NaN rather
                // than throwing.
                var contactTime = (eccentricTime + contactEndTime) / 1000; // in seconds
                _result!.Height = height2;
                _result.ContactTime = eccentricTime + contactEndTime;
                _result.FlightTime = flightTime;
                _result.EccentricTime = (dataBuffer[_eccConIdx].ts - dataBuffer[_eccStartIdx].ts) / 1000f; // in seconds
                _result.ConcentricTime = (dataBuffer[_conEndIdx].ts - dataBuffer[_eccConIdx].ts) / 1000f; // in seconds
                // Average force is divided by _mass; a zero sample count gives NaN from float
                // division instead of an exception.
                _result.AvgEccForceBothPerBw = avgEccF / eccCount / _mass;
                _result.AvgConForceBothPerBw = avgCon / conCount / _mass;
                // Net impulse is mean force above body weight times phase duration in seconds.
                _result.NIEcc = ((avgEccF / eccCount) - bwNewton) * _result.EccentricTime;
                _result.NICon = ((avgCon / conCount) - bwNewton) * _result.ConcentricTime;
                _result.RfdBoth = (float)maxRfd / 1000;
                _result.PeakForcePerKgBw = maxLandingForce / _mass;
                _result.ForceAtOnsetConBothPerKgBw = dataBuffer[_eccConIdx].forceKg / _mass;
                _result.PeakLandingForcePerBwBoth = maxConForce / _mass;
                _result.MaxVel = maxVel;
                _result.MinVel = velNeg;
                _result.HcIndex = height2 / contactTime;
                // The sum of jump height and set drop height is divided by g times contact time
                // squared.
                _result.Dri = (height2 + DropHeight) / (Constants.GRAVITY * contactTime * contactTime);
                if (condition == TestConditionCode.Sj)
                {
                    _result.Stiffness = 0;
                }
                break;
            }
            case TestSide.Right:
            {
                // Side passes set only per-side fields; shared timing, heights and impulses remain
                // from the Both pass.
                _result!.AvgEccForceRightPerBw = avgEccF / eccCount / _mass;
                _result.AvgConForceRightPerBw = avgCon / conCount / _mass;
                _result.RfdRight = (float)maxRfd / 1000;
                _result.PeakForceRightPerKgBw = maxLandingForce / _mass;
                _result.ForceAtOnsetConRightPerKgBw = dataBuffer[_eccConIdx].forceKg / _mass;
                _result.PeakLandingForcePerBwRight = maxConForce / _mass;
                if (condition == TestConditionCode.Sj)
                {
                    _result.StiffnessRight = 0;
                }
                break;
            }
            case TestSide.Left:
            {
                _result!.AvgEccForceLeftPerBw = avgEccF / eccCount / _mass;
                _result.AvgConForceLeftPerBw = avgCon / conCount / _mass;
                _result.RfdLeft = (float)maxRfd / 1000;
                _result.PeakForceLeftPerKgBw = maxLandingForce / _mass;
                _result.ForceAtOnsetConLeftPerKgBw = dataBuffer[_eccConIdx].forceKg / _mass;
                _result.PeakLandingForcePerBwLeft = maxConForce / _mass;
                if (condition == TestConditionCode.Sj)
                {
                    _result.StiffnessLeft = 0;
                }
                break;
            }
        }

        IoC.Get<ILogger>().Info($"Left Peak landing force>{maxConForce}");
        // Runs after every pass but acts only once both sides have positive averages. Each side
        // gets NIEcc and NICon in proportion to its average over the Both average; for example,
        // left 1.2, both 2.0 and NIEcc 100 give NIEccLeft 60.
        if (_result.AvgEccForceLeftPerBw > 0 &&
            _result.AvgConForceLeftPerBw > 0 &&
            _result.AvgEccForceRightPerBw > 0 && _result.AvgConForceRightPerBw > 0)
        {
            //=($E27/($E27+$F27)*(C$27+D$27))
            _result.NIEccLeft =
                (_result.AvgEccForceLeftPerBw /
                 (_result.AvgEccForceBothPerBw) * (_result.NIEcc));
            _result.NIConLeft =
                (_result.AvgConForceLeftPerBw /
                 (_result.AvgConForceBothPerBw) * (_result.NICon));
            _result.NIEccRight = (_result.AvgEccForceRightPerBw /
                                  (_result.AvgEccForceBothPerBw) * (_result.NIEcc));
            _result.NIConRight = (_result.AvgConForceRightPerBw /
                                  (_result.AvgConForceBothPerBw) * (_result.NICon));
        }
    }
}
