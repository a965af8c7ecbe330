// Stand-in for DSP Master's IIRFilters (Dew.Signal.Units): Butterworth design as a transfer function.
using System;
using System.Linq;
using Dew.Math;
using Complex = System.Numerics.Complex;

namespace Dew.Signal.Units
{
    public static class IIRFilters
    {
        /// <summary>
        /// Digital Butterworth low-pass of the given order (as MATLAB's butter): cutoff[0] is the
        /// cutoff relative to the Nyquist frequency. The analog prototype's poles are scaled to
        /// the prewarped cutoff and mapped by the bilinear transform; num and den get the
        /// transfer function's coefficients, highest power first. Callers design digital filters
        /// (analog false); the transform only names the design path.
        /// </summary>
        public static void ButterFilter(int order, double[] cutoff, TFilterType filterType, bool analog, TVec num, TVec den,
            TIirFrequencyTransform transform)
        {
            if (analog)
                throw new NotSupportedException("Only digital Butterworth designs are provided.");
            const double fs2 = 4.0; // bilinear transform at fs = 2 (frequencies relative to Nyquist)
            var warped = fs2 * System.Math.Tan(System.Math.PI * cutoff[0] / 2);
            var poles = Enumerable.Range(0, order)
                .Select(k => Complex.Exp(new Complex(0, System.Math.PI * (2 * k + order + 1) / (2 * order))) * warped)
                .ToArray();
            var gain = System.Math.Pow(warped, order);
            var digitalPoles = poles.Select(p => (fs2 + p) / (fs2 - p)).ToArray();
            gain *= (1 / poles.Aggregate(Complex.One, (acc, p) => acc * (fs2 - p))).Real;

            var b = Poly(Enumerable.Repeat(new Complex(-1, 0), order).ToArray());
            var a = Poly(digitalPoles);
            num.Size(order + 1);
            den.Size(order + 1);
            for (var i = 0; i <= order; i++)
            {
                num[i] = gain * b[i].Real;
                den[i] = a[i].Real;
            }
        }

        /// <summary>Coefficients (highest power first) of the monic polynomial with the given roots.</summary>
        private static Complex[] Poly(Complex[] roots)
        {
            var c = new Complex[roots.Length + 1];
            c[0] = Complex.One;
            for (var k = 0; k < roots.Length; k++)
                for (var i = k + 1; i >= 1; i--)
                    c[i] -= roots[k] * c[i - 1];
            return c;
        }
    }
}
