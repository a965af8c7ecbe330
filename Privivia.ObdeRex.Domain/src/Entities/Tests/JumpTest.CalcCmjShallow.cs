/*
 * Turns one recorded force-plate jump into results for one side or for both feet together.
 * CalculateJumpResults walks the sample buffer once. It relies on phase indices already held on
 * the test: start, eccentric start, the eccentric-to-concentric switch, concentric end, take-off
 * and _minDisplIdx. Before take-off it collects peak force, phase averages and a sliding-window
 * fit; after take-off it keeps only the landing peak. It then writes times, forces divided by
 * _mass, impulses, Rfd and stiffness into the shared _result, so separate side passes add up in
 * one result object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Calc;
using Privivia.ObdeRex.Domain.Services.Tools;
using Caliburn.Micro;
using Castle.Core.Logging;
using NHibernate.Util;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

public sealed partial class JumpTest : TestBase
{
    #region delegates

    public delegate void CalibrationHandler();

    #endregion

    #region enums

    private enum FpJumpStates
    {
        GettingZeroState,
        // Part of the zero checking algorithm
        GetReadytState,
        // Part of the zero checking algorithm
        WaitingMovementStart, // Check app initial status and waiting until starting the jump
        WaitingFirstLanding, // Waiting the first landing when the mass is dropped
        WaitingTakeOff, // Waiting the test subject to take off
        WaitingSecondLanding, // Waiting for user to land after jump
        Finished, // After finish of data acquisition (not saved yet)
        AccumulateJumpData, // Recording ranging data from 500 ms before until 500ms after
        ResetAll
    }

    #endregion

#region method
    /// <summary>
    /// Evaluates one force curve of a shallow countermovement jump for the side under the
    /// template's condition, with the lowest displacement, the fit coefficients and the height
    /// the caller found.
    /// </summary>
    private void CalcCmjShallow(List<(int, float)> dataBuffer, TestSide side, int activeSensors,
        ref float sampleIntervalSec, ref float minDisplacement, ref double[] coefficients, ref double hcg)
    {
        CalculateJumpResults(dataBuffer, side, ProtocolStep.Template.Condition.TestConditionId, sampleIntervalSec,
            ref coefficients, hcg, minDisplacement, activeSensors);
    }

    /// <summary>
    /// Each buffer item pairs a time stamp (Item1) with a force (Item2). The phase indices must
    /// already be set and must lie inside the buffer, because they are indexed directly. coeffs is
    /// passed by ref, so the caller ends up with the coefficients of the last window that was
    /// fitted.
    /// </summary>
    private void CalculateJumpResults(List<(int, float)> dataBuffer, TestSide side, TestConditionCode condition,
        float sampleIntervalSec, ref double[] coeffs, double hcg, float minDispl, int activeSensors = 1)
    {
        var maxF = 0f;
        var maxFr = 0f;
        
        var dataBufferCount = dataBuffer.Count;
        // The window holds one fiftieth of the sample rate in samples, e.g. 20 samples at 1000 per
        // second. sampleInterval is the step used for the fit, while the impulses below use the
        // sampleIntervalSec argument instead.
        var samples200Ms = _sampleRate / 50;
        float[] ms200Data = new float[samples200Ms];
        var sampleInterval = 1d / _sampleRate;
        double maxRfd = 0;

        var eccF = 0f;
        var conF = 0f;
        int eccCount = 0;
        int conCount = 0;

        // single side change to both - if there is no sensor connected to the motherboard on one side
        if (side != TestSide.Both && activeSensors == 1)
            side = TestSide.Both;
        // for single sided tests find the count at which point the load was back to initial value
        if (side == TestSide.Both)
        {
            // _conEndIdx is set only here, only on a Both pass and only while it is still 0. It
            // becomes the first index from the switch point to take-off where force is at or below
            // _bodyWeight. Single-side passes reuse whatever value an earlier Both pass left.
            for (var i = _eccConIdx; i < _takeoffIdx; i++)
                if (_conEndIdx == 0 && dataBuffer[i].Item2 <= _bodyWeight)
                    _conEndIdx = i;
        }

        // Samples before _startIdx never count toward any result.
        for (var i = _startIdx;
             i < dataBufferCount;
             i++)
        {
            // calc rfd
            var checkMs200 = true;
            // Samples before take-off feed the peak force, the phase sums and the fit; from
            // take-off on, only the landing peak is tracked. Both peaks start at 0, so they are
            // never negative.
            if (i < _takeoffIdx)
            {
                if (dataBuffer[i].Item2 > maxF)
                    maxF = dataBuffer[i].Item2;
                // The switch sample _eccConIdx matches this branch first, so it counts as
                // eccentric and the concentric sum starts one sample later.
                if (i >= _eccStartIdx && i <= _eccConIdx)
                {
                    eccF += dataBuffer[i].Item2;
                    eccCount++;
                }
                else if (i >= _eccConIdx && i <= _conEndIdx)
                {
                    conF += dataBuffer[i].Item2;
                    conCount++;
                }

                var j = 0;
                // The window may reach past take-off. Near the end of the buffer it cannot fill,
                // so checkMs200 turns false and that sample gets no fit.
                for (var p = i; p - i < samples200Ms; p++)
                {
                    if (i + j > dataBuffer.Count - 1)
                    {
                        checkMs200 = false;
                        break;
                    }

                    ms200Data[j] = dataBuffer[i + j].Item2;
                    j++;
                }

                j = 0;

                if (checkMs200)
                {
                    coeffs =
                        Privivia.ObdeRex.Domain.Services.Calc.CurveFit.BestFitAry(ms200Data, sampleInterval, samples200Ms);

                    // The largest coeffs[1] over all fitted windows is kept and divided by 1000
                    // when stored as Rfd.
                    if (maxRfd < coeffs[1])
                        maxRfd = coeffs[1];
                }
            }
            else
            {
                // just calc landing peak
                if (dataBuffer[i].Item2 > maxFr)
                    maxFr = dataBuffer[i].Item2;
            }
        }
        
        // save data
        IoC.Get<ILogger>().Info($"Side: {side}, startIndx: {_startIdx}, " +
                                $"endIndx: {dataBufferCount}, value at start: {dataBuffer[_startIdx].Item1} --> " +
                                $"{dataBuffer[_startIdx].Item2} , value at end: {dataBuffer[dataBufferCount - 1].Item1} " +
                                $"--> {dataBuffer[dataBufferCount - 1].Item2}");
        
        IoC.Get<ILogger>().Info($"EccF: {eccF}, eccCount: {eccCount}, ConF: {conF}, conCount: {conCount}");


        switch (side)
        {
            case TestSide.Both:
                // Item1 differences are divided by 1000. Stamps 1100, 1500 and 1850 for start,
                // switch and take-off give 0.75, 0.4 and 0.35.
                _result.MovementTime = (dataBuffer[_takeoffIdx].Item1 - dataBuffer[_startIdx].Item1) / 1000f;
                _result.EccentricTime = (dataBuffer[_eccConIdx].Item1 - dataBuffer[_startIdx].Item1) / 1000f;
                _result.ConcentricTime = (dataBuffer[_takeoffIdx].Item1 - dataBuffer[_eccConIdx].Item1) / 1000f;
                _result.AvgEccForceBothPerBw = eccF / eccCount / _mass;
                _result.AvgConForceBothPerBw = conF / conCount / _mass;
                // Net impulse is the mean force above _bodyWeight times the phase duration. A mean
                // of 900 with _bodyWeight 700 over 200 samples at 0.001 gives 200 * 0.2 = 40.
                _result.NIEcc = (eccF / eccCount - _bodyWeight) * (sampleIntervalSec * eccCount);
                _result.NICon = (conF / conCount - _bodyWeight) * (sampleIntervalSec * conCount);
                _result.RfdBoth = (float)maxRfd / 1000;
                _result.PeakForcePerKgBw = maxF / _mass;
                _result.ForceAtOnsetConBothPerKgBw = dataBuffer[_eccConIdx].Item2 / _mass;
                _result.PeakLandingForcePerBwBoth = maxFr / _mass;
                _result.HcIndex = (float)hcg / _result.MovementTime;
                // Stiffness is the force at _minDisplIdx divided by minDispl, then by 1000, then
                // made positive. 1500 over -0.3 is -5000, giving 5. The Sj condition stores 0.
                if (condition == TestConditionCode.Sj)
                    _result.Stiffness = 0;
                else
                    _result.Stiffness =
                        Math.Abs(dataBuffer[_minDisplIdx].Item2 / minDispl / 1000); // stiffness is N/m or N/mm
                break;
            case TestSide.Right:
                _result.AvgEccForceRightPerBw = eccF / eccCount / _mass;
                _result.AvgConForceRightPerBw = conF / conCount / _mass;
                _result.RfdRight = (float)maxRfd / 1000;
                _result.PeakForceRightPerKgBw = maxF / _mass;
                _result.ForceAtOnsetConRightPerKgBw = dataBuffer[_eccConIdx].Item2 / _mass;
                _result.PeakLandingForcePerBwRight = maxFr / _mass;
                if (condition == TestConditionCode.Sj)
                    _result.StiffnessRight = 0;
                else
                    _result.StiffnessRight =
                        Math.Abs(dataBuffer[_minDisplIdx].Item2 / minDispl / 1000); // stiffness is N/m or N/mm
                break;
            case TestSide.Left:
                _result.AvgEccForceLeftPerBw = eccF / eccCount / _mass;
                _result.AvgConForceLeftPerBw = conF / conCount / _mass;
                _result.RfdLeft = (float)maxRfd / 1000;
                _result.PeakForceLeftPerKgBw = maxF / _mass;
                _result.ForceAtOnsetConLeftPerKgBw = dataBuffer[_eccConIdx].Item2 / _mass;
                _result.PeakLandingForcePerBwLeft = maxFr / _mass;
                if (condition == TestConditionCode.Sj)
                    _result.StiffnessLeft = 0;
                else
                    _result.StiffnessLeft =
                        Math.Abs(dataBuffer[_minDisplIdx].Item2 / minDispl / 1000); // stiffness is N/m or N/mm
                break;
        }

        // Runs on any pass once both sides have positive averages, and splits the Both impulses in
        // proportion. Left eccentric 0.6 against both 1.2 with NIEcc 40 gives NIEccLeft 20. It
        // reads the Both fields as they stand, so the split needs the Both pass to have run
        // already.
        if (_result.AvgEccForceLeftPerBw > 0 && _result.AvgConForceLeftPerBw > 0 &&
            _result.AvgEccForceRightPerBw > 0 && _result.AvgConForceRightPerBw > 0)
        {
            _result.NIEccLeft = _result.AvgEccForceLeftPerBw / _result.AvgEccForceBothPerBw * _result.NIEcc;
            _result.NIConLeft = _result.AvgConForceLeftPerBw / _result.AvgConForceBothPerBw * _result.NICon;
            _result.NIEccRight = _result.AvgEccForceRightPerBw / _result.AvgEccForceBothPerBw * _result.NIEcc;
            _result.NIConRight = _result.AvgConForceRightPerBw / _result.AvgConForceBothPerBw * _result.NICon;
        }
    }
#endregion
}
