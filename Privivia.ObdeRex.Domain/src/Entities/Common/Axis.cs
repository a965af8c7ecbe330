/*
 * Names the three coordinate axes X, Y and Z, numbered 0 to 2.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum Axis
    {
        X,
        Y,
        Z
    }
}
