// Stand-in for MtxVec's TCplx (Dew.Math): a complex number with public Re and Im parts.
namespace Dew.Math
{
    public struct TCplx
    {
        public double Re;
        public double Im;

        public TCplx(double re, double im)
        {
            Re = re;
            Im = im;
        }
    }
}
