// Stand-in for MtxVec's TVec (Dew.Math): a real or complex vector, with the copy, FFT and array conversions the callers use.
using System;
using System.Linq;
using MathNet.Numerics.IntegralTransforms;
using Complex = System.Numerics.Complex;

namespace Dew.Math
{
    public class TVec
    {
        /// <summary>Real elements (when not Complex); the array is handed out by the double[] conversion, so writes to it land here.</summary>
        public double[] Values { get; private set; } = Array.Empty<double>();

        /// <summary>Complex elements (when Complex).</summary>
        public TCplx[] CValues { get; private set; } = Array.Empty<TCplx>();

        public bool Complex { get; private set; }

        public int Length => Complex ? CValues.Length : Values.Length;

        public double this[int index]
        {
            get => Values[index];
            set => Values[index] = value;
        }

        /// <summary>Sizes the vector as real with length elements (zeros).</summary>
        public void Size(int length)
        {
            Complex = false;
            Values = new double[length];
            CValues = Array.Empty<TCplx>();
        }

        /// <summary>Copies length, complexity and elements of src.</summary>
        public TVec Copy(TVec src)
        {
            Complex = src.Complex;
            Values = (double[])src.Values.Clone();
            CValues = (TCplx[])src.CValues.Clone();
            return this;
        }

        /// <summary>
        /// Forward FFT of src into this vector (complex result, no scaling). For a real src of
        /// length n the result holds n/2+1 elements, or all n (the conjugate symmetric half added)
        /// when conjugateExtend is true.
        /// </summary>
        public TVec FFT(TVec src, bool conjugateExtend = false)
        {
            var samples = src.Complex
                ? src.CValues.Select(c => new Complex(c.Re, c.Im)).ToArray()
                : src.Values.Select(v => new Complex(v, 0)).ToArray();
            Fourier.Forward(samples, FourierOptions.Matlab);
            var count = src.Complex || conjugateExtend ? samples.Length : samples.Length / 2 + 1;
            Complex = true;
            Values = Array.Empty<double>();
            CValues = samples.Take(count).Select(c => new TCplx(c.Real, c.Imaginary)).ToArray();
            return this;
        }

        public static implicit operator TVec(double[] values) => new Vector(values);

        public static implicit operator double[](TVec vector) => vector.Values;

        public static explicit operator Span<double>(TVec vector) => vector.Values;
    }
}
