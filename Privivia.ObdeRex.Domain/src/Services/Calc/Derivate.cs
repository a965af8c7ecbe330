/*
 * Computes force from mass and acceleration as m·g + m·a, using standard gravity.
 */
namespace Privivia.ObdeRex.Domain.Services.Calc;

public static class Derivate
{
    #region Force = Mass * Gravitational Acceleration + Mass * Acceleration
    /// <summary>
    /// 力 = 質量 * 重力加速度 + 質量 * 加速度
    /// </summary>
    public static double Force(double mass, double acceleration = 0.0)
    {
        // A zero mass is treated as 1.
        if (mass == 0)
            mass = 1;
        return mass * 9.80665f + mass * acceleration;
    }
    #endregion
}
