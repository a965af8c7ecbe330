// Stand-in for MtxVec's Vector (Dew.Math): a TVec built with a length or from a float/double array (copied).
using System;

namespace Dew.Math
{
    public class Vector : TVec
    {
        public Vector(int length)
        {
            Size(length);
        }

        public Vector(double[] values)
        {
            Size(values.Length);
            Array.Copy(values, Values, values.Length);
        }

        public static implicit operator Vector(double[] values) => new Vector(values);

        public static implicit operator Vector(float[] values) => new Vector(Array.ConvertAll(values, v => (double)v));
    }
}
