/*
 * Names body sides, with Both as the zero default and Na last at 5.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum BodySide
    {
        Both,
        Left,
        Right,
        Upper,
        Lower,
        Na,
        Middle,
    }
}
