/*
 * Ends a speed test by branching on the test condition code. Each branch stops live acquisition
 * unless offline. It then finishes at once if the status shows no run or calculation in progress;
 * otherwise it computes results, clears the buffered motion data and sets the final status. The
 * acceleration–deceleration branch also checks its calculator for an error and reports it as a red
 * custom status instead of finishing.
 */
using System;
using System.Threading.Tasks;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Entities.Tests;

public partial class SpeedTest : TestBase
{
   #region Stop conditions handling

    private async Task StopTheTest()
    {
        if (_conditionId == TestConditionCode.Lfv)
        {
            // Started is cleared before awaiting base.Stop; in offline mode neither is touched.
            if (!Offline)
            {
                Started = false;
                await base.Stop(silentStop: false);
            }
            _timeoffsetRegistered = false;

            // Any status other than Recalculating, CalculatingResults or Started means there is
            // nothing to compute, so the test is marked finished without touching the motion
            // buffer.
            if (TestStatus != TestStatuses.Recalculating
                && TestStatus != TestStatuses.CalculatingResults
                && TestStatus != TestStatuses.Started)
            {
                _testStarted = false;
                ChangeTestStatus(TestStatuses.Finished);
                return;
            }

            GenerateTestResults();

            // The buffer is cleared only after GenerateTestResults, so the calculation runs before
            // the samples are discarded.
            _motionDataBuffer.Clear();
            _startTest = false;
            
            ChangeTestStatus(TestStatuses.Finished);
            return;
        }

        if (_conditionId == TestConditionCode.Ada)
        {
            if (!Offline)
            {
                Started = false;
                await base.Stop(silentStop:false);
            }
            _timeoffsetRegistered = false;

            if (TestStatus != TestStatuses.Recalculating
                && TestStatus != TestStatuses.CalculatingResults
                && TestStatus != TestStatuses.Started)
            {
                _testStarted = false;
                ChangeTestStatus(TestStatuses.Finished);
                return;
            }

            GenerateTestResults();

            _motionDataBuffer.Clear();
            _startTest = false;
            // A null CalculatedDataObject finishes normally; a non-null object that is not an
            // AccelerationDecelerationCalc leaves the status unchanged.
            if (CalculatedDataObject != null)
            {
                var ad = CalculatedDataObject as AccelerationDecelerationCalc;
                if (ad != null)
                {
                    if (!ad.CalcError)
                    {
                        ChangeTestStatus(TestStatuses.Finished);
                    }
                    else
                    {
                        ChangeCustomStatus("Test Failed", ad.ErrorMessage, TestViewLedColors.Red);
                    }
                }
            }
            else
            {
                ChangeTestStatus(TestStatuses.Finished);
            }
        }
        else if (_conditionId == TestConditionCode.Cod)
        {
            if (!Offline)
            {
                Started = false;
                await base.Stop(silentStop: false);
            }

            if (TestStatus != TestStatuses.Recalculating
                && TestStatus != TestStatuses.CalculatingResults
                && TestStatus != TestStatuses.Started)
            {
                _testStarted = false;
                ChangeTestStatus(TestStatuses.Finished);
                return;
            }

            // For example, a stop while status is Started and _testStarted is true runs
            // CalculateCodDataOnStop; a stop while already CalculatingResults skips it.
            if (_testStarted && TestStatus != TestStatuses.CalculatingResults)
            {
                                CalculateCodDataOnStop();
            }

            _motionDataBuffer.Clear();
            _testStarted = false;

            ChangeTestStatus(TestStatuses.Finished);
        }
    }

    #endregion

}
