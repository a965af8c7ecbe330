/*
 * Internal tags for numeric element types, Byte through UInt32, numbered 0 to 6 in declared order.
 */
using System;

namespace Privivia.ObdeRex.Domain.Entities.System.Collections.Generic
{
    internal enum DataType
    {
        Byte,
        Int16,
        Int32,
        Float,
        Double,
        UInt16,
        UInt32
    }
}
