/*
 * Test load kinds: None, Single, Multiple or Dynamic, numbered 0 to 3.
 */
using System;

namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum TestLoadType
    {
        None,
        Single,
        Multiple,
        Dynamic,
        ExternalAndBodyWeight,
        Statistic,
        BothLegs,
        ConstantLoad,
        FormulaBasedLoad,
        NoDynamicLoad,
        ForceVelocity,
        OnlyEccentric,
        ConcentricAndEccentric,
        OnlyConcentric
    }
}
