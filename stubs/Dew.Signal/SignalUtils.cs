// Stand-in for DSP Master's SignalUtils (Dew.Signal.Units): Savitzky-Golay design and filtering, DC removal, Hamming window, IIR filtering.
using System;
using System.Linq;
using Dew.Math;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;

namespace Dew.Signal.Units
{
    public static class SignalUtils
    {
        /// <summary>
        /// Savitzky-Golay design for a frame of frameSize points and a polynomial of the given
        /// order (as MATLAB's sgolay): h gets the frameSize x frameSize projection matrix B (row r
        /// gives the fitted value at frame point r), g the frameSize x (order+1) differentiation
        /// filters G. weights, when given, weigh the frame points in the least-squares fit.
        /// </summary>
        public static void SavGolayImpulse(TMtx h, TMtx g, int frameSize, int order, TVec weights = null)
        {
            var half = (frameSize - 1) / 2.0;
            var s = Matrix<double>.Build.Dense(frameSize, order + 1, (i, j) => System.Math.Pow(i - half, j));
            var w = weights == null
                ? Vector<double>.Build.Dense(frameSize, 1.0)
                : Vector<double>.Build.DenseOfArray(weights.Values);
            var r = Matrix<double>.Build.DiagonalOfDiagonalVector(w.PointwiseSqrt()).Multiply(s).QR().R;
            var rInv = r.Inverse();
            var gm = s * rInv * rInv.Transpose();
            var b = gm * s.Transpose() * Matrix<double>.Build.DiagonalOfDiagonalVector(w);
            Fill(h, b);
            Fill(g, gm);
        }

        /// <summary>
        /// Filters x in place with the Savitzky-Golay matrix h (as MATLAB's sgolayfilt): inner
        /// points by the centre row of h, the first and last half frames by the fits of the first
        /// and last full frames.
        /// </summary>
        public static void SavGolayFilter(TVec x, TMtx h)
        {
            var frame = h.Rows;
            var half = frame / 2;
            var n = x.Length;
            if (n < frame)
                throw new ArgumentException($"The vector ({n}) is shorter than the filter frame ({frame}).");
            var src = (double[])x.Values.Clone();
            var dst = x.Values;
            for (var i = 0; i < n; i++)
            {
                int row, start;
                if (i < half) { row = i; start = 0; }
                else if (i >= n - half) { row = frame - (n - i); start = n - frame; }
                else { row = half; start = i - half; }
                double sum = 0;
                for (var j = 0; j < frame; j++)
                    sum += h[row, j] * src[start + j];
                dst[i] = sum;
            }
        }

        /// <summary>Subtracts the mean from every element of x.</summary>
        public static void RemoveDC(TVec x)
        {
            var mean = x.Values.Average();
            for (var i = 0; i < x.Length; i++)
                x.Values[i] -= mean;
        }

        /// <summary>Multiplies x by a symmetric Hamming window of its length.</summary>
        public static void Hamming(TVec x)
        {
            var window = Window.Hamming(x.Length);
            for (var i = 0; i < x.Length; i++)
                x.Values[i] *= window[i];
        }

        /// <summary>
        /// Prepares state for filtering with the transfer function num/den (highest power first),
        /// normalized so den[0] is 1, with an empty delay line. Callers pass zeroPhase false: a
        /// causal filter.
        /// </summary>
        public static void IirInit(TVec num, TVec den, ref TIirState state, bool zeroPhase)
        {
            if (zeroPhase)
                throw new NotSupportedException("Only the causal IIR filter is provided.");
            var order = System.Math.Max(num.Length, den.Length);
            state.Num = new double[order];
            state.Den = new double[order];
            for (var i = 0; i < num.Length; i++) state.Num[i] = num[i] / den[0];
            for (var i = 0; i < den.Length; i++) state.Den[i] = den[i] / den[0];
            state.Delay = new double[order];
        }

        /// <summary>Filters src into dst (sized to src) in direct form II transposed; the delay line carries on from the last call.</summary>
        public static void IirFilter(TVec src, TVec dst, ref TIirState state)
        {
            var b = state.Num;
            var a = state.Den;
            var z = state.Delay;
            var n = b.Length;
            var input = (double[])src.Values.Clone();
            dst.Size(input.Length);
            for (var k = 0; k < input.Length; k++)
            {
                var x = input[k];
                var y = b[0] * x + (n > 1 ? z[0] : 0);
                for (var i = 1; i < n - 1; i++)
                    z[i - 1] = b[i] * x + z[i] - a[i] * y;
                if (n > 1)
                    z[n - 2] = b[n - 1] * x - a[n - 1] * y;
                dst[k] = y;
            }
        }

        /// <summary>Releases the filter state.</summary>
        public static void IirFree(ref TIirState state)
        {
            state = default;
        }

        private static void Fill(TMtx target, Matrix<double> source)
        {
            target.Size(source.RowCount, source.ColumnCount);
            for (var i = 0; i < source.RowCount; i++)
                for (var j = 0; j < source.ColumnCount; j++)
                    target[i, j] = source[i, j];
        }
    }
}
