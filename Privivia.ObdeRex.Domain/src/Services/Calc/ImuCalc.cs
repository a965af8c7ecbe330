/*
 * Turns raw wearable motion data into stride timing and load summaries. CalcStressProfile takes
 * three acceleration axes, converts each sample to a magnitude in g and condenses the sorted
 * magnitudes into a percentile profile. CalcSprintStride sorts timestamped rows and upsamples
 * total acceleration and Z angular velocity onto one time axis held in fields. It then finds gyro
 * troughs and the peaks that follow them, and refines each pair into contact and release times
 * with the FindPointOf helpers. FindSide picks the stepping leg, alternating when there is no data
 * and the unit is off, and otherwise passing detections through ValidateSide, whose state carries
 * over between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Privivia.ObdeRex.Domain.Entities.Enums;

namespace Privivia.ObdeRex.Domain.Services.Calc
{
    [Serializable]
    public class ImuCalc : CalcBase
    {
        private int _sampleFrequency;
        private bool _gyroPresent ;
        private bool _accPresent;
        private bool _magPresent ;
        private int _aLen= 0;
        private int _gLen = 0;
        private int _mLen = 0;
        private double[] _gX = null;
        private double[] _gY = null;
        private double[] _gZ = null;
        private double[] _aX = null;
        private double[] _aY = null;
        private double[] _aZ = null;
        private double[] _mX = null;
        private double[] _mY = null;
        private double[] _mZ = null;
        /// <summary>
        /// Filled by CalcSprintStride before any helper reads them; an index into either array is
        /// also used to read _timeAryUpsampled.
        /// </summary>
        private float[] _totAccAryUpsampled;
        private float[] _totGyrAryUpsampled;
        /// <summary>
        /// Absolute timestamps per upsampled index: the returned relative times plus the first
        /// original timestamp.
        /// </summary>
        private int[] _timeAryUpsampled;
        private double _impulseFit = 0;
        private double _hamstringImpulse = 0;

        /// <summary>
        /// ValidateSide overrides a mismatching side while the error count is at most this value;
        /// with 6, seven strides are overridden and the eighth consecutive mismatch is accepted.
        /// </summary>
        private const int MaxStridesError = 6;
        /// <summary>
        /// Side handed out next when FindSide runs with no data and the unit off; it flips after
        /// each such call.
        /// </summary>
        private TestSide _nextStepSide;
        /// <summary>
        /// The side ValidateSide predicts for the next stride; _expectReady tells whether the first
        /// stride has set it.
        /// </summary>
        private TestSide _expectedSide;
        private bool _expectReady;
        /// <summary>
        /// Becomes true the first time peak sign and chronological order agree, and stays true;
        /// from then on every FindSide result goes through ValidateSide.
        /// </summary>
        private bool _correctSideDetected;
        /// <summary>
        /// When true, an empty collection yields no side rather than an alternated one.
        /// </summary>
        private bool _imuOn;
        private int _sideExpectErrorCount;

        public override bool HaveImpactProfile { get; }
        public override double ImpactMaxValue { get; set; }
        public override List<Point> ImpactProfile { get; set; }
        public override List<Point> ImpactProfileTot { get; set; }
        public override List<Point> ImpactProfileUpper10 { get; set; }
        public override int StartDistanceOffset { get; set; }

        public override List<(int contactTime, int flightTime)> ContactTimeFlightTime { get; set; }


        public override List<(int angVeltc, int angVeltr)> AngVeltcAngVeltr { get; set; }

        public override List<(int, double)> LegExtensionBrakeImpulse { get; set; }

        public List<float> SmoothedTotAcc { get; set; } = null;
        public List<float> SmoothedTotAcc2 { get; set; } = null;
        public List<float> SmoothedTotAcc3 { get; set; } = null;
        [NonSerialized] private List<(float, float, int)> _zAngVelCollection;

        /// <summary>
        /// The default Both is turned into Right by FindSide for the first stride without data.
        /// </summary>
        public ImuCalc(TestSide nextStepSide = TestSide.Both, bool imuOn = false)
        {
            _nextStepSide = nextStepSide;
            _imuOn = imuOn;
        }

        /// <summary>
        /// Averages upsampled total acceleration over begin..end, clipped at aryEnd, and keeps the
        /// average in _hamstringImpulse only if it passes every gate. It becomes 0 when the window
        /// minimum dips below both endpoint values, when the average is under 20, or when no sample
        /// in the lookAheadCount samples after end exceeds 1.1 times the window maximum. Example:
        /// window maximum 40 and average 30; a later 45 beats 44 and keeps 30, a later 43 zeroes
        /// it.
        /// </summary>
        private void CalcLegExtensionBrakeImpulse(int begin, int end, int aryEnd, int lookAheadCount)
        {
            var imp = 0.0;
            var prevSum = 0.0;
            var windowMax = 0.0;
            var mimMax = 1000000.0;
            var isPush = false;
            var cnt = 0;
            for (var idx2 = begin; idx2 < end; idx2++)
            {
                if (idx2 > aryEnd)
                    break;
                if (_totAccAryUpsampled[idx2] > windowMax)
                    windowMax = _totAccAryUpsampled[idx2];
                if (_totAccAryUpsampled[idx2] < mimMax)
                    mimMax = _totAccAryUpsampled[idx2];
                imp += _totAccAryUpsampled[idx2];
                cnt++;
            }

            imp = imp / cnt;
            // end <= aryEnd guards the read at end; the dip test marks windows that sag between
            // their edges.
            if (end <= aryEnd && mimMax < _totAccAryUpsampled[begin] && mimMax < _totAccAryUpsampled[end])
                imp = 0;
            prevSum = prevSum / cnt;
            for (var idx2 = end; idx2 < end + lookAheadCount; idx2++)
            {
                if (idx2 > aryEnd)
                    break;
                if (_totAccAryUpsampled[idx2] > windowMax * 1.1)
                {
                    isPush = true;
                    break;
                }
            }

            if (imp < 20)
                imp = 0;
            if (prevSum > imp)
                imp = 0;
            if (!isPush)
                imp = 0;
            _hamstringImpulse = imp;
        }

        /// <summary>
        /// Converts each acceleration sample to a magnitude in g, sorts ascending and averages
        /// consecutive runs of 0.5 % of the samples. Each run is labelled with the percentage of
        /// samples at or above it, so the lowest run gets x = 100 and the highest runs approach
        /// 0.5; runs with x &lt;= 10, the top tenth, are also copied into ImpactProfileUpper10.
        /// </summary>
        private void CalcImpactProfile()
        {
            var impacts = new List<double>();
            for (var i = 0; i < _aLen; i++)
                impacts.Add(Math.Sqrt(_aX[i] * _aX[i] + _aY[i] * _aY[i] + _aZ[i] * _aZ[i]) / 9.81);

            impacts.Sort();
            var N = impacts.Count;
            ImpactMaxValue = impacts.Max();
            ImpactProfile = new List<Point>();
            ImpactProfileUpper10 = new List<Point>();
            var stepSize = 0.5f;
            // prctlStep is a float, so breakpoints fall between indices when N is not a multiple
            // of 200. Example: N = 1000 gives 5 samples per run; the flush at i = 5 averages
            // samples 0..4 at x = 100, the flush at i = 10 averages 5..9 at x = 99.5.
            var prctlStep = N * stepSize / 100;
            var prtlBreakPoint = prctlStep;
            var percentage = stepSize;
            var cnt = 0;
            double sum = 0;
            for (var i = 0; i <= N; i++)
            {
                // A run is written before the current sample is added, so each flush covers the
                // samples since the previous one; the i == N branch, one step past the last
                // sample, emits the final run.
                if (i >= prtlBreakPoint || (i == N && cnt > 0))
                {
                    var avg = sum / cnt;

                    var x = System.Convert.ToDouble(100.0f - percentage + stepSize);
                    ImpactProfile.Add(new Point(x, avg));
                    if (x <= 10)
                        ImpactProfileUpper10.Add(new Point(x, avg));
                    prtlBreakPoint += prctlStep;
                    percentage += stepSize;
                    cnt = 0;
                    sum = 0;
                }

                if (i == N)
                    break;
                sum += impacts[i];
                cnt++;
            }
            
        }

        /// <summary>
        /// The divisor is the number of samples actually read, so a window cut short at aryEnd is
        /// averaged over fewer samples.
        /// </summary>
        private float CalcAvg(int StartIdx, int WindowLen, int aryEnd)
        {
            var count = 0;
            var sum = 0.0f;
            for (var idx = StartIdx; idx < StartIdx + WindowLen; idx++)
            {
                if (idx > aryEnd)
                    break;
                sum += _totAccAryUpsampled[idx];
                count++;
            }

            return sum / count;
        }

        /// <summary>
        /// Walks forward from StartIdx comparing Z angular velocity slopeWindowCount samples ahead,
        /// dividing the difference by slopeWindow. It stops at the first slope below -50 and
        /// returns the index before it, or the last index examined if nothing falls that fast. With
        /// the caller's 5 and 5, a fall of more than 250 across five samples ends the search. A
        /// fall already at StartIdx returns 0, which the caller treats as no contact.
        /// </summary>
        private int FindPointOfContact(int StartIdx, int aheadCount, int aryEnd, int slopeWindowCount, int slopeWindow)
        {
            var PointOfContact = 0;

            // Looking for the point where the gradient exceeds some NEGATIVE threshold; we use the GYRO signal, however...
            // ...using the ACC signal works as well.
            var cnt = StartIdx + aheadCount + slopeWindowCount - 1;
            // The scan is capped at the array length; the break on idx + slopeWindowCount >= cnt
            // keeps the look-ahead read inside that cap.
            if (cnt > _totGyrAryUpsampled.Length)
                cnt = _totGyrAryUpsampled.Length;
            for (var idx = StartIdx; idx < cnt; idx++)
            {
                if (idx + slopeWindowCount >= cnt) break;
                if (((_totGyrAryUpsampled[idx + slopeWindowCount] - _totGyrAryUpsampled[idx]) / slopeWindow) < -50f)
                    break;
                PointOfContact = idx;
            }
            return PointOfContact;
        }
        /// <summary>
        /// Skating variant: finds the largest total acceleration within aheadCount samples of
        /// StartIdx and returns the index halfway to it. Example: StartIdx 1000 with the peak at
        /// 1080 gives 1040; if no sample is above 0 the result is StartIdx itself.
        /// </summary>
        private int FindPointOfContactSkating(int StartIdx, int aheadCount, int aryEnd, int slopeWindowCount, int slopeWindow)
        {
            var maxValue = 0.0f;
            var maxIndex = StartIdx;
            var cnt = StartIdx + aheadCount;
            if (cnt > _totAccAryUpsampled.Length)
                cnt = _totAccAryUpsampled.Length;
            for (var idx = StartIdx; idx < cnt; idx++)
            {
                if (idx > cnt)
                    break;
                if (_totAccAryUpsampled[idx] > maxValue)
                {
                    maxValue = _totAccAryUpsampled[idx];
                    maxIndex = idx;
                }
            }

            return StartIdx + (maxIndex-StartIdx)/2;
        }



        /// <summary>
        /// Refines a release point from a gyro peak index. Looking back up to 29 samples, it keeps
        /// the earliest index where Z angular velocity exceeds the next sample by more than 10,
        /// else StartIdx. From there it takes the acceleration maximum within 25 samples, stopping
        /// early at a strict peak over three neighbours each side that is above 50. It then follows
        /// the signal down and returns the running minimum, ending at the first sample that is not
        /// a new minimum and lies more than 20 below the maximum.
        /// </summary>
        private int FindPointOfRelease(int StartIdx, int aheadCount, int aryEnd, int slopeWindowCount)
        {
            var startMaximum = 0.0f;
            var startMinimum = 100000.0f;
            var laterSample = 0.0f;
            var maxIndex = 0;
            var minIndex = 0;
            var end = 0;
            var startPoint = 0;
            var endSkating = 0;
            var aStart = new List<float>();
            var aIdx = new List<int>();
            if (startPoint < 0)
                startPoint = 0;

            // laterSample holds the later neighbour during the backward walk, so each test compares a
            // sample with the one after it.
            laterSample = _totGyrAryUpsampled[StartIdx];
            for (var idx = StartIdx; idx > StartIdx - 30; idx--)
            {
                if (_totGyrAryUpsampled[idx] > laterSample + 10)
                    startPoint = idx;
                laterSample = _totGyrAryUpsampled[idx];
            }

            if (startPoint == 0)
                startPoint = StartIdx;
            end = startPoint + 25;
            for (var idx = startPoint; idx < end; idx++)
            {
                if (_totAccAryUpsampled[idx] > startMaximum)
                {
                    startMaximum = _totAccAryUpsampled[idx];
                    maxIndex = idx;
                }

                // The maximum is updated before this test, so a qualifying peak becomes maxIndex
                // unless an earlier sample in the window was higher.
                if (_totAccAryUpsampled[idx - 1] < _totAccAryUpsampled[idx] &&
                    _totAccAryUpsampled[idx + 1] < _totAccAryUpsampled[idx] &&
                    _totAccAryUpsampled[idx - 2] < _totAccAryUpsampled[idx] &&
                    _totAccAryUpsampled[idx + 2] < _totAccAryUpsampled[idx] &&
                    _totAccAryUpsampled[idx - 3] < _totAccAryUpsampled[idx] &&
                    _totAccAryUpsampled[idx + 3] < _totAccAryUpsampled[idx] &&
                    _totAccAryUpsampled[idx] > 50)
                    break;
            }

            // Example: maximum 120 followed by 110 and 95, each a new minimum, then 97, which is
            // 23 below the maximum, stops here and returns the index of 95.
            for (var idx = maxIndex; idx < end; idx++)
            {
                if (_totAccAryUpsampled[idx] < startMinimum)
                {
                    startMinimum = _totAccAryUpsampled[idx];
                    minIndex = idx;
                }
                else
                {
                    if (_totAccAryUpsampled[maxIndex] - _totAccAryUpsampled[idx] > 20)
                        break;
                }
            }

            // The second loop starts at maxIndex, so minIndex is at least maxIndex; the +7
            // fallback applies only when that index is 0.
            if (minIndex > 0)
                endSkating = minIndex;
            else
                endSkating = maxIndex + 7;
            return endSkating;
        }

        /// <summary>
        /// Enforces left-right alternation; the first call only primes the expectation. After that
        /// a side that disagrees with the expected one is replaced by it and counted. Once the
        /// count exceeds MaxStridesError the detected side is accepted and counting restarts at 1,
        /// while any agreeing stride clears the count. Either way the expectation then flips to the
        /// other leg.
        /// </summary>
        private TestSide ValidateSide(TestSide side)
        {
            if (!_expectReady)
            {
                _expectedSide = side == TestSide.Left ? TestSide.Right : TestSide.Left;
                _expectReady = true;
                return side;
            }

            if (side != _expectedSide)
            {
                if (_sideExpectErrorCount > MaxStridesError)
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

            _expectedSide = side == TestSide.Left ? TestSide.Right : TestSide.Left;
            return side;
        }

        /// <summary>
        /// Accepts the axes only if all three exist, share a length and hold more than three
        /// seconds of samples at sampleFrequency, e.g. over 300 at 100 Hz; otherwise it returns
        /// false and leaves the profile untouched. The arrays are stored by reference.
        /// </summary>
        public bool CalcStressProfile(int sampleFrequency, double[] aX, double[] aY, double[] aZ)
        {
            var windowSize = sampleFrequency * 3;
            _sampleFrequency = sampleFrequency;
            _accPresent = false;
            if (aX != null && aY != null && aZ != null && aX.Length == aY.Length && aX.Length == aZ.Length)
            {
                _aLen = aX.Length;
                if (_aLen > windowSize)
                {
                    _aX = aX;
                    _aY = aY;
                    _aZ = aZ;
                    _accPresent = true;
                }
            }

            if (!_accPresent)
                return false;

            CalcImpactProfile();
            return true;
        }

        /// <summary>
        /// Each row is expected as a boxed int timestamp, treated as milliseconds, followed by six
        /// boxed floats: linear acceleration X, Y, Z, then angular velocity Z, X, Y. The casts
        /// unbox exactly, so any other numeric type throws. Returns false for no data or a span
        /// under 3000 ms, and true otherwise, even when no stride is found.
        /// </summary>
        public bool CalcSprintStride(List<object[]> imuData, int samplingRate,bool skating=false)
        {
            if(imuData == null || !imuData.Any())
                return false;
            var orderedData = imuData.OrderBy(t => (int)t[0]).ToList();
            var timeAry = orderedData.Select(t => (int)t[0]).ToArray();
            var linAccAryX = orderedData.Select(t => (float)t[1]).ToArray();
            var linAccAryY = orderedData.Select(t => (float)t[2]).ToArray();
            var linAccAryZ = orderedData.Select(t => (float)t[3]).ToArray();
            var angVelAryZ = orderedData.Select(t => (float)t[4]).ToArray();
            var angVelAryX = orderedData.Select(t => (float)t[5]).ToArray();
            var angVelAryY = orderedData.Select(t => (float)t[6]).ToArray();
            
            var cnt = timeAry.Length;
            
            if(timeAry[cnt-1]-timeAry[0]<3000)
                return false;

            if (samplingRate == 0)
            {
                // Derived from the first nonzero interval: samples 10 ms apart give 1000 / 10 =
                // 100 Hz; integer division truncates, so 3 ms gives 333.
                var firstStep = 1;
                while (timeAry[firstStep] - timeAry[firstStep - 1] == 0)
                    firstStep++;
                samplingRate = 1000 / (timeAry[firstStep] - timeAry[firstStep - 1]);
            }
            const int upSampling = 1000;

            ContactTimeFlightTime = new List<(int, int)>();
            AngVeltcAngVeltr = new List<(int, int)>();
            LegExtensionBrakeImpulse = new List<(int, double)>();
            var contactTimeAll = new List<int>();
            var crossOverIdx = new List<int>();
            var releaseIdx = new List<int>();
            var Xacc = new float[cnt];
            var Xgyro = new float[cnt];
            for (var idx = 0; idx < cnt; idx++)
            {
                Xacc[idx] =
                    (float) (Math.Sqrt(linAccAryX[idx] * linAccAryX[idx] + linAccAryY[idx] * linAccAryY[idx] +
                                       linAccAryZ[idx] * linAccAryZ[idx]));
                Xgyro[idx] = angVelAryZ[idx];
            }

            var startTime = timeAry[0];
            var normTime = new float[cnt];
            for (var idx = 0; idx < cnt; idx++) normTime[idx] = (float) timeAry[idx] - startTime;
            var rtnStartTime = new float[0];


            // The relative times returned by this call form the single time axis, and gyro indices
            // are read against it too, so both upsampled series must line up index by index.
            _totAccAryUpsampled = GenericCalc.Upsample(normTime, Xacc, samplingRate, upSampling, ref rtnStartTime,
                secondMethod: true);
            var rtnStartTime2 = new float[0];

            _totGyrAryUpsampled = GenericCalc.Upsample(normTime, Xgyro, samplingRate, upSampling, ref rtnStartTime2,
                secondMethod: true);
            cnt = _totAccAryUpsampled.Length;

            _timeAryUpsampled = new int[cnt];
            for (var idx = 0; idx < cnt; idx++)
                _timeAryUpsampled[idx] = (int) rtnStartTime[idx] + startTime;


            // These values are scaled by upSampling / 1000 into sample counts; at 1000 each count
            // equals its value, so diffTorque 300 gives aheadCount 300 and slopeWindow 5 gives
            // aheadCountWi 5. Skating shortens the contact search and the trough neighbourhood.
            var window = 30;
            var diffTorque = 300;
            var histFrameCount = 20;
            if (skating)
            {
                diffTorque = 150;
                histFrameCount = 10;
            }

            var aheadCount = (upSampling * diffTorque) / 1000;
            var aheadCountMn = (upSampling * window) / 1000;
            int stepDetectionWindow = 75;
            var aheadCountSt = (upSampling * stepDetectionWindow) / 1000;
            int slopeWindow = 5;
            var aheadCountWi = (upSampling * slopeWindow) / 1000;
            // Leaves 50 samples of margin for reads past the scanned index.
            var aryEnd = cnt - 50;
            var impactSlopeNeg = 0.0f;
            int prevMinIdx = 0;
            bool isAllNegative = true; 

            var angleVelMax = 0.0f;
            int prevMaxIdx = 0;
            int angleVelMaxIdx = 0;

            var peakTracker = 0;
            bool isLocalMaxNotValidated = true;
            // First pass: each accepted gyro trough marks a stride. The highest positive gyro
            // value between the previous accepted trough and this one is taken as the preceding
            // release candidate.
            for (var idx = 1; idx < aryEnd; idx++)
            {
                // A candidate must be below -50, deeper than the trough already held, at index 350
                // or later, and the minimum of its ±histFrameCount neighbourhood with no positive
                // sample there; idx > 20 keeps idx - 20 from going negative.
                if (_totGyrAryUpsampled[idx] < impactSlopeNeg && _totGyrAryUpsampled[idx] < -50 && idx > 20)
                {
                    isAllNegative = true;
                    for (int nextHistIdx = idx - histFrameCount; nextHistIdx < idx + histFrameCount; nextHistIdx++)
                    {
                        if (_totGyrAryUpsampled[nextHistIdx] > 0 || _totGyrAryUpsampled[nextHistIdx] < _totGyrAryUpsampled[idx] || idx < 350)
                            isAllNegative = false;
                    }

                    if (isAllNegative)
                    {
                        impactSlopeNeg = _totGyrAryUpsampled[idx];
                        prevMinIdx = idx;
                    }
                }

                // Once gyro turns positive after a trough, the trough is accepted only if it lies
                // more than 350 ms after the previous anchor. If not, impactSlopeNeg stays set,
                // the test repeats on each later positive sample, and only a deeper trough can
                // replace it.
                if (_totGyrAryUpsampled[idx] > 0 && impactSlopeNeg < 0)
                {
                    if (_timeAryUpsampled[prevMinIdx] - _timeAryUpsampled[prevMaxIdx] > 350)
                    {
                        crossOverIdx.Add(prevMinIdx);
                        impactSlopeNeg = 0;
                        var counter = 0;
                        // counter marks the first positive sample of the span; until one is seen
                        // it stays 0, so times are measured from the first upsampled sample. Only
                        // samples more than 75 ms past that mark may become the peak; if none
                        // qualifies, the previous angleVelMaxIdx is appended again.
                        for (var jdx = prevMaxIdx; jdx < prevMinIdx; jdx++)
                        {
                            if (_totGyrAryUpsampled[jdx] > 0 && counter == 0)
                                counter = jdx;
                            if (_timeAryUpsampled[jdx] - _timeAryUpsampled[counter] > 75 &&
                                _totGyrAryUpsampled[jdx] > angleVelMax)
                            {
                                angleVelMax = _totGyrAryUpsampled[jdx];
                                angleVelMaxIdx = jdx;
                            }
                        }

                        releaseIdx.Add(angleVelMaxIdx);
                        angleVelMax = 0;
                        // The accepted trough becomes the anchor for the next 350 ms gap test and
                        // peak search.
                        prevMaxIdx = prevMinIdx;
                    }
                }
            }

            // Tail pass: looks for a release peak after the last accepted trough with the same 75
            // ms rule; finding one lets the last trough form a stride too.
            isLocalMaxNotValidated = false;
            var tailCounter = 0;
            for (var idx = prevMaxIdx; idx < aryEnd; idx++)
            {
                if (_totGyrAryUpsampled[idx] > 0 && tailCounter == 0)
                    tailCounter = idx;
                if (_timeAryUpsampled[idx] - _timeAryUpsampled[tailCounter] > 75 && _totGyrAryUpsampled[idx] > angleVelMax)
                {
                    angleVelMax = _totGyrAryUpsampled[idx];
                    angleVelMaxIdx = idx;
                    isLocalMaxNotValidated = true;
                }
            }

            // releaseIdx[0] is the peak before the first trough, so trough k pairs with
            // releaseIdx[k + 1]; without a tail peak the last trough has no partner and
            // nextSectorLimit = 1 drops it.
            int nextSectorLimit = 1;
            if (isLocalMaxNotValidated)
            {
                releaseIdx.Add(angleVelMaxIdx);
                nextSectorLimit = 0;

            }
            

            for (var idx = 0; idx < crossOverIdx.Count - nextSectorLimit; idx++)
            {
                var res = FindPointOfRelease(releaseIdx[idx + 1], aheadCount, aryEnd, aheadCountWi);
                if (skating)
                    peakTracker = FindPointOfContactSkating(crossOverIdx[idx], aheadCount, aryEnd, aheadCountWi,
                        slopeWindow);
                else
                    peakTracker = FindPointOfContact(crossOverIdx[idx], aheadCount, aryEnd, aheadCountWi, slopeWindow);
                // An index of 0 from either helper means not found, so that stride is skipped.
                // ContactTimeFlightTime stores absolute contact and release timestamps, not
                // durations; AngVeltcAngVeltr stores Z angular velocity at both points truncated
                // to int; LegExtensionBrakeImpulse records a fixed 100 at the contact time.
                if (peakTracker > 0 && res > 0)
                {
                    contactTimeAll.Add(_timeAryUpsampled[res] - _timeAryUpsampled[peakTracker]);

                    ContactTimeFlightTime.Add((_timeAryUpsampled[peakTracker], _timeAryUpsampled[res]));
                    LegExtensionBrakeImpulse.Add((_timeAryUpsampled[peakTracker], 100));
                    AngVeltcAngVeltr.Add((((int)_totGyrAryUpsampled[peakTracker]), (((int)_totGyrAryUpsampled[res]))));
                }
            }
            return true;
        }

        /// <summary>
        /// With no data and the unit off, sides alternate starting from Right unless Left or Right
        /// was given; with the unit on, (Both, false) signals no decision. With data, tuples are
        /// ordered by Item3, Item2 picks the peak and the sign of Item1 decides the side.
        /// </summary>
        public (TestSide Side, bool sideFound) FindSide(List<(float, float, int)> zAngVelCollection)
        {
            var rslt = (TestSide.Both, false);
            if (zAngVelCollection == null ||
                !zAngVelCollection.Any())
            {
                if (_imuOn)
                    return rslt;
                //Imu is OFF
                if (_nextStepSide != TestSide.Left && _nextStepSide != TestSide.Right)
                    _nextStepSide = TestSide.Right;
                rslt = (_nextStepSide, true);
                _nextStepSide = rslt.Item1 == TestSide.Right ? TestSide.Left : TestSide.Right;
                return rslt;
            }

            //Imu is on
            var zAngVelLatest = -1f;
            var zAngVelMax = 0f;
            var zAngVelSorted = zAngVelCollection.OrderBy(t => t.Item3).ToList();
            // Only Item2 values above 0 count; if none is, zAngVelLatest stays -1 and side reads
            // Right. Otherwise the Item1 of the largest Item2 decides it: negative gives Right.
            foreach (var d in zAngVelSorted)
            {
                if (d.Item2 > zAngVelMax)
                {
                    zAngVelMax = d.Item2;
                    zAngVelLatest = d.Item1;
                }
            }

            var strideFirst = zAngVelSorted.FirstOrDefault();
            var strideLast = zAngVelSorted.LastOrDefault();
            var side = zAngVelLatest < 0 ? TestSide.Right : TestSide.Left;
            // Compares the first and last Item1 in order: falling gives Left, equal or rising
            // gives Right. Example: first 2.0 and last -1.5 give Left.
            var chronoSide = strideFirst.Item1 > strideLast.Item1 ? TestSide.Left : TestSide.Right;
            var detectedSide=chronoSide;
            // Until side and chronoSide agree once, chronoSide is returned unvalidated with a
            // false flag. After that every result goes through ValidateSide, so its alternation
            // state starts at the first agreeing stride.
            if (!_correctSideDetected)
            {
                if (side == chronoSide)
                {
                    _correctSideDetected = true;
                    detectedSide = ValidateSide(chronoSide);
                }
            }
            else
            {
                detectedSide = ValidateSide(chronoSide);
            }
            
            rslt = (detectedSide, _correctSideDetected);
            return rslt;

        }
    }
}
