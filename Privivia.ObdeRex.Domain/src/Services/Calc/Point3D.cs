/*
 * Holds three immutable float coordinates.
 */
namespace Privivia.ObdeRex.Domain.Services.Calc;

public struct Point3D(float x, float y, float z)
{
    public readonly float X = x;
    public readonly float Y = y;
    public readonly float Z = z;
}
