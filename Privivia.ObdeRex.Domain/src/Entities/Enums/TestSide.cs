/*
 * Sides a test can target, covering left/right, top/bottom, both and all; Both is 0 and so is the
 * default.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum TestSide
    {
        Both,
        Left,
        Right,
        Top,
        Bottom,
        All,
        NoValue,
        Empty,
        Unknown,
        LeftOverRight,
        Center,
        UNDEFINED,
        Difference,
        LeftMarker,
        RightMarker,
        TopMarker,
        BottomMarker,
        None,
        NotSet
    }

}
