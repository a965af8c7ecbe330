/*
 * A two-member choice for jump graphs, Single or Dual; Single is the default value.
 */
using System;

namespace Privivia.ObdeRex.Reports.Enums;

public enum JumpGraphType
{
    Single,
    Dual
}
