/*
 * The left-leg twin of GaitPhaseRight: the same calls into the native gait-phase library, loaded
 * from Gph_Left.dll.
 */
using System;

namespace Privivia.ObdeRex.Domain.Services.Calc;

[Serializable]
public class GaitPhaseLeft : GaitPhaseRight {
    protected override string LibraryName => "Gph_Left.dll";
}
