/*
 * Turns foot sensor readings into alternating contact events and drops implausible ones.
 * GenerateCgData merges left and right IMU entries in time order into rows of timestamp, marker,
 * leg, lastTS and partCode, with marker 1 at the entry's ts and marker 0 at the time taken from
 * its batteryLevel field. CleanUpData sorts such rows by timestamp and walks them with the state
 * held in _state, keeping marker-1 and marker-0 rows in strict alternation when their spacing is
 * plausible, and returns only timestamp and marker pairs.
 */
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;

namespace Privivia.ObdeRex.Domain.Services.Calc
{
    public class ContactGridCalc : CalcBase
    {
        private enum States { None, Landing, TakeOff }
        /// <summary>
        /// _state is reset to None at the start of every CleanUpData call, so the final state of
        /// one run never carries into the next.
        /// </summary>
        States _state = States.None;

        public List<object[]> CleanUpData(List<object[]> cgData, TestConditionCode condition)
        {
            // Cleanup noisy data
            var cleanedObjectList = new List<object[]>();

            // No data
            if (cgData == null || !cgData.Any())
                return cleanedObjectList;

            _state = States.None;

            // Only the seven conditions listed first are cleaned; Dpl, Obas, Rbas and any other
            // condition leave the list empty, so the caller gets no rows.
            switch (condition)
            {
                case TestConditionCode.Sst:
                case TestConditionCode.Fa:
                case TestConditionCode.Lfv:
                case TestConditionCode.Rus:
                case TestConditionCode.Res:
                case TestConditionCode.Ovr:
                case TestConditionCode.Tma:
                {
                    var cleanedCgDataList = new List<(int, byte)>();

                    var addId = false;

                    // The (int) and (byte) casts unbox, so position 0 must be a boxed int and
                    // position 1 a boxed byte, as GenerateCgData produces; other boxed types throw
                    // InvalidCastException, which is not caught here.
                    var orderedCgDataObjectList = cgData.OrderBy(t => (int)t[0]);
                    
                    var cgDataList = orderedCgDataObjectList.Select(element => ((int)element[0], (byte)element[1])).ToList();
                    
                    var lastTakeOffPos = (0, (byte)0);
                    var lastLandingPos = (0, (byte)0);
                    var hasTakeOff = false;

                    // The state leaves None on the first marker-1 row and never returns to None
                    // inside the loop, so any marker-0 rows before it are ignored.
                    foreach (var element in cgDataList)
                    {
                        // Lost contact e.g. reset the state
                        if (element.Item2 == 1 && _state == States.None)
                            _state = States.Landing;

                        switch (_state)
                        {
                            case States.Landing:
                                {
                                    if (element.Item2 == 0)
                                        continue;

                                    // The first marker-1 row is always kept because no earlier row
                                    // has been stored; once lastTakeOffPos is set, this branch
                                    // does not run again.
                                    if (!hasTakeOff)
                                    {
                                        hasTakeOff = true;
                                        lastTakeOffPos = element;
                                        addId = true;
                                        _state = States.TakeOff;
                                    }

                                    if (lastLandingPos.Item1 != 0)
                                    {
                                        // Later marker-1 rows are kept only when at least 15 ms
                                        // after the last kept marker-0 row; a closer one is
                                        // dropped and the state stays Landing.
                                        var isFastLanding = true;

                                        // Can't be less than 15 ms
                                        if (element.Item1 - lastLandingPos.Item1 < 15)
                                        {
                                            isFastLanding = false;
                                        }

                                        if (isFastLanding)
                                        {
                                            lastTakeOffPos = element;
                                            addId = true;
                                            _state = States.TakeOff;
                                        }
                                    }
                                }
                                break;

                            case States.TakeOff:
                                {
                                    if (element.Item2 == 1)
                                        continue;

                                    // 50ms - 700ms foot on contact plate
                                    int timeDifference = element.Item1 - lastTakeOffPos.Item1;

                                    // A marker-0 row is kept only when 50 to 700 ms after the last
                                    // kept marker-1 row, otherwise the walk keeps waiting in
                                    // TakeOff. Example: (1000,1), (1180,0), (1190,1), (1400,0)
                                    // keeps 1000 and 1180 (180 ms), drops 1190 (10 ms after 1180)
                                    // and skips 1400 because Landing ignores marker 0.
                                    if (timeDifference < 50 || timeDifference > 700)
                                        continue;

                                    lastLandingPos = element;
                                    addId = true;
                                    _state = States.Landing;
                                }
                                break;
                        }

                        // addId marks the current row as kept and is cleared after adding, so each
                        // row is added at most once.
                        if (!addId)
                            continue;
                        cleanedCgDataList.Add(element);
                        addId = false;
                    }

                    if (cleanedCgDataList.Any())
                    {
                        // Convert back to CgData object
                        cleanedObjectList =
                            cleanedCgDataList.Select(element => new object[] { element.Item1, element.Item2 }).ToList();
                    }

                    break;
                }
                case TestConditionCode.Dpl:
                    break;

                case TestConditionCode.Obas:
                case TestConditionCode.Rbas:
                    break;

            }

            return cleanedObjectList;
        }

        /// <summary>
        /// Writes two rows for each entry, marker 1 at ts and marker 0 at the batteryLevel value,
        /// and never reads temperature or battery. OrderBy sorts only by ts and is stable, so
        /// entries with equal ts keep left before right, and the output need not be in timestamp
        /// order, which is why CleanUpData sorts again.
        /// </summary>
        public List<object[]> GenerateCgData(List<(int ts, int batteryLevel, int temperature, double battery, int lastTS, int partCode)> leftImuData, List<(int ts, int batteryLevel, int temperature, double battery, int lastTS, int partCode)> rightImuData)
        {
            var cgData = new List<object[]>();

            // Create a big list of imu data, covering both legs in ascending order by time
            List<(int t, int groundval, TestSide leg, int lastTS, int partCode)> dataList = new();

            foreach (var entry in leftImuData)
            {
                dataList.Add((entry.ts, entry.batteryLevel, TestSide.Left, entry.lastTS, entry.partCode));
            }

            foreach (var entry in rightImuData)
            {
                dataList.Add((entry.ts, entry.batteryLevel, TestSide.Right, entry.lastTS, entry.partCode));
            }

            foreach (var entry in dataList.OrderBy(t => t.t))
            {
                int timeStamp = entry.t;

                byte landing = 1;
                cgData.Add(new object[] { timeStamp, landing, entry.leg, entry.lastTS, entry.partCode });

                timeStamp = entry.groundval;
                byte takeOff = 0;
                cgData.Add(new object[] { timeStamp, takeOff, entry.leg, entry.lastTS, entry.partCode});
            }

            return cgData;
        }
    }
}
