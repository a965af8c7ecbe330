/*
 * Cubic spline through the given points, evaluated at new x positions. A NaN end slope leaves that
 * end natural (zero second derivative); a number clamps the first derivative there. The fitting
 * itself is MathNet's.
 */
using System;
using System.Linq;
using MathNet.Numerics.Interpolation;

namespace Privivia.ObdeRex.Domain.Services.Calc
{
    public class CubicSpline
    {
        public float[] FitAndEval(float[] x, float[] y, float[] xs, float startSlope = float.NaN, float endSlope = float.NaN, bool debug = false)
        {
            var xd = x.Select(v => (double)v).ToArray();
            var yd = y.Select(v => (double)v).ToArray();
            var spline = MathNet.Numerics.Interpolation.CubicSpline.InterpolateBoundaries(xd, yd,
                float.IsNaN(startSlope) ? SplineBoundaryCondition.SecondDerivative : SplineBoundaryCondition.FirstDerivative,
                float.IsNaN(startSlope) ? 0 : startSlope,
                float.IsNaN(endSlope) ? SplineBoundaryCondition.SecondDerivative : SplineBoundaryCondition.FirstDerivative,
                float.IsNaN(endSlope) ? 0 : endSlope);
            if (debug)
                Console.WriteLine($"CubicSpline: {x.Length} points fitted, {xs.Length} evaluated");
            return xs.Select(v => (float)spline.Interpolate(v)).ToArray();
        }
    }
}
