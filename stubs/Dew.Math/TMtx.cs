// Stand-in for MtxVec's TMtx (Dew.Math): a real matrix stored row by row.
using System;

namespace Dew.Math
{
    public class TMtx
    {
        public int Rows { get; private set; }

        public int Cols { get; private set; }

        /// <summary>Elements row by row: [row * Cols + col].</summary>
        public double[] Values { get; private set; } = Array.Empty<double>();

        public double this[int row, int col]
        {
            get => Values[row * Cols + col];
            set => Values[row * Cols + col] = value;
        }

        /// <summary>Sizes the matrix to rows x cols (zeros).</summary>
        public void Size(int rows, int cols)
        {
            Rows = rows;
            Cols = cols;
            Values = new double[rows * cols];
        }
    }
}
