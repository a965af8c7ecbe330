/*
 * Combinable position flags, each a distinct power of two, so Bottom | Left gives 9 and Unassigned
 * is 0.
 */
using System;

namespace Privivia.ObdeRex.Domain.Entities.Common
{
    [Flags]
    public enum Position
    {
        Unassigned = 0,
        Bottom = 1,
        BottomLeft = 2,
        BottomRight = 4,
        Left = 8,
        Right = 16,
        Top = 32,
        TopLeft = 64,
        TopRight = 128
    }
}
