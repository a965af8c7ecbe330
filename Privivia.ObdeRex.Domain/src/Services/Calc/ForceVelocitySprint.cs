/*
 * Sprint force-velocity profile from the mono-exponential velocity model
 * v(t) = MaxV·(1 − e^(−t/Tau)), d(t) = MaxV·(t + Tau·e^(−t/Tau) − Tau). A laser or DynaSpeed run
 * gives time (ms) – distance and time (ms) – velocity points, and the model is fitted to the
 * velocity: ln(1 − v/MaxV) falls linearly with time, with slope −1/Tau and its zero at the start,
 * so the start (tOffset, TimeStampAtStart) is fitted too. Photocell splits give time (s) – distance
 * points measured from the start, and MaxV and Tau are fitted to the distances. The horizontal
 * force is body mass times the model acceleration plus air drag (0.5·ρ·Af·Cd·v², front area from
 * height and weight) plus or minus the DynaSpeed pulling force in resisted or assisted runs; power
 * is force times velocity. Without a body weight, force and power are per kg and drag is left
 * out. CalcError is set when there are too few usable points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Privivia.ObdeRex.Domain.Entities.Common;

namespace Privivia.ObdeRex.Domain.Services.Calc;

[Serializable]
public class ForceVelocitySprint : CalcBase
{
    private const double AirDensity = 1.204;
    private const double DragCoefficient = 0.9;
    private const double CurveStep = 0.01;

    public float MaxV { get; private set; }
    public float Tau { get; private set; }
    /// <summary> The fitted start in the time unit of the input points. </summary>
    public float tOffset { get; private set; }
    public float SSFactor { get; private set; }
    public float MaxForce { get; private set; }
    public float PeakPower { get; private set; }
    public float TimeToPeakPower { get; private set; }
    public float distV95 { get; private set; }
    public float timeV95 { get; private set; }

    public List<Point> VelForce { get; } = new();
    public List<Point> VelPow { get; } = new();
    public List<Point> VelDist { get; } = new();
    public List<Point> VelTime { get; } = new();
    public List<Point> PowTime { get; } = new();
    public List<Point> PowDist { get; } = new();

    private readonly double _mass = 1;
    private readonly double _drag;
    private readonly double _pullingForce;

    public ForceVelocitySprint(List<Point> timeDist, List<Point> timeVel)
        : this(timeDist, timeVel, 0f)
    {
    }

    public ForceVelocitySprint(List<Point> timeDist, List<Point> timeVel, float maxVel)
        : this(timeDist, timeVel, maxVel, 0f, 0f)
    {
    }

    public ForceVelocitySprint(List<Point> timeDist, List<Point> timeVel, float maxVel, float bodyWeight, float height)
    {
        (_mass, _drag) = Body(bodyWeight, height);
        FitVelocity(timeDist, timeVel, maxVel);
    }

    public ForceVelocitySprint(List<Point> timeDist, List<Point> timeVel, float bodyWeight, float height,
        double pullingForce, TestConditionCode condition)
    {
        (_mass, _drag) = Body(bodyWeight, height);
        _pullingForce = condition == TestConditionCode.Res ? pullingForce
            : condition == TestConditionCode.Ovr ? -pullingForce : 0;
        FitVelocity(timeDist, timeVel, 0f);
    }

    public ForceVelocitySprint(List<Point> timeDist, float totalDistance)
        : this(timeDist, totalDistance, 0f, 0f)
    {
    }

    public ForceVelocitySprint(List<Point> timeDist, float totalDistance, float bodyWeight, float height)
    {
        (_mass, _drag) = Body(bodyWeight, height);
        FitSplits(timeDist, totalDistance);
    }

    private static (double mass, double drag) Body(float bodyWeight, float height)
    {
        if (bodyWeight <= 0)
            return (1, 0);
        // Height is taken in cm when above 3.
        var h = height > 3 ? height / 100.0 : height;
        var frontArea = 0.2025 * Math.Pow(h, 0.725) * Math.Pow(bodyWeight, 0.425) * 0.266;
        return (bodyWeight, 0.5 * AirDensity * frontArea * DragCoefficient);
    }

    private void FitVelocity(List<Point> timeDist, List<Point> timeVel, float maxVel)
    {
        var points = (timeVel ?? new List<Point>()).Where(p => !double.IsNaN(p.Y)).ToList();
        if (points.Count < 3)
        {
            Fail("Too few velocity points for the force-velocity model");
            return;
        }

        var vMax = maxVel > 0 ? maxVel : points.Max(p => p.Y);
        var used = points.Where(p => p.Y > 0.1 * vMax && p.Y < 0.95 * vMax).ToList();
        if (used.Count < 2 || vMax <= 0)
        {
            Fail("Too few velocity points for the force-velocity model");
            return;
        }

        // ln(1 − v/MaxV) = −(t − t0)/Tau, a straight line in t.
        var line = CurveFit.BestFit(used.Select(p => new Point(p.X, Math.Log(1 - p.Y / vMax))).ToList());
        if (!(line[1] < 0))
        {
            Fail("Velocity does not rise towards its maximum");
            return;
        }

        var tau = -1 / line[1];
        var t0 = line[0] * tau;
        // Time in ms when the points span more than 100 units.
        var scale = points.Last().X - points.First().X > 100 ? 1000.0 : 1.0;
        MaxV = (float)vMax;
        Tau = (float)(tau / scale);
        tOffset = (float)t0;
        TimeStampAtStart = (int)Math.Round(t0);
        BuildCurves((points.Last().X - t0) / scale, double.MaxValue);
    }

    private void FitSplits(List<Point> timeDist, float totalDistance)
    {
        var points = (timeDist ?? new List<Point>()).Where(p => p.X > 0).ToList();
        if (points.Count < 2)
        {
            Fail("Too few split times for the force-velocity model");
            return;
        }

        // For each Tau the best MaxV is linear least squares; the Tau with the least error wins.
        double bestError = double.MaxValue, bestTau = 0, bestV = 0;
        for (var tau = 0.2; tau <= 4.0; tau += 0.001)
        {
            double sgd = 0, sgg = 0;
            foreach (var p in points)
            {
                var g = p.X + tau * Math.Exp(-p.X / tau) - tau;
                sgd += g * p.Y;
                sgg += g * g;
            }

            var v = sgd / sgg;
            var error = points.Sum(p => Math.Pow(p.Y - v * (p.X + tau * Math.Exp(-p.X / tau) - tau), 2));
            if (error < bestError)
            {
                bestError = error;
                bestTau = tau;
                bestV = v;
            }
        }

        if (bestV <= 0)
        {
            Fail("Split times give no rising velocity");
            return;
        }

        MaxV = (float)bestV;
        Tau = (float)bestTau;
        BuildCurves(points.Max(p => p.X), totalDistance > 0 ? totalDistance : double.MaxValue);
    }

    private void BuildCurves(double endTime, double endDistance)
    {
        double v0 = MaxV, tau = Tau;
        var curve = new List<(double t, double v, double d, double f, double p)>();
        for (var t = 0.0; t <= endTime + 1e-9; t += CurveStep)
        {
            var e = Math.Exp(-t / tau);
            var v = v0 * (1 - e);
            var d = v0 * (t + tau * e - tau);
            if (d > endDistance)
                break;
            var f = _mass * v0 / tau * e + _drag * v * v + _pullingForce;
            curve.Add((t, v, d, f, f * v));
        }

        foreach (var c in curve)
        {
            VelForce.Add(new Point(c.v, c.f));
            VelPow.Add(new Point(c.v, c.p));
            VelDist.Add(new Point(c.v, c.d));
            VelTime.Add(new Point(c.v, c.t));
            PowTime.Add(new Point(c.p, c.t));
            PowDist.Add(new Point(c.p, c.d));
        }

        // The linear force-velocity relation through the curve gives F0 and the theoretical V0.
        var fv = curve.Count >= 2 ? CurveFit.BestFit(VelForce) : new double[] { _mass * v0 / tau, 0 };
        MaxForce = (float)fv[0];
        var theoreticalV0 = fv[1] < 0 ? -fv[0] / fv[1] : v0;
        SSFactor = (float)(fv[0] / _mass / theoreticalV0);

        if (curve.Any())
        {
            var peak = curve.OrderByDescending(c => c.p).First();
            PeakPower = (float)peak.p;
            TimeToPeakPower = (float)peak.t;
        }

        timeV95 = (float)(tau * Math.Log(20));
        distV95 = (float)(v0 * (timeV95 + tau * Math.Exp(-timeV95 / tau) - tau));
        PeakVelocity = curve.Any() ? (float)curve.Max(c => c.v) : 0f;
        DistanceToPeakvelocity = distV95;
        TimeToPeakvelocity = timeV95;
        PeakForcePrKgBw = (float)(MaxForce / _mass);
        PeakPowerPrKgBw = (float)(PeakPower / _mass);
    }

    private void Fail(string message)
    {
        _calcError = true;
        ErrorMessage = message;
    }
}
