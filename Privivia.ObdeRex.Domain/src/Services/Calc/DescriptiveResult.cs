/*
 * The figures Descriptive.Analyze fills in: count, extremes, sums, means, spread, shape, quartiles,
 * the path length per second, the amplitude spectrum (raw and smoothed, keyed by frequency in Hz),
 * its peak frequency and the moving-RMS points [centre index or timestamp, rms].
 */
using System.Collections.Generic;

namespace Privivia.ObdeRex.Domain.Services.Calc
{
    public class DescriptiveResult
    {
        public uint Count { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public double Range { get; set; }
        public double Sum { get; set; }
        public double Mean { get; set; }
        public double GeometricMean { get; set; }
        public double HarmonicMean { get; set; }
        public double QuadraticMean { get; set; }
        public double StdDev { get; set; }
        public double Variance { get; set; }
        public double Skewness { get; set; }
        public double Kurtosis { get; set; }
        public double Slope { get; set; }
        public double Integral { get; set; }
        public double Path { get; set; }
        public double SumOfError { get; set; }
        public double SumOfErrorSquare { get; set; }
        public double[] SortedData { get; set; }
        public double FirstQuartile { get; set; }
        public double ThirdQuartile { get; set; }
        public double Median { get; set; }
        public double IQR { get; set; }
        public double Peakf { get; set; }
        public Dictionary<double, double> Fft { get; set; } = new();
        public Dictionary<double, double> Ffts { get; set; } = new();
        public List<object[]> Mrms { get; set; } = new();
    }
}
