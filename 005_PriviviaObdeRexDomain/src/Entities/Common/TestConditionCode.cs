/*
 * Lists test condition codes, numbered from None = 0 in declaration order.
 */
using System;

namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum TestConditionCode
    {
        None,
        Con,
        Ecc,
        End,
        Rc1,
        Rc2,
        Rc3,
        Tc1,
        Tc2,
        Tc3,
        Tc4,
        Wc1,
        Wc2,
        Wc3,
        Wc4,
        Wc5,
        Sj,
        Cmj,
        Lj,
        Dj,
        Rj,
        H,
        Pvm,
        Rdt,
        Iso,
        Trh,
        Lps,
        Sst,
        Jmm,
        Shs,
        Mdt,
        /// <summary>
        /// By counting, Mdt is 30, so setting Tma to 32 leaves no member at 31. The members after
        /// Tma continue from 33 up to Ct at 48.
        /// </summary>
        Tma = 32,
        Gpw,
        Fa,
        Pso,
        Psc,
        Lfv,
        Dpl,
        Rus,
        /// <summary>
        /// Rbas and Obas are marked Obsolete but stay in place, so Res remains 41 and Ovr remains
        /// 43.
        /// </summary>
        [Obsolete]
        Rbas,
        Res,
        [Obsolete]
        Obas,
        Ovr,
        Gfm,
        Ada,
        A180,
        Cod,
        Ct,
    }
}
