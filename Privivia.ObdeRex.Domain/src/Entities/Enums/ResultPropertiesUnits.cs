/*
 * Lists the units in which results are shown, each carrying its printed symbol through
 * DescriptionAttribute. Numbering is implicit, starting with MperSec = 0, so member order fixes
 * every value. Some symbols are shared by two members, so the symbol text alone does not identify
 * a unit.
 */
using System.ComponentModel;

namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum ResultPropertiesUnits
{
    [Description("m/s")] MperSec,
    [Description("s")] Sec,
    [Description("m")] Meter,
    [Description("N/kg")] NperKg,
    [Description("W/kg")] WperKg,
    [Description("kg")] Kg,
    [Description("cm")] cm,
    [Description("ms")] ms,
    [Description("kN/m")] kNperMeter,
    [Description("kN/s")] kNperSec,
    [Description("%")] percent,
    [Description("% of BW")] percentBw,
    [Description("Steps/s")] stepsperSec,
    [Description("deg")] deg,
    [Description("N")] N,
    /// <summary>
    /// percentPerSec (15) and PercenPerSec (22) both print '%/s', so choose between them by member,
    /// not by text.
    /// </summary>
    [Description("%/s")] percentPerSec,
    [Description("W")] W,
    [Description("m/s²")] MperSecSqr,
    [Description("J")] Joule,
    [Description("Hz")] Hertz,
    [Description("W/s")] WperSec,
    [Description("W/rep")] WperRep,
    [Description("%/s")] PercenPerSec,
    [Description("%/rep")] PercenPerRep,
    [Description("jumps/s")] JumpsPerSec,
    [Description("N+s")] NSec,
    [Description("Mph")] MiperH,
    [Description("yd")] Yard,
    [Description("J/kg")] JoulePerKg,
    [Description("reps/s")] repsperSec,
    [Description("steps/min")] StepsPerMin,
    [Description("Steps")] steps,
    [Description("% of GCT")] percentGCT,
    [Description("mm")] mm,
    [Description("mm²")] mmSqr,
    [Description("mm/s")] mmPerSec,
    [Description("W/kg bw")] WperKgBw,
    [Description("kg/kg bw")] KgperKgBw,
    [Description("Ns/kg")] NSecPerKg,
    [Description("contacts/s")] contsPerSec,
}
