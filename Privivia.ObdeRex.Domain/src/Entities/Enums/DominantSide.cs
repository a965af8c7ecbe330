/*
 * Dominant side, with None as the zero default, then Left and Right.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum DominantSide
    {
        None,
        Left,
        Right
    }

}
