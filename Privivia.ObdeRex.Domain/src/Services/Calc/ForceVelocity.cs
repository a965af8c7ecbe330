/*
 * Force-velocity and load-velocity fits of strength lifts. Points carry mean velocity in X and
 * mean force (N) or load (kg) in Y. A fit is the quadratic of CurveFit.LeastSquare, [c0, c1, c2,
 * correlation]; with fewer than three points it is the straight line of CurveFit.BestFit. The
 * velocity where the fitted force reaches zero bounds the curves, and power is force times
 * velocity. ForceVelocityObj bundles these calls for one profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Privivia.ObdeRex.Domain.Services.Calc;

public static class ForceVelocity
{
    private const int CurvePoints = 50;

    /// <summary>
    /// Returns the velocity at which the fitted force reaches zero; maxY is the fitted force at
    /// zero velocity.
    /// </summary>
    public static double CalculateCoeffsF(List<Point> points, out double[] coeffs, out double maxY)
    {
        coeffs = Fit(points);
        maxY = coeffs[0];
        return ZeroCrossing(coeffs);
    }

    public static void CalculateCoeffsL(List<Point> points, out double[] coeffs)
    {
        coeffs = Fit(points);
    }

    /// <summary> The fitted force from zero velocity to v0. </summary>
    public static List<Point> CalculatePoints(double[] coeffs, double v0)
    {
        var points = new List<Point>();
        for (var i = 0; i <= CurvePoints; i++)
        {
            var v = v0 * i / CurvePoints;
            points.Add(new Point(v, Value(coeffs, v)));
        }
        return points;
    }

    /// <summary> The power (force times velocity) of the fitted force from zero velocity to v0. </summary>
    public static List<Point> CalculatePointsP(double[] coeffs, double v0)
    {
        var points = new List<Point>();
        for (var i = 0; i <= CurvePoints; i++)
        {
            var v = v0 * i / CurvePoints;
            points.Add(new Point(v, Value(coeffs, v) * v));
        }
        return points;
    }

    /// <summary>
    /// Finds the velocity of maximum power on the force fit and reads the load fit there
    /// (loadAtMaxPowerTot) and at zero velocity (oneRmTot, the estimated one-repetition maximum).
    /// The external loads leave out the share of body weight the lift moves (percentage of
    /// weight).
    /// </summary>
    public static void OneRepMax(double[] fCoeffs, double[] lCoeffs, double v0,
        out double loadAtMaxPowerExt, out double loadAtMaxPowerTot, float weight, int percentage,
        out double oneRmTot, out double oneRmExt, out double maxPower)
    {
        var bodyLoad = weight * percentage / 100.0;
        maxPower = 0;
        var vAtMaxPower = 0.0;
        foreach (var p in CalculatePointsP(fCoeffs, v0))
        {
            if (p.Y > maxPower)
            {
                maxPower = p.Y;
                vAtMaxPower = p.X;
            }
        }

        loadAtMaxPowerTot = Value(lCoeffs, vAtMaxPower);
        loadAtMaxPowerExt = loadAtMaxPowerTot - bodyLoad;
        oneRmTot = Value(lCoeffs, 0);
        oneRmExt = oneRmTot - bodyLoad;
    }

    private static double[] Fit(List<Point> points)
    {
        if (points.Count >= 3)
        {
            var coeffs = CurveFit.LeastSquare(points);
            if (coeffs != null)
                return coeffs;
        }

        var line = CurveFit.BestFit(points);
        return new[] { line[0], line[1], 0.0, 1.0 };
    }

    private static double Value(double[] coeffs, double v) => coeffs[0] + coeffs[1] * v + coeffs[2] * v * v;

    private static double ZeroCrossing(double[] c)
    {
        if (c[2] == 0)
            return -c[0] / c[1];

        // The positive root nearest zero velocity, where the falling force meets zero; the roots
        // are taken in the cancellation-free form, so a nearly straight fit keeps its accuracy.
        var d = Math.Sqrt(c[1] * c[1] - 4 * c[2] * c[0]);
        var q = -0.5 * (c[1] + Math.Sign(c[1]) * d);
        var roots = new[] { q / c[2], c[0] / q }.Where(r => r > 0).ToList();
        return roots.Any() ? roots.Min() : Math.Max(q / c[2], c[0] / q);
    }
}
