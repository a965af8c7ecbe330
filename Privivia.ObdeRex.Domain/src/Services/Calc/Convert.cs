/*
 * Scales force and weight values by constant float factors, and each pair of methods uses
 * reciprocal factors.
 */
namespace Privivia.ObdeRex.Domain.Services.Calc;

/// <summary>
/// 單位轉換
/// </summary>
public class Convert
{
    /// <summary>
    /// 牛頓 轉 公斤力
    /// </summary>
    public static float NewtonToKg(float newton)
    {
        // Equals dividing by 9.80665, the gravity constant used in Integrate.
        return newton * 0.1019716213f;
    }

    #region 公斤力 KgForce
    /// <summary>
    /// 公斤力 => 磅
    /// </summary>
    public static float KgToPound(float kg)
    {
        return kg * 2.2046225f;
    }
    /// <summary>
    /// 磅 => 公斤力
    /// </summary>
    public static float PoundToKg(float pound)
    {
        // Reciprocal of KgToPound's factor, so a round trip returns the input to within float
        // rounding.
        return pound * 0.45359236f;
    }
    /// <summary>
    /// 公斤力 => 英石
    /// </summary>
    public static float KgToStone(float kg)
    {
        return kg * 0.157473042f;
    }
    /// <summary>
    /// 英石 => 公斤力
    /// </summary>
    public static float StoneToKg(float stone)
    {
        return stone * 6.350293f;
    }

    #endregion
}
