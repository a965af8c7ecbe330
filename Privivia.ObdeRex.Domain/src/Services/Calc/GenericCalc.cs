/*
 * Static signal and arithmetic helpers for EMG and gait data, plus a nested FFT class. SimpleFft
 * can remove DC, window and zero-pad a signal to a power-of-two length through
 * EnsurePowerOfTwoLength before turning the transform into frequency and amplitude pairs.
 * ExtendAndMirror and RemoveExtendAndMirror work as a pair: one pads both ends with mirrored
 * samples and the other strips the same count, so both must be given the same endExtensionLength.
 * The remaining methods are independent and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Logging;
using Dew.Math;
using Dew.Signal;
using Dew.Signal.Units;
using Caliburn.Micro;
using MathNet.Numerics;
using MathNet.Numerics.IntegralTransforms;
using MoreLinq;
using Array = System.Array;
using IEnumerable = System.Collections.IEnumerable;
using Vector = Dew.Math.Vector;

namespace Privivia.ObdeRex.Domain.Services.Calc {
    /// <summary>
    /// Generic class for main calculations for Emg files
    /// </summary>
    public class GenericCalc {

        public class SimpleFft {

            /// <summary>
            /// Resolved from the Caliburn.Micro IoC container when the object is built, so the
            /// container must be configured before SimpleFft is constructed.
            /// </summary>
            private IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();

            /// <summary>
            /// Returns one [frequency, amplitude] pair per two input samples. Example: 1024 samples
            /// at 1024 Hz give totalSeconds 1, so the loop runs for i = 0, 2, ..., 1022 and yields
            /// 512 pairs at 0, 1, ..., 511 Hz.
            /// </summary>
            public List<double[]> CalfFFt(List<double> yIn, int sampleFrequency, bool hamming, bool removeDc) {
                List<double[]> tempList = new();
                Vector yVector = new(yIn.Count);
                Vector fftResult = new(yIn.Count);

                tempList.Clear();

                yIn.CopyTo(yVector);
                // DC removal runs before the Hamming window, so the window is applied to the
                // zero-mean signal.
                if (removeDc == true) {
                    SignalUtils.RemoveDC(yVector);
                }

                if (hamming) {
                    SignalUtils.Hamming(yVector);
                }

                // Zero-pads to the next power of two before the transform, e.g. 1000 samples
                // become 1024.
                yVector = (Vector)EnsurePowerOfTwoLength(((Span<double>)yVector).ToArray());
                fftResult.FFT(yVector, true);
                // Duration uses the padded count, so the frequency step 1 / totalSeconds matches
                // the bin spacing of the transform.
                double totalSeconds = yVector.Length / (double)sampleFrequency;
                int n = 0;
                for (int i = 0; i < yIn.Count; i = i + 2) {
                    // Each pair combines the real and imaginary parts of bin n; their magnitude
                    // is then divided by the sample frequency.
                    double a = fftResult.CValues[n].Re;
                    double b = fftResult.CValues[n].Im;


                    double buf = Math.Sqrt(a * a + b * b);
                    // n counts loop passes, not i, so the frequency advances by one step per two
                    // samples.
                    double freq = n / totalSeconds;
                    double amplitude = buf / sampleFrequency;
                    tempList.Add(new[] { freq, amplitude });
                    n++;
                }
                return tempList;

            }


        }

        /// <summary>
        /// Method that will find a value closest to your target in an int array
        /// </summary>
        /// <param name="values">the array with integer values</param>
        /// <param name="target">the target integer</param>
        /// <returns>the nearest index where the difference is the smallest</returns>
        public static int FindNearestIndex(int[] values, int target) {
            // Throws for null or empty arrays rather than returning a sentinel index.
            if (values == null || values.Length == 0) {
                throw new ArgumentException("Array cannot be null or empty.");
            }

            int nearestIndex = 0;
            double minDifference = Math.Abs(values[0] - target);

            for (int i = 1; i < values.Length; i++) {
                double difference = Math.Abs(values[i] - target);
                // Strict less-than keeps the earliest index on ties: values [3, 7, 10] with target
                // 5 give differences 2, 2, 5 and return 0.
                if (difference < minDifference) {
                    minDifference = difference;
                    nearestIndex = i;
                }
            }

            return nearestIndex;
        }

    
        /// <summary>
        /// Method that will find a value closest to your target in a float array
        /// </summary>
        /// <param name="values">the array with float values</param>
        /// <param name="target">the target integer</param>
        /// <returns>the nearest index where the difference is the smallest</returns>
        public static int FindNearestIndex(float[] values, int target) {
            if (values == null || values.Length == 0) {
                throw new ArgumentException("Array cannot be null or empty.");
            }

            int nearestIndex = 0;
            // Same scan as the int overload; the float difference is widened to double, and ties
            // again keep the earliest index.
            double minDifference = Math.Abs(values[0] - target);

            for (int i = 1; i < values.Length; i++) {
                double difference = Math.Abs(values[i] - target);
                if (difference < minDifference) {
                    minDifference = difference;
                    nearestIndex = i;
                }
            }

            return nearestIndex;
        }


        /// <summary>
        /// Maps an FFT bin to Hz: bin 10 of a 1024-point FFT at 1000 Hz gives about 9.77 Hz.
        /// Because sampleRate is double, the division keeps its fraction.
        /// </summary>
        public static double BinToFrequency(int bin, int fftSize, double sampleRate) {
            return (bin * sampleRate / fftSize);
        }

        /// <summary>
        /// Calculates the standard deviation of a sample
        /// </summary>
        /// <param name="values">Value array</param>
        /// <returns></returns>
        public static double CalculateStdDev(IEnumerable<double> values) {
            double ret = 0d;
            // Materializes the sequence once so Average, Sum and Count do not enumerate it
            // repeatedly.
            IList<double> enumerable = values as IList<double> ?? values.ToList();
            if (enumerable.Any()) {
                // Compute the average.    
                double avg = enumerable.Average();
                // Perform the Sum of (value-avg)^2.      
                ret = Math.Sqrt(enumerable.Sum(d => Math.Pow(d - avg, 2)) / (enumerable.Count() - 1));
            }

            return ret;
        }


        /// <summary>
        /// Method 
        /// </summary>
        /// <param name="origAry">An array of x number values</param>
        /// <param name="endExtensionLength">the number of entries to add before and after the array</param>
        /// <returns>An array with x+endExtensionLength values that are the original sequence, reversed and the original sequence again</returns>
        public static float[] ExtendAndMirror(float[] origAry, int endExtensionLength, bool xyMirror = false) {
            var addTwice = 2 * endExtensionLength;
            var newSize = origAry.Length + addTwice;
            var newAry = new float[newSize];
            // When the array is no longer than the extension, a zero-filled array of the padded size
            // is returned.
            if (origAry.Length <= endExtensionLength) return newAry;
            var endOffset = 0;
            var startOffset = 0;
            if (!xyMirror) {
                
                // Plain mode reflects around the end samples without repeating them: [a0..a4] with
                // endExtensionLength 2 gives a2 a1 a0 a1 a2 a3 a4 a3 a2.
                for (var i = 0; i < newSize; i++) {

                    if (i < endExtensionLength) {
                        // startOffset is 0 only on the first prefix pass, where it becomes
                        // endExtensionLength; it then counts down by one per prefix element.
                        if (startOffset == 0) startOffset = i + endExtensionLength;
                        newAry[i] = origAry[startOffset];
                        startOffset--;
                    } else if (i > newSize - endExtensionLength - 1) {
                        // On the first suffix pass endOffset becomes origAry.Length - 1 and is
                        // decremented before use, so the suffix starts one sample in from the last
                        // value.
                        if (endOffset == 0) endOffset = i - endExtensionLength - 1;
                        endOffset = endOffset - 1;
                        newAry[i] = origAry[endOffset];

                    } else {
                        newAry[i] = origAry[i - endExtensionLength];
                    }
                }
            }
            else {
                // Point mode reflects values through the end samples as 2 * edge - sample, so the
                // padded curve continues the slope at each end: [1, 2, 4] with extension 1 gives
                // 0, 1, 2, 4, 6.
                float firstValue = origAry[0];
                float lastValue = origAry[origAry.Length - 1];
                for (var i = 0; i < newSize; i++) {

                    if (i < endExtensionLength) {
                        if (startOffset == 0) startOffset = i + endExtensionLength;
                        newAry[i] = firstValue + (firstValue - origAry[startOffset]);
                        startOffset--;
                    } else if (i > newSize - endExtensionLength - 1) {
                        if (endOffset == 0) endOffset = i - endExtensionLength - 1;
                        endOffset = endOffset - 1;
                        newAry[i] = lastValue + (lastValue - origAry[endOffset]);
                        
                    }
                    else {
                        newAry[i] = origAry[i - endExtensionLength];
                    }
                }
            }

            return newAry;
        }

        /// <summary>
        /// Method that removes an array addition extensions to the start and end
        /// </summary>
        /// <param name="origAry"></param>
        /// <param name="endExtensionLength"></param>
        /// <returns></returns>
        public static float[] RemoveExtendAndMirror(float[] origAry, int endExtensionLength) {
            // Keeps only the middle slice: a 9-element array with endExtensionLength 2 yields 5
            // elements, matching what ExtendAndMirror added.
            var ary = new float[origAry.Length - (2 * endExtensionLength)];
            var idx = 0;
            for (var i = endExtensionLength; i < origAry.Length - endExtensionLength; i++) {
                ary[idx] = origAry[i];
                idx++;
            }
            return ary;
        }



        /// <summary>
        /// Combines air density with a frontal area derived from height and body weight into a
        /// single coefficient; it contains no speed term.
        /// </summary>
        public static float AerodynamicFrictionCoefficient(float bodyWeightInKg, float heightInMeters,
            float airTemperatureC = 0f, float airPressureInTorr = 760f) {
            // Scales the base density by pressure relative to 760 torr and by a temperature
            // factor; at 760 torr and 0 °C both factors are 1 and density is 1.293.
            var airDensity = 1.293f * (airPressureInTorr / 760f) * (273 / (273 + airTemperatureC)); //kg/m^3
            // Frontal area (m^2)
            var frontalArea =
                (float)(Math.Pow(0.2025f * heightInMeters, 0.725) * Math.Pow(bodyWeightInKg, 0.425) * 0.266);

            return 0.5f * airDensity * frontalArea * 0.9f;
        }

        /// <summary>
        /// Method that performs an low pass filter
        /// From the Dew Research Package documentation: https://dewresearch.com/#/overview/
        /// </summary>
        /// <param name="cutOffFrequency">the cutoff frequency</param>
        /// <param name="sampleRate"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public static Vector LowPassFilter(double cutOffFrequency, double sampleRate, IEnumerable<double> source) {
            var dest = new Vector(0);
            var a = new Vector(0);
            var b = new Vector(0);
            // The user must keep track of filter state during filtering.
            var z = new TIirState();

            // Normalizes the cutoff to the Nyquist frequency: 10 Hz at 1000 Hz sampling gives
            // 0.02.
            var cutOff = cutOffFrequency / (sampleRate / 2);

            // The source is enumerated once into an array that both seeds dest and is the filter
            // input.
            var sourceAry = source.ToArray();

            // Calculate the Filter parameters from cutoff frequency.
            IIRFilters.ButterFilter(10, new[] { cutOff }, TFilterType.ftLowpass, false, a, b, TIirFrequencyTransform.ftNone);
            // Initialize the states and buffers.
            SignalUtils.IirInit(a, b, ref z, false);
            // Filter the input.
            dest.Copy(sourceAry);
            // The order-10 Butterworth state is initialized from its coefficients before this call
            // and released after it; each call builds its own state, so calls share no filter
            // history.
            SignalUtils.IirFilter(sourceAry, dest, ref z);

            // Free the temporary buffers.
            SignalUtils.IirFree(ref z);
            return dest;
        }

        /// <summary>
        /// Method that returns the Least common multiple between two numbers a & b
        /// </summary>
        /// <param name="a">number 1</param>
        /// <param name="b">number 2</param>
        /// <returns></returns>
        public static int DetermineLcm(int a, int b) {
            int max;
            int min;
            if (a > b) {
                max = a;
                min = b;
            }
            else {
                max = b;
                min = a;
            }

            // Tries successive multiples of the larger number until one divides by the smaller:
            // for 4 and 6 it checks 6, then 12, returning 12. max * min always qualifies, so the
            // final return is reached only when min is zero or negative.
            for (int i = 1; i <= min; i++) {
                if ((max * i) % min == 0) {
                    return i * max;
                }
            }

            return min;
        }
        /// <summary>
        /// Determines the greatest common divisor of all numbers using Euclid's algorithm
        /// </summary>
        /// <param name="numbers"></param>
        /// <returns></returns>
        public static int DetermineGcd(int[] numbers) {
            // Folds the array pairwise through Gcd; a single element is returned as is, and an
            // empty array makes Aggregate throw InvalidOperationException.
            return numbers.Aggregate(Gcd);
        }

        static int Gcd(int a, int b) {
            // Euclid recursion: Gcd(12, 18) goes to Gcd(18, 12), Gcd(12, 6), Gcd(6, 0) = 6.
            // Negative inputs can give a negative result, since % keeps the sign of the dividend.
            return b == 0 ? a : Gcd(b, a % b);
        }



        /// <summary>
        /// Method for up sampling an x, y array
        /// </summary>
        /// <param name="x">array x data</param>
        /// <param name="y">array y data</param>
        /// <param name="currentSampleRate">current sample rate</param>
        /// <param name="newSampleRate">target sample rate</param>
        /// <param name="xData">the to be calculated x-axis</param>
        /// <returns></returns>
        public static float[] Upsample(
            float[] x,
            float[] y,
            int currentSampleRate,
            int newSampleRate,
            ref float[] xData,
            bool secondMethod = false) {
            float[] newSampleY = new float[0];
            try {

                var n = 0;
                if (!secondMethod) {
                    // Scales the sample count by the rate ratio: 100 samples taken from 100 Hz to
                    // 1000 Hz give n = 1000.
                    n = (int)(x.Length / (float)currentSampleRate * newSampleRate);
                }
                else {
                    // The second method derives n from the x span and a whole-number period of
                    // 1000 / newSampleRate: a span of 995 at 200 gives period 5 and n = 200.
                    // Integer division means 300 gives period 3, not 3.33.
                    var time = x[^1] - x[0];
                    var period = 1000 / (newSampleRate);
                    n = (int)(time / period) + 1;
                }
                var newSampleX = new float[n];

                // Spaces n points evenly from the first to the last x, both included.
                var upsample = (x[^1] - x[0]) / (n - 1);
                for (var i = 0; i < n; i++) {
                    newSampleX[i] = x[0] + i * upsample;
                }
                CubicSpline cubicSpline = new CubicSpline();
                // The spline is fitted to the original points and evaluated at the new x
                // positions.
                newSampleY = cubicSpline.FitAndEval(x, y, newSampleX, float.NaN, float.NaN, false);

                // xData is assigned only on success; after any exception it keeps its old value
                // and the method returns an empty array.
                xData = newSampleX;
            }
            catch (Exception ex) {
                Console.WriteLine(ex);
                // Null inputs surface as exceptions inside the try block; these checks only add a
                // warning naming which array was null.
                if (x == null) {
                    IoC.Get<ILogger>().Warn("Null object is x");
                }
                if (y == null) {
                    IoC.Get<ILogger>().Warn("Null object is y");
                }
            }
            return newSampleY;

        }


        /// <summary>
        /// Returns the leading n digits of the absolute value: 12345 with n = 2 has 5 digits, 12345
        /// / 10^3 = 12.345, truncated to 12. Zero and numbers with fewer than n digits come back
        /// unchanged apart from the sign.
        /// </summary>
        public static int TakeNDigits(int number, int n) {
            // Take absolute value to handle negative numbers
            number = Math.Abs(number);

            if (number == 0) {
                return number;
            }

            // Calculate the number of digits in the given number
            int numDigits = (int)Math.Floor(Math.Log10(number) + 1);

            // If the number of digits is greater than or equal to n,
            // truncate the number to the first n digits
            if (numDigits >= n) {
                return (int)Math.Truncate(number / Math.Pow(10, numDigits - n));
            }
            else {
                return number;
            }
        }

        /// <summary>
        ///    The amount and direction of imbalance is given by: 
        /// LOGe (Leftleg(normative data)/Rightleg(patient)) where LOGe means the naturals logarithm 
        /// </summary>
        /// <param name="leftValue">value of left leg</param>
        /// <param name="rightValue">value of right leg</param>
        /// <returns></returns>
        public static double Imbalance(double leftValue, double rightValue) {
            double diff = 0;
            if (rightValue != 0) {
                // Natural log of the ratio times 100: left 110 and right 100 give about 9.53, so
                // positive means the left value is larger. A zero right value returns 0 instead of
                // dividing, and opposite signs make the log NaN.
                diff = (Math.Log(leftValue / rightValue) * 100);
            }
            return diff;
        }

        private static double[] EnsurePowerOfTwoLength(double[] data) {
            int dataLength = data.Length;
            // Rounds the length up to a power of two: 1000 gives 2^10 = 1024, while 1024 already
            // matches and the same array is returned without copying.
            double nearestPowerOfTwo = Math.Round(Math.Pow(2, Math.Ceiling(Math.Log2(dataLength))));

            if (dataLength != nearestPowerOfTwo) {
                // The added tail elements stay zero, so padding appends silence after the signal.
                double[] paddedData = Enumerable.Repeat(0.0, (int)nearestPowerOfTwo).ToArray();
                Array.Copy(data, paddedData, dataLength);
                return paddedData;
            }

            return data;
        }
    }

}
