// Stand-in for MtxVec's Matrix (Dew.Math): a TMtx built with its size.
namespace Dew.Math
{
    public class Matrix : TMtx
    {
        public Matrix(int rows, int cols)
        {
            Size(rows, cols);
        }
    }
}
