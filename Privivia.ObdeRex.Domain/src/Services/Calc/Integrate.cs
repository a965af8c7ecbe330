/*
 * Derives acceleration, velocity, displacement and mass from a measured force with single-step
 * static formulas. Velocity(force, mass, time) chains through Acceleration, and Displacement takes
 * a velocity such as one returned by Velocity.
 */
namespace Privivia.ObdeRex.Domain.Services.Calc;

/// <summary>
/// 自動計算
/// </summary>
public class Integrate
{
    public Integrate()
    {
    }

    #region F = ma => a = (F - mg) / m
    /// <summary>
    /// 加速度 = (力 - 質量 * 重力加速度) / 質量     F - mg = ma
    /// </summary>
    /// <param name="force">力道</param>
    /// <param name="mass">質量</param>
    public static float Acceleration(float force, float mass)
    {
        if (mass == 0)
            mass = 1;
        // Removes the weight mg before dividing. Example: force 29.41995 with mass 2 gives
        // (29.41995 − 19.6133)/2 ≈ 4.903. A zero mass is treated as 1.
        return (force - mass * 9.80665f) / mass;
    }
    #endregion

    #region Velocity = Acceleration * Time
    /// <summary>
    /// 速度 = 加速度 * 時間 {v = a * t}
    /// </summary>
    /// <param name="mass">質量</param>
    public static float Velocity(float force, float mass, int time)
    {
        return Velocity(Acceleration(force, mass), time);
    }
    /// <summary>
    /// 速度 = 加速度 * 時間
    /// </summary>
    public static float Velocity(float acceleration, int time)
    {
        // Time is an int in whatever unit the caller uses, and no unit conversion happens here.
        return acceleration * time;
    }
    #endregion

    #region Displacement = Velocity * Time
    /// <summary>
    /// 位移 = 速度 * 時間
    /// </summary>
    public static float Displacement(float velocity, int time)
    {
        return velocity * time;
    }
    #endregion

    #region Mass = Force / Gravitational Acceleration
    /// <summary>
    /// 質量 = 重量 / 重力加速度
    /// </summary>
    public static float Mass(double force)
    {
        // Inverse of the weight term, so a force of 9.80665 gives 1.
        return (float)force / 9.80665f;
    }
    #endregion
}
