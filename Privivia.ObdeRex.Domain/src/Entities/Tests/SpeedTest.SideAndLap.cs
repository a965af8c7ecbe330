/*
 * Decides which leg made each stride in the sprint test and closes laps. FindSide reads the
 * buffered z angular-velocity samples to pick a side. When there are no samples and the IMU is
 * off, it simply alternates sides. Until two estimates of the side first agree, it leaves side
 * history alone; then it rewrites earlier results to alternate and asks the UI to redraw the
 * graph. ValidateSide keeps strides alternating and tolerates brief disagreement from the sensor.
 * FinalizeLap moves the lap's temporary sprint cells into the permanent list with new lap and run
 * numbers.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using System;
using System.Linq;
using Privivia.ObdeRex.Domain.Helpers;
using Caliburn.Micro;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    public partial class SpeedTest : TestBase
    {
        #region PRIVATE METHODS
        /// <summary>
        /// for imu swing support
        /// </summary>
        private TestSide FindSide()
        {
            TestSide side;

            if (_zAngVelCollicetion == null || !_zAngVelCollicetion.Any())
            {
                if (!_imuOn)
                {
                    // _nextSide holds the side to return next; any value other than Left or Right starts
                    // the alternation on Right.
                    if (_nextSide != TestSide.Left && _nextSide != TestSide.Right)
                    {
                        _nextSide = TestSide.Right;
                    }
                    var res = _nextSide;
                    _nextSide = _nextSide == TestSide.Right ? TestSide.Left : TestSide.Right;
                    return res;
                }
                // The IMU is on but no samples are buffered, so no single side is chosen.
                return TestSide.Both;
            }
            float axVal = -1;
            float z0ax = 0;
            ///signed max val is positive side, find the z value for the side.
            var orderedColl = _zAngVelCollicetion.OrderBy(t => t[2]).ToList();
            // Keeps t[0] of the sample with the largest positive t[1]; if no t[1] exceeds zero,
            // axVal stays -1 and shouldBeSide becomes Right.
            foreach (var t in orderedColl)
            {
                if (t[1] > z0ax)
                {
                    z0ax = t[1];
                    axVal = t[0];
                }
            }

            var f1 = orderedColl.FirstOrDefault();
            var f2 = orderedColl.LastOrDefault();
            var shouldBeSide = axVal < 0 ? TestSide.Right : TestSide.Left;

            // Compares t[0] at the lowest and highest t[2]: a falling value means Left, otherwise
            // Right.
            var checkSide = f1[0] > f2[0] ? TestSide.Left : TestSide.Right;

            side = checkSide;
            if (!_correctSideDetected)
            {
                if (shouldBeSide == checkSide)
                {
                    _correctSideDetected = true;
                    if (Results != null && Results.Any() && _strideCounter > 0)
                    {
                        // Walks results from newest to oldest, giving each the side opposite the
                        // one after it, so the newest gets the opposite of checkSide and older
                        // ones alternate.
                        for (var index = Results.Count - 1; index >= 0; index--)
                        {
                            ((SpeedTestResult)Results[index]).Side = side == TestSide.Left ? TestSide.Right : TestSide.Left;
                            side = ((SpeedTestResult)Results[index]).Side;
                        }
                        var msg = new GenericMessage(MessageActions.RefreshGraph, null);
                        EventAggregator.PublishOnUIThreadAsync(msg);//up refresh graph
                    }

                    side = ValidateSide(checkSide);
                }
                else
                {
                    // Until both estimates agree, this counts strides and returns checkSide
                    // without validation.
                    _strideCounter++;
                }
            }
            else
            {
                side = ValidateSide(checkSide);
            }

            return side;
        }

        public void FinalizeLap(bool rearrangeCells = false)
        {
            _lapFinished = false;
            if (!_testFinished)
            {
                _prevLapNumber = _currentLap;
                _currentLap += 1;
                _currentRun += 1;
            }

            foreach (var tempSprintCell in _tempSprintCells)
            {
                // When the test is finished, the temporary cells are dropped without being copied.
                if (!_testFinished)
                {
                    var sprintCell = (SprintCell)tempSprintCell.Clone();
                    sprintCell.LapNumber = _currentLap;
                    sprintCell.RunNumber = _currentRun;
                    // This reads the field, not the parameter, and the field is set true at the
                    // end of this method, so laps finalized after the first get Index 1.
                    if (_rearrangeCells)
                    {
                        sprintCell.Index = 1;
                    }
                    _sprintCells.Add(sprintCell);
                }
            }

            _tempSprintCells.Clear();
            _rearrangeCells = true;
        }

        private TestSide ValidateSide(TestSide side)
        {
            if (!_expectReady)
            {
                _expectedSide = side == TestSide.Left ? TestSide.Right : TestSide.Left;
                _expectReady = true;
            }
            else if (side != _expectedSide)
            {
                // Mismatches are replaced by the expected side while the count is 0 to 6, which
                // gives seven overrides. The eighth mismatch in a row is accepted, and the count
                // resets to 0 before the increment below.
                if (_sideExpectErrorCount > 6) //if assumed side is repeatedly faulty then change expectation.
                {
                    _expectedSide = side;
                    _sideExpectErrorCount = 0;
                }
                else
                {
                    side = _expectedSide;
                }
                _sideExpectErrorCount++;
            }
            else
            {
                if (_sideExpectErrorCount > 0)
                    _sideExpectErrorCount = 0;
            }
            // The next stride is expected on the leg opposite the one returned.
            _expectedSide = side == TestSide.Left ? TestSide.Right : TestSide.Left;

            return side;
        }
        #endregion
    }
}
