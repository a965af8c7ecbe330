/*
 * Computes summary statistics, an optional smoothed spectrum and moving RMS series for one array
 * of samples, and writes everything into the shared Result object. The constructor sets the sample
 * period from the sample rate. Analyze fills the summary values and the spectrum on a worker
 * thread. CalculateMrms and CalculateMrmsWithTS append windowed RMS points to Result.Mrms; the
 * second keys them by the supplied timestamps and computes full windows concurrently. Percentile
 * interpolates between neighbours of a sorted array and supplies the quartiles and median.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Castle.Core.Logging;
using Dew.Math;
using Dew.Signal.Units;
using Point = System.Windows.Point;

namespace Privivia.ObdeRex.Domain.Services.Calc;

public class Descriptive
{
    private readonly double[] _data;
    private readonly int[] _timestamps;
    private readonly double _timeFrame;
    private double[] _sortedData;

    public DescriptiveResult Result = new();

    /// <summary>
    /// Fixed rate used as the minimum sample count for the spectrum and to scale its magnitudes; it
    /// does not depend on the sample rate given to the constructor.
    /// </summary>
    private const int SampleFreq = 1000; // Hz

    public Descriptive(int sampleRate)
    {
        // Seconds per sample: 1000 / sampleRate gives milliseconds, which are then divided by
        // 1000, so 500 Hz gives 0.002.
        _timeFrame = 1000d / sampleRate / 1000d;
    }

    public Descriptive(double[] dataVariable, int sampleRate, int[] timestamps = null) : this (sampleRate)
    {
        _data = dataVariable;
        if (timestamps != null)
        {
            _timestamps = timestamps;
        }
    }
    
    public async Task Analyze(bool calcFft)
    {
        // An empty array leaves Result untouched.
        if (_data.Length == 0)
        {
            return;
        }

        var id = Guid.NewGuid();
        var sw = new Stopwatch();
        sw.Start();
        await Task.Run(() =>
        {
            Result.Count = 0;
            Result.Min = Result.Max = Result.Range = Result.Mean = Result.Sum = Result.StdDev = Result.Variance = 0;

            var powData = new double[_data.Length];
            double multMean = 0;
            double harmSum = 0;
            var timeIndexMat = new List<Point>();
            double pathPointBefore = 0;

            var tRaw = new Vector(_data.Length);
            var tFft = new Vector(_data.Length);
            Matrix h = new(0, 0);
            Matrix gAll = new(0, 0);

            Result.Min = _data.Min();
            Result.Max = _data.Max();
            Result.Sum = _data.Sum();


            // The spectrum is computed only on request and only with at least SampleFreq samples;
            // the mean is removed from the signal first so the zero-frequency bin carries no
            // offset.
            if (calcFft && _data.Length >= SampleFreq)
            {
                tRaw = (Vector)_data; //returns all signal
                SignalUtils.RemoveDC(tRaw);

                tFft.FFT(tRaw, true); //do the FFT

                // The loop advances two samples per bin, covering the first half of the transform,
                // and bin i is labelled i / seconds Hz with the data taken as sampled at 1000 Hz:
                // 2000 samples span 2 s, so bin 3 is 1.5 Hz.
                var seconds = _data.Length / 1000.0;
                var i = 0;
                for (var timeC = 0; timeC < _data.Length; timeC += 2)
                {
                    var reCoordinate = tFft.CValues[i].Re;
                    var imCoordinate = tFft.CValues[i].Im;
                    var absValue = Math.Sqrt(reCoordinate * reCoordinate + imCoordinate * imCoordinate);
                    var freq = i / seconds;
                    var convertedAbs = absValue / SampleFreq;
                    Result.Fft.Add(freq, convertedAbs);
                    i++;
                }

                // The Savitzky-Golay window is a tenth of the spectrum length, made odd so the
                // filter has a centre point: 1000 bins give 100, raised to 101.
                var length = Result.Fft.Count / 10;
                if (length % 2 == 0)
                    length++;

                //savitsky golay filter parameter
                SignalUtils.SavGolayImpulse(h, gAll, length, 1);
                var data = (Vector)Result.Fft.Select(t => t.Value).ToArray();
                SignalUtils.SavGolayFilter(data, h);
                var tmpKeys = Result.Fft.Select(t => t.Key).ToList();
                var tmpVals = ((Span<double>)data).ToArray();
                Result.Ffts = tmpKeys.Zip(tmpVals, (k, v) => new { k, v }).ToDictionary(item => item.k, item => item.v);
                // Negative smoothed magnitudes are clamped to zero while iterating over a copy of
                // the dictionary.
                foreach (var neg in Result.Ffts.ToDictionary(item => item.Key, item => item.Value)
                             .Where(fft => fft.Value < 0).Select(fft => fft.Key))
                {
                    Result.Ffts[neg] = 0;
                }
                // Peakf is the frequency with the largest smoothed magnitude; because the
                // comparison is strict, a tie keeps the later entry.
                Result.Peakf = Result.Ffts.Aggregate((l, r) => l.Value > r.Value ? l : r).Key; //find the peak freq 
            }

            // One pass collects the path length, the (seconds, value) points for the slope fit,
            // the squares, the sum of logarithms for the geometric mean and the reciprocal sum
            // for the harmonic mean; pathPointBefore starts at 0, so the first step adds
            // |_data[0]|.
            for (var timeC = 0; timeC < _data.Length; timeC++)
            {
                Result.Path += Math.Abs(_data[timeC] - pathPointBefore);
                timeIndexMat.Add(new Point(timeC * _timeFrame, _data[timeC]));
                powData[timeC] = Math.Pow(_data[timeC], 2); // square of the data set
                pathPointBefore = _data[timeC];
                multMean += Math.Log(_data[timeC]); // Geometric Mean
                harmSum += 1.0 / _data[timeC]; // Harmonic Mean
            }

            Result.Count = (uint)_data.Length;
            var count = (double)Result.Count;
            // Dividing the summed absolute changes by the record duration of (count - 1) sample
            // periods gives the mean absolute change per second.
            Result.Path /= (count - 1) * _timeFrame;

            var sumSquare = powData.Sum(); // sum of the square of all data in data set
            Result.Mean = Result.Sum / count; // Mean
            Result.GeometricMean = Math.Exp(multMean / count); // Meangeometric 
            Result.HarmonicMean = 1.0 / (harmSum / count); // Meanharmonic
            Result.QuadraticMean = Math.Sqrt(sumSquare / count); // Meanquad
            //Calculate slope
            var func = CurveFit.BestFit(timeIndexMat);
            // Slope is the coefficient at index 1 returned by CurveFit.BestFit for value against
            // time in seconds.
            Result.Slope = func[1];
            
            // Calculate Standard Deviation
            Result.StdDev = Math.Sqrt((sumSquare - Math.Pow(Result.Sum, 2) / count) / (count - 1));
            // Calculate integral
            Result.Integral = Result.Mean * (count - 1) * _timeFrame;
            // Calculate Range
            Result.Range = Result.Max - Result.Min;

            //calculate variance
            //Variance = (1 / (n-1)) * sum( (x - Mean )^ 2)
            double eSum = 0; // sum of error
            double epSum = 0; // sum of error squared
            double ecSum = 0; // sum of error to the fourth power
            foreach (var data in _data)
            {
                var diff = data - Result.Mean; //error - difference between actual value and the pred value
                var square = diff * diff; //squared error
                var cube = square * diff * diff; //error to the fourth power
                eSum += Math.Abs(diff);
                epSum += square;
                ecSum += cube;
            }

            Result.SumOfError = eSum;
            Result.SumOfErrorSquare = epSum;

            var sqrSum = epSum;
            Result.Variance = sqrSum / (count - 1);
            // Skewness is n / ((n − 1)(n − 2)) times Σ((x − mean)/s)³, using the sample standard
            // deviation above; with fewer than three samples the factor divides by zero.
            var stdSum = _data.Sum(t => Math.Pow((t - Result.Mean) / Result.StdDev, 3));

            Result.Skewness = count / (count - 1) / (count - 2) * stdSum;

            var sqrSum2 = Math.Pow(sqrSum, 2);
            // Excess kurtosis: a scaled ratio of Σ(x − mean)⁴ to (Σ(x − mean)²)², minus a bias
            // term; both factors divide by (n − 2)(n − 3).
            Result.Kurtosis = (count + 1) * count * (count - 1) / ((count - 2) * (count - 3)) * (ecSum / sqrSum2) -
                              3 * Math.Pow(count - 1, 2) / ((count - 2) * (count - 3));

            // Sorting works on a copy so _data keeps its time order for the RMS methods, and
            // Result receives its own copy of the sorted values.
            _sortedData = new double[_data.Length];
            _data.CopyTo(_sortedData, 0);
            Array.Sort(_sortedData);
            Result.SortedData = new double[_data.Length];
            _sortedData.CopyTo(Result.SortedData, 0);
            Result.FirstQuartile = Percentile(_sortedData, 25);
            Result.ThirdQuartile = Percentile(_sortedData, 75);
            Result.Median = Percentile(_sortedData, 50);
            Result.IQR = Percentile(_sortedData, 75) - Percentile(_sortedData, 25);
        });
        sw.Stop();
    }

    /// <summary>
    /// Starts a window every interval samples and stores (centre index, RMS) pairs, stopping at the
    /// first start where start + windowSize reaches the data length: with 10 samples, window 4 and
    /// interval 2, windows start at 0, 2 and 4 and are placed at 2, 4 and 6.
    /// </summary>
    public void CalculateMrms(int windowSize, int interval)
    {
        var dataSq = new double[_data.Length];
        for (var i = 0; i < _data.Length; i++)
        {
            dataSq[i] = Math.Pow(_data[i], 2);
        }

        for (var rmsIndex = 0; rmsIndex < _data.Length; rmsIndex += interval)
        {
            var s = rmsIndex;
            if (s + windowSize >= _data.Length)
                break;

            var dataArray = new double[windowSize];

            Array.Copy(dataSq, s, dataArray, 0, windowSize);

            var msmIndex = (float)Math.Sqrt(dataArray.Sum() / windowSize);

            object[] xy =
            {
                s + (int)Math.Floor((windowSize / 2.0)),
                msmIndex
            };
            Result.Mrms.Add(xy);
        }
    }

    /// <summary>
    /// Without timestamps it returns with no results. A window opens on the first sample and again
    /// whenever more than interval samples have passed. Each squared sample is appended to every
    /// open window. The oldest window, which fills first, is dequeued once it holds windowSize
    /// samples, and its RMS is computed on the thread pool.
    /// </summary>
    public async Task CalculateMrmsWithTS(int windowSize, int interval)
    {
        ILogger log = IoC.Get<ILogger>();

        var id = Guid.NewGuid();
        log.Info($"Entering MRMS calculation. Id> {id} ");

        var sw = new Stopwatch();
        var result = new HashSet<object[]>();

        var tasksList = new List<Task>();
        var queue = new Queue<RmsWindow>();

        if (_timestamps == null) return;
        sw.Start();
        await Task.Run(() =>
        {
            var interCounter = 1;
            for (int i = 0; i < _timestamps.Length; i++)
            {
                async Task CalcAsync(RmsWindow calcObj)
                {
                    await CalcMsmAsync(calcObj.Data, calcObj.Data.First().Item1);
                }

                RmsWindow calcObj = null;
                if (!queue.Any() || interCounter > interval)
                {
                    var windObj = new RmsWindow(windowSize);
                    queue.Enqueue(windObj);
                    interCounter = 1;
                }

                foreach (var s in queue.ToList())
                {
                    s.Data.Add(new ValueTuple<int, double>(_timestamps[i], Math.Pow(_data[i], 2)));
                    s.CurrentSize++;

                    if (!s.Full) continue;

                    calcObj = queue.Dequeue();
                }

                // calcObj is declared inside the loop, so each task captures its own window.
                if (calcObj != null)
                    tasksList.Add(Task.Run(() => CalcAsync(calcObj)));
                interCounter++;
            }
            // All window tasks finish before the merge; they add to the shared set under a lock,
            // so results arrive in completion order rather than time order.
            Task.WaitAll(tasksList.ToArray());
        });
        sw.Stop();
        log.Info($"Finished MRMS calculation. Id> {id}  Time>{sw.Elapsed.ToString("g")}");

        if (result.Any())
            Result.Mrms.AddRange(result);

        return;

        async Task CalcMsmAsync(List<(int, double)> windData, int start)
        {
            await Task.Run(() =>
            {
                var msmIndex = (float)Math.Sqrt(windData.Sum(t => t.Item2) / windData.Count);
                // The x value is the first sample's timestamp plus half the window length in
                // samples, so timestamp 120 with window 50 gives 145.
                var intPart = start + (int)Math.Floor(windowSize / 2.0);
                lock (result)
                {
                    result.Add(new object[]
                    {
                        intPart,
                        msmIndex
                    });
                }
            });
        }
    }
    /// <summary>
    /// Collects (timestamp, squared value) pairs for one window; the caller raises CurrentSize
    /// together with each Data entry, and Full becomes true when it equals the window size.
    /// </summary>
    private class RmsWindow
    {
        private int _windowSize;

        public RmsWindow(int windowSize)
        {
            _windowSize = windowSize;
            Data = new List<(int, double)>();
        }

        public List<(int, double)> Data { get; }

        public bool Full => CurrentSize == _windowSize;
        public int CurrentSize { get; set; }
    }

    /// <summary>
    /// Interpolates in an ascending, non-empty array: the rank is n = p/100 · (N − 1) + 1, and the
    /// result lies between zero-based elements n − 1 and n by the fractional part of n. For N = 4
    /// and p = 50, n = 2.5, so the result is halfway between the second and third values; p of 100
    /// or more returns the last value.
    /// </summary>
    internal static double Percentile(double[] sortedData, double p)
    {
        if (p >= 100) return sortedData[^1];

        var position = (sortedData.Length + 1) * p / 100.0;
        double leftNumber, rightNumber;

        var n = p / 100.0 * (sortedData.LongCount() - 1) + 1;

        // position only selects the branch: below 1 the first two elements are used, and a single
        // element is paired with 0 but returned as is, because the fraction is then 0.
        if (position >= 1)
        {
            leftNumber = sortedData[(int)(Math.Floor(n) - 1)];
            rightNumber =  sortedData.Count() > 1 ? sortedData[(int)(Math.Floor(n))] : 0;
        }
        else
        {
            leftNumber = sortedData[0];
            rightNumber = sortedData.Count() > 1 ? sortedData[1] : 0;
        }

        if (leftNumber == rightNumber)
            return leftNumber;

        var part = n - Math.Floor(n);
        return leftNumber + part * (rightNumber - leftNumber);
    }
}
