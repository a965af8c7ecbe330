/*
 * Builds a fixed catalogue of header entries once, when the type is first used, and answers
 * lookups against it by a test condition code and a result property name. GetHeader scans the
 * catalogue in list order, takes the first entry whose Conditions contain the code and whose
 * Abbreviation matches, and works on a shallow copy so the catalogue entry itself is never
 * changed. The copy can then go through two independent passes. Each pass creates a WPF
 * IValueConverter by reflection, calls it with the value 0 and a pipe-separated parameter string,
 * and treats the returned string as unit text. The first pass stores that text in HeaderUnit and
 * the second appends it to HeaderText. An optional integer override, appended to either parameter
 * string, lets the caller steer both passes.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Data;

namespace Privivia.ObdeRex.Domain.Entities.Reports
{
    /// <summary>
    /// One header entry pairs a set of condition codes with a single result property name, display
    /// text and the settings that drive unit lookup. All setters are private or private init, so
    /// entries can only be built inside this class. The object initializers in Headers rely on that
    /// access. The only members GetHeader changes after construction are HeaderUnit and HeaderText,
    /// and it changes them only on a copy.
    /// </summary>
    public class ReportElementHeader
    {
        /// <summary>
        /// Codes this entry answers for. GetHeader tests membership with Any, so one entry can
        /// serve many codes, for example the Time entry covers fourteen. A code that appears here
        /// for an Abbreviation that an earlier entry already claims for the same code is never
        /// reached, because the first match wins. GetHeader's copy shares this same list instance
        /// with the catalogue entry.
        /// </summary>
        public List<TestConditionCode> Conditions { get; private set; } = [];

        /// <summary>
        /// Second half of the lookup key, compared by equality against the abbreviation argument.
        /// The same name appears in many entries whose Conditions differ. pP, for instance, is
        /// "Peak power" for Res, Ovr and Lfv but "Power" for Dj, so the condition code is what
        /// decides between them.
        /// </summary>
        public ResultPropertiesNames Abbreviation { get; private init; }

        /// <summary>
        /// Display text as stored in the catalogue. On the copy that GetHeader returns, this text
        /// may have unit text appended directly after it when AddUnitToText is set. Because only
        /// the copy changes, the catalogue text stays the same across any number of lookups.
        /// </summary>
        public string HeaderText { get; private set; } = string.Empty;

        /// <summary>
        /// Empty in every catalogue entry, since no initializer sets it and the only assignment is
        /// made on GetHeader's copy. It becomes non-empty only when the first converter pass runs
        /// and returns a non-empty string. Callers should therefore expect an empty unit for every
        /// entry that is not convertible.
        /// </summary>
        public string HeaderUnit { get; private set; } = string.Empty;

        /// <summary>
        /// Extra texts for an entry. Only the Sst entry for V sets it, to a single item. GetHeader
        /// does not read or change it, and the copy it returns shares the same array instance as
        /// the catalogue entry.
        /// </summary>
        public string[] HeaderTextAlternatives { get; private set; } = [];

        /// <summary>
        /// Gate for the first converter pass, which fills HeaderUnit. The pass also needs
        /// UnitConverterType to be set and to implement IValueConverter. Every catalogue entry that
        /// sets this flag to true also names a converter type and an "onlyunits" parameter string.
        /// This flag is separate from AddUnitToText, which drives the second pass.
        /// </summary>
        public bool IsConvertible { get; private init; }

        /// <summary>
        /// Converter type for the HeaderUnit pass. GetHeader uses it only if it implements
        /// IValueConverter and has a public parameterless constructor. If either is missing, the
        /// pass is skipped without an error and HeaderUnit stays empty.
        /// </summary>
        public Type? UnitConverterType { get; private init; }

        /// <summary>
        /// Base parameter string for the HeaderUnit pass, passed to the converter as its parameter.
        /// It is pipe-separated, and some entries hold two parts, as in
        /// "onlyunits|unitsconvertion*bigtosmall". GetHeader appends an extra part to a local copy,
        /// so this stored value is never extended.
        /// </summary>
        public string UnitConverterParameters { get; private init; } = string.Empty;

        /// <summary>
        /// Converter type for the second pass, which appends unit text to HeaderText. It is checked
        /// the same way as UnitConverterType: it must implement IValueConverter and have a public
        /// parameterless constructor, or the pass is skipped.
        /// </summary>
        public Type? HeaderUnitConverterType { get; private init; }

        /// <summary>
        /// Base parameter string for the HeaderText pass. In every shown entry it is "onlyunits".
        /// As with the first pass, GetHeader may append an ownsom part to a local copy before the
        /// call, leaving this stored value unchanged.
        /// </summary>
        public string HeaderUnitConverterParameters { get; private init; } = string.Empty;

        /// <summary>
        /// Gate for the second pass, together with HeaderUnitConverterType. It works independently
        /// of IsConvertible. tFly10 and tFly30 set only this flag, so they get unit text in
        /// HeaderText but an empty HeaderUnit. dFly10 sets both flags, so both its HeaderUnit and
        /// its HeaderText gain unit text.
        /// </summary>
        public bool AddUnitToText { get; private init; }

        /// <summary>
        /// Consulted only in the HeaderText pass, and only when the caller passes no override
        /// (overrideSom of -1 or lower). In that case it appends the Meters member of
        /// SystemOfMeasurement as the ownsom part. Only the tFly30 entry sets it, and the
        /// HeaderUnit pass ignores it entirely.
        /// </summary>
        public bool AddMetricUnitToText { get; private set; }

        /// <summary>
        /// Set only on the Jmm angle entries. GetHeader copies it unchanged and does not consult
        /// it, so any effect it has depends on the code that reads the returned header.
        /// </summary>
        public bool NoUnitInFinalResult { get; private set; }

        /// <summary>
        /// Static catalogue, built once during type initialization, with every access returning the
        /// same List instance. List order matters, because GetHeader returns the first entry that
        /// matches both key parts. Inserting an entry above an existing one with an overlapping
        /// condition and the same Abbreviation changes what lookups return for that code. Each
        /// condition code and abbreviation pair should resolve to the intended entry by its
        /// position in this list.
        /// </summary>
        public static List<ReportElementHeader> Headers { get; } =
        [
            new()
            {
                // Each entry sets its Conditions, its Abbreviation and its HeaderText, and
                // optionally converter settings for one or both passes. Tracing GetHeader(Res,
                // pV): this first entry contains Res and matches pV, so it is returned. Its
                // IsConvertible flag and its VelocityConverter with "onlyunits" then drive the
                // HeaderUnit pass. GetHeader(Rus, pV) skips this entry, because Rus is not in its
                // Conditions, and reaches the second entry, which has no converter, so HeaderUnit
                // stays empty.
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv
                ],
                Abbreviation = ResultPropertiesNames.pV,
                HeaderText = "Peak velocity",
                IsConvertible = true,
                UnitConverterType = typeof(VelocityConverter),
                UnitConverterParameters = "onlyunits"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus
                ],
                Abbreviation = ResultPropertiesNames.pV,
                HeaderText = "Peak velocity"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Cod
                ],
                Abbreviation = ResultPropertiesNames.pV,
                HeaderText = "pV",
                IsConvertible = true,
                UnitConverterType = typeof(VelocityConverter),
                UnitConverterParameters = "onlyunits"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Ada
                ],
                Abbreviation = ResultPropertiesNames.pV,
                HeaderText = "pV"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Cod
                ],
                Abbreviation = ResultPropertiesNames.dTS,
                HeaderText = "DTS",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Ada
                ],
                Abbreviation = ResultPropertiesNames.dTS,
                HeaderText = "DTS"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Cod,
                    TestConditionCode.Ada
                ],
                Abbreviation = ResultPropertiesNames.eLoad,
                HeaderText = "Ext. load"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Cod,
                    TestConditionCode.Ada
                ],
                Abbreviation = ResultPropertiesNames.ABI,
                HeaderText = "HBP/HAP"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Cod,
                    TestConditionCode.Ada
                ],
                Abbreviation = ResultPropertiesNames.DecRatio,
                HeaderText = "ED/LD"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Cod,
                    TestConditionCode.Ada
                ],
                Abbreviation = ResultPropertiesNames.DecAccRatio,
                HeaderText = "D/A"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Cod,
                    TestConditionCode.Ada
                ],
                Abbreviation = ResultPropertiesNames.tTS,
                HeaderText = "TTS"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Cod
                ],
                Abbreviation = ResultPropertiesNames.Num,
                HeaderText = "No."
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv
                ],
                Abbreviation = ResultPropertiesNames.tpV,
                HeaderText = "Time to peak velocity"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv
                ],
                Abbreviation = ResultPropertiesNames.dpV,
                HeaderText = "Distance to peak velocity",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus
                ],
                Abbreviation = ResultPropertiesNames.dpV,
                HeaderText = "Distance to peak velocity"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv
                ],
                Abbreviation = ResultPropertiesNames.Avg_AP,
                HeaderText = "Average power"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv
                ],
                Abbreviation = ResultPropertiesNames.AF,
                HeaderText = "Average force"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv
                ],
                Abbreviation = ResultPropertiesNames.pF,
                HeaderText = "Peak force"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv
                ],
                Abbreviation = ResultPropertiesNames.pP,
                HeaderText = "Peak power"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.fvpF,
                HeaderText = "Peak force"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.fvpP,
                HeaderText = "Peak power"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.SSF,
                HeaderText = "Strength speed factor"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv
                ],
                Abbreviation = ResultPropertiesNames.tFly10,
                HeaderText = "tFly 10",
                AddUnitToText = true,
                HeaderUnitConverterType = typeof(DistanceConverter),
                HeaderUnitConverterParameters = "onlyunits"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv
                ],
                Abbreviation = ResultPropertiesNames.dFly10,
                HeaderText = "dFly 10",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits",
                AddUnitToText = true,
                HeaderUnitConverterType = typeof(DistanceConverter),
                HeaderUnitConverterParameters = "onlyunits"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv
                ],
                Abbreviation = ResultPropertiesNames.tFly30,
                HeaderText = "tFly 30",
                AddUnitToText = true,
                AddMetricUnitToText = true,
                HeaderUnitConverterType = typeof(DistanceConverter),
                HeaderUnitConverterParameters = "onlyunits"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.sl,
                HeaderText = "Step length",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits|unitsconvertion*bigtosmall"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus
                ],
                Abbreviation = ResultPropertiesNames.sl,
                HeaderText = "Step length"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Rus,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.sf,
                HeaderText = "Step frequency"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.Avg_sl,
                HeaderText = "Step length",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits|unitsconvertion*bigtosmall"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus
                ],
                Abbreviation = ResultPropertiesNames.Avg_sl,
                HeaderText = "Step length"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Rus,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.Avg_sf,
                HeaderText = "Step frequency"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.d,
                HeaderText = "Distance",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus,
                    TestConditionCode.Shs,
                    TestConditionCode.Lps,
                    TestConditionCode.A180
                ],
                Abbreviation = ResultPropertiesNames.d,
                HeaderText = "Distance"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Rus,
                    TestConditionCode.Sst,
                    TestConditionCode.Shs,
                    TestConditionCode.Cmj,
                    TestConditionCode.Sj,
                    TestConditionCode.Dj,
                    TestConditionCode.Lj,
                    TestConditionCode.Iso,
                    TestConditionCode.Trh,
                    TestConditionCode.A180,
                    TestConditionCode.Lps
                ],
                Abbreviation = ResultPropertiesNames.t,
                HeaderText = "Time"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv
                ],
                Abbreviation = ResultPropertiesNames.V,
                HeaderText = "Velocity",
                IsConvertible = true,
                UnitConverterType = typeof(VelocityConverter),
                UnitConverterParameters = "onlyunits"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.V,
                HeaderText = "Average velocity",
                HeaderTextAlternatives = ["Velocity"],
                IsConvertible = true,
                UnitConverterType = typeof(VelocityConverter),
                UnitConverterParameters = "onlyunits"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus
                ],
                Abbreviation = ResultPropertiesNames.V,
                HeaderText = "Velocity"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Rus,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.tc,
                HeaderText = "Contact time"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Rus,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.tf,
                HeaderText = "Flight time"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Rus,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.Avg_tc,
                HeaderText = "Contact time"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Rus,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.Avg_tf,
                HeaderText = "Flight time"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Rus,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.AngVelC,
                HeaderText = "Angular velocity @ contact"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Rus,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.AngVelR,
                HeaderText = "Angular velocity @ release"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Rus,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.Avg_AngVelC,
                HeaderText = "Angular velocity @ contact"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Rus,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.Avg_AngVelR,
                HeaderText = "Angular velocity @ release"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.cl,
                HeaderText = "Contact length",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits|unitsconvertion*bigtosmall"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus
                ],
                Abbreviation = ResultPropertiesNames.cl,
                HeaderText = "Contact length"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.fl,
                HeaderText = "Flight length",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits|unitsconvertion*bigtosmall"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus
                ],
                Abbreviation = ResultPropertiesNames.fl,
                HeaderText = "Flight length"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Rus,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.Imb,
                HeaderText = "Imbalance"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.Avg_cl,
                HeaderText = "Contact length",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits|unitsconvertion*bigtosmall"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus
                ],
                Abbreviation = ResultPropertiesNames.Avg_cl,
                HeaderText = "Contact length"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.Avg_fl,
                HeaderText = "Flight length",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits|unitsconvertion*bigtosmall"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus
                ],
                Abbreviation = ResultPropertiesNames.Avg_fl,
                HeaderText = "Flight length"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Rus,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.Avg_Imb,
                HeaderText = "Imbalance"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.gt,
                HeaderText = "Glide time"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.dsT,
                HeaderText = "Double support time"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.gl,
                HeaderText = "Glide length",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits|unitsconvertion*bigtosmall"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.dsL,
                HeaderText = "Double support length",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits|unitsconvertion*bigtosmall"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.Avg_gt,
                HeaderText = "Glide time"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.Avg_dsT,
                HeaderText = "Double support time"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.Avg_gl,
                HeaderText = "Glide length",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits|unitsconvertion*bigtosmall"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.Avg_dsL,
                HeaderText = "Double support length",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits|unitsconvertion*bigtosmall"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst,
                    TestConditionCode.Shs,
                    TestConditionCode.Lps,
                    TestConditionCode.A180
                ],
                Abbreviation = ResultPropertiesNames.IntT,
                HeaderText = "Interval time"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.IntV,
                HeaderText = "Interval velocity",
                IsConvertible = true,
                UnitConverterType = typeof(VelocityConverter),
                UnitConverterParameters = "onlyunits"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Shs,
                    TestConditionCode.Lps,
                    TestConditionCode.A180
                ],
                Abbreviation = ResultPropertiesNames.IntV,
                HeaderText = "Interval velocity"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.A180
                ],
                Abbreviation = ResultPropertiesNames.IntD,
                HeaderText = "Interval"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv,
                    TestConditionCode.Sst
                ],
                Abbreviation = ResultPropertiesNames.AV,
                HeaderText = "Velocity",
                IsConvertible = true,
                UnitConverterType = typeof(VelocityConverter),
                UnitConverterParameters = "onlyunits"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus
                ],
                Abbreviation = ResultPropertiesNames.AV,
                HeaderText = "Velocity"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Shs,
                    TestConditionCode.A180
                ],
                Abbreviation = ResultPropertiesNames.AV,
                HeaderText = "Average velocity"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv
                ],
                Abbreviation = ResultPropertiesNames.sl30M,
                HeaderText = "Step length",
                IsConvertible = true,
                UnitConverterType = typeof(DistanceConverter),
                UnitConverterParameters = "onlyunits|unitsconvertion*bigtosmall"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Res,
                    TestConditionCode.Ovr,
                    TestConditionCode.Lfv
                ],
                Abbreviation = ResultPropertiesNames.sf30M,
                HeaderText = "Step Freq."
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus
                ],
                Abbreviation = ResultPropertiesNames.VAtMinus15M,
                HeaderText = "V@ -15m"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus
                ],
                Abbreviation = ResultPropertiesNames.VAtMinus10M,
                HeaderText = "V@ -10m"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus
                ],
                Abbreviation = ResultPropertiesNames.VAtMinus5M,
                HeaderText = "V@ -5m"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Rus
                ],
                Abbreviation = ResultPropertiesNames.VAtTakeoff,
                HeaderText = "Takeoff velocity"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Shs
                ],
                Abbreviation = ResultPropertiesNames.reT,
                HeaderText = "Rest time"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Cmj,
                    TestConditionCode.Sj,
                    TestConditionCode.Lj,
                    TestConditionCode.Dj
                ],
                Abbreviation = ResultPropertiesNames.Rsi,
                HeaderText = "RSI"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Dj
                ],
                Abbreviation = ResultPropertiesNames.Dri,
                HeaderText = "DRI"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Dj
                ],
                Abbreviation = ResultPropertiesNames.DropH,
                HeaderText = "Drop height"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Dj
                ],
                Abbreviation = ResultPropertiesNames.DropHCalc,
                HeaderText = "Calculated drop height"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Dj
                ],
                Abbreviation = ResultPropertiesNames.pP,
                HeaderText = "Power"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc
                ],
                Abbreviation = ResultPropertiesNames.tLoad,
                HeaderText = "Total"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc
                ],
                Abbreviation = ResultPropertiesNames.eLoad,
                HeaderText = "Ext."
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc
                ],
                Abbreviation = ResultPropertiesNames.APCon,
                HeaderText = "AP"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc
                ],
                Abbreviation = ResultPropertiesNames.AFCon,
                HeaderText = "AF"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc
                ],
                Abbreviation = ResultPropertiesNames.AVCon,
                HeaderText = "AV"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc
                ],
                Abbreviation = ResultPropertiesNames.pVCon,
                HeaderText = "pV"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc
                ],
                Abbreviation = ResultPropertiesNames.tpVCon,
                HeaderText = "tpV"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc
                ],
                Abbreviation = ResultPropertiesNames.DCon,
                HeaderText = "D"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc
                ],
                Abbreviation = ResultPropertiesNames.tCon,
                HeaderText = "t"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc,
                    TestConditionCode.End
                ],
                Abbreviation = ResultPropertiesNames.RVDCon,
                HeaderText = "RVD"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc,
                    TestConditionCode.End
                ],
                Abbreviation = ResultPropertiesNames.mPVCon,
                HeaderText = "MPV"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc
                ],
                Abbreviation = ResultPropertiesNames.APEcc,
                HeaderText = "AP"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc
                ],
                Abbreviation = ResultPropertiesNames.AFEcc,
                HeaderText = "AF"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc
                ],
                Abbreviation = ResultPropertiesNames.AVEcc,
                HeaderText = "AV"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc
                ],
                Abbreviation = ResultPropertiesNames.DEcc,
                HeaderText = "D"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Con,
                    TestConditionCode.Ecc
                ],
                Abbreviation = ResultPropertiesNames.tEcc,
                HeaderText = "t"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Iso,
                    TestConditionCode.Trh
                ],
                Abbreviation = ResultPropertiesNames.mF,
                HeaderText = "Max Force"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Iso,
                    TestConditionCode.Trh
                ],
                Abbreviation = ResultPropertiesNames.TtM,
                HeaderText = "Time to max"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Iso,
                    TestConditionCode.Trh
                ],
                Abbreviation = ResultPropertiesNames.Tt,
                HeaderText = "Total time"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Iso,
                    TestConditionCode.Trh
                ],
                Abbreviation = ResultPropertiesNames.RFD,
                HeaderText = "RFD"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Iso,
                    TestConditionCode.Trh
                ],
                Abbreviation = ResultPropertiesNames.RfdTp,
                HeaderText = "Rfd type"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Iso,
                    TestConditionCode.Trh
                ],
                Abbreviation = ResultPropertiesNames.RfdW,
                HeaderText = "Window"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Iso,
                    TestConditionCode.Trh
                ],
                Abbreviation = ResultPropertiesNames.RfdP,
                HeaderText = "Percent"
            },
            new()
            {
                Conditions = [TestConditionCode.Jmm],
                Abbreviation = ResultPropertiesNames.AttP,
                HeaderText = "Attachment point"
            },
            new()
            {
                Conditions = [TestConditionCode.Jmm],
                Abbreviation = ResultPropertiesNames.MinAng,
                HeaderText = "Minimum angle",
                NoUnitInFinalResult = true
            },
            new()
            {
                Conditions = [TestConditionCode.Jmm],
                Abbreviation = ResultPropertiesNames.MaxAng,
                HeaderText = "Maximum angle",
                NoUnitInFinalResult = true
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Pso,
                    TestConditionCode.Psc
                ],
                Abbreviation = ResultPropertiesNames.Ar,
                HeaderText = "Area"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Pso,
                    TestConditionCode.Psc
                ],
                Abbreviation = ResultPropertiesNames.Al,
                HeaderText = "Alignment"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Pso,
                    TestConditionCode.Psc
                ],
                Abbreviation = ResultPropertiesNames.Pl,
                HeaderText = "Path"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Pso,
                    TestConditionCode.Psc
                ],
                Abbreviation = ResultPropertiesNames.MeanCopD,
                HeaderText = "Mean COP dist."
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Pso,
                    TestConditionCode.Psc
                ],
                Abbreviation = ResultPropertiesNames.StdCopD,
                HeaderText = "Std. COP dist."
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Pso,
                    TestConditionCode.Psc
                ],
                Abbreviation = ResultPropertiesNames.MPV,
                HeaderText = "Path vel."
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Pso,
                    TestConditionCode.Psc
                ],
                Abbreviation = ResultPropertiesNames.PAP,
                HeaderText = "Path AP"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Pso,
                    TestConditionCode.Psc
                ],
                Abbreviation = ResultPropertiesNames.PML,
                HeaderText = "Path ML"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Pso,
                    TestConditionCode.Psc
                ],
                Abbreviation = ResultPropertiesNames.MPVAP,
                HeaderText = "Path vel AP"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Pso,
                    TestConditionCode.Psc
                ],
                Abbreviation = ResultPropertiesNames.MPVML,
                HeaderText = "Path vel ML"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Pso,
                    TestConditionCode.Psc
                ],
                Abbreviation = ResultPropertiesNames.RAP,
                HeaderText = "Range AP"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Pso,
                    TestConditionCode.Psc
                ],
                Abbreviation = ResultPropertiesNames.RML,
                HeaderText = "Range ML"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Pso,
                    TestConditionCode.Psc
                ],
                Abbreviation = ResultPropertiesNames.FPAP,
                HeaderText = "AP"
            },
            new()
            {
                Conditions =
                [
                    TestConditionCode.Pso,
                    TestConditionCode.Psc
                ],
                Abbreviation = ResultPropertiesNames.FPML,
                HeaderText = "ML"
            }
        ];
        /// <summary>
        /// Returns a filled-in copy of the first matching catalogue entry, or null when nothing
        /// matches. overrideSom defaults to -1, which means no override. Any value of 0 or more is
        /// appended to the parameter string of whichever passes run. The method reads only the
        /// static catalogue and its arguments, and it builds fresh converter instances on every
        /// call.
        /// </summary>
        public static ReportElementHeader? GetHeader(TestConditionCode condition, ResultPropertiesNames abbreviation,
            int overrideSom = -1)
        {
            // Linear scan over Headers in list order. Both the condition membership test and the
            // abbreviation equality must hold, and FirstOrDefault stops at the first hit. For
            // example, GetHeader(Dj, pP) passes over the Res, Ovr and Lfv "Peak power" entry,
            // because Dj is not among its codes, and lands on the Dj "Power" entry further down.
            ReportElementHeader? h = Headers.FirstOrDefault(h => h.Conditions.Any(c => c == condition)
                                                        && h.Abbreviation == abbreviation);
            // No entry pairs this code with this abbreviation. GetHeader(Jmm, pV) is one such
            // case, because no pV entry lists Jmm.
            if (h is null)
            {
                // The override argument is never looked at on this path. Callers must handle null,
                // because a missing pairing is reported only by this return value and never by an
                // exception.
                return null;
            }
            // MemberwiseClone makes a shallow copy. The string and flag fields become independent,
            // so the later assignments to HeaderUnit and HeaderText on the copy leave the
            // catalogue entry untouched, and repeated lookups do not pile up unit text. The
            // Conditions list and the HeaderTextAlternatives array are still the same instances as
            // in the catalogue.
            var retHeader = (ReportElementHeader)h.MemberwiseClone();

            // All three checks must hold before a unit is fetched. The IsAssignableFrom test
            // guarantees that the later cast to IValueConverter cannot fail. A type that does not
            // implement the interface skips this pass without an error.
            if (retHeader.IsConvertible && retHeader.UnitConverterType is not null &&
                typeof(IValueConverter).IsAssignableFrom(retHeader.UnitConverterType))
            {
                // GetConstructor with Type.EmptyTypes finds a public parameterless instance
                // constructor only. It yields null when the converter type has no such
                // constructor, and the null check below then skips the pass, leaving HeaderUnit
                // empty.
                var converter = retHeader.UnitConverterType.GetConstructor(Type.EmptyTypes);
                // A null constructor means the converter cannot be built this way, so the
                // HeaderUnit pass ends here without changing the copy.
                if (converter is not null)
                {
                    // A new converter instance is created on every call, with nothing cached
                    // between lookups. The cast holds because of the IsAssignableFrom check above.
                    var conv = (IValueConverter)converter.Invoke([]);
                    // Starts from the entry's stored parameter string. Appending with += below
                    // creates a new string, so the stored value on the entry stays as it was.
                    string param = retHeader.UnitConverterParameters;

                    // -1 is the default that marks no override, so 0 and every higher value count
                    // as a caller-chosen override. Negative values other than -1 are treated the
                    // same as no override.
                    if (overrideSom > -1)
                    {
                        // Adds one more pipe-separated part carrying the override as plain integer
                        // digits. An entry with "onlyunits" and overrideSom 1 produces
                        // "onlyunits|ownsom*1". An entry with
                        // "onlyunits|unitsconvertion*bigtosmall" and overrideSom 0 produces
                        // "onlyunits|unitsconvertion*bigtosmall|ownsom*0".
                        param += $"|ownsom*{overrideSom}";
                    }

                    // The converter is called with the boxed int 0 as its value, null as the
                    // target type and null as the culture. Only the returned text is used, as the
                    // unit. The cast to string throws InvalidCastException if the converter
                    // returns any other object type.
                    string unit = (string)conv.Convert(0, null, param, null)!;

                    // A non-empty string overwrites HeaderUnit. An empty result leaves the copy's
                    // HeaderUnit at the empty value it inherited from the catalogue.
                    if (!unit.IsNullOrEmpty())
                    {
                        // Sets the unit on the copy only. The catalogue entry keeps its empty
                        // HeaderUnit for the next lookup.
                        retHeader.HeaderUnit = unit;
                    }
                }
            }
            // This property pattern runs regardless of whether the first pass did anything. It
            // needs AddUnitToText to be true and a non-null HeaderUnitConverterType, plus the same
            // interface check. For dFly10 both passes run. For tFly10 only this one runs, so its
            // HeaderUnit stays empty while its HeaderText gains unit text.
            if (retHeader is { AddUnitToText: true, HeaderUnitConverterType: not null } &&
                typeof(IValueConverter).IsAssignableFrom(retHeader.HeaderUnitConverterType))
            {
                // Same public parameterless constructor lookup as in the HeaderUnit pass. A null
                // result skips appending, so HeaderText keeps its catalogue text.
                var converter = retHeader.HeaderUnitConverterType.GetConstructor(Type.EmptyTypes);
                // Without a usable constructor the copy is returned with its text unchanged by
                // this pass.
                if (converter is not null)
                {
                    // A separate converter instance from the first pass, even when both passes
                    // name the same type, as with DistanceConverter on dFly10.
                    var conv = (IValueConverter)converter.Invoke([]);
                    // Starts from this pass's own parameter string, which is independent of
                    // UnitConverterParameters. Appending to it here does not alter the entry.
                    string param = retHeader.HeaderUnitConverterParameters;

                    // An explicit override always takes precedence over AddMetricUnitToText. So
                    // for tFly30, overrideSom 2 produces "onlyunits|ownsom*2" and the Meters part
                    // is not added.
                    if (overrideSom > -1)
                    {
                        // Same override part as in the HeaderUnit pass, written as integer digits.
                        param += $"|ownsom*{overrideSom}";
                    }
                    else if (retHeader.AddMetricUnitToText)
                    {
                        // Used only when the caller gave no override and the entry asks for it,
                        // which among shown entries is only tFly30. String interpolation formats
                        // the enum member by its name, so the parameter becomes
                        // "onlyunits|ownsom*Meters" rather than a digit form. The HeaderUnit pass
                        // has no matching branch.
                        param += $"|ownsom*{SystemOfMeasurement.Meters}";
                    }

                    // Same call shape as in the first pass: value 0, null target type, null
                    // culture. Only the returned string is used, and a non-string result makes the
                    // cast throw.
                    string unit = (string)conv.Convert(0, null, param, null)!;

                    // An empty result leaves HeaderText as the catalogue text. Nothing is appended
                    // in that case, not even a separator.
                    if (!unit.IsNullOrEmpty())
                    {
                        // The unit text is concatenated with no separator added here, so any
                        // spacing must come from the converter's output. If the converter returned
                        // "U", "tFly 10" would become "tFly 10U". This changes only the copy, so
                        // the catalogue text never grows.
                        retHeader.HeaderText += unit;
                    }
                }
            }

            // Returns the copy with whatever units the two passes filled in. Its string and flag
            // fields are independent of the catalogue. Its Conditions list and
            // HeaderTextAlternatives array are still shared with the catalogue entry, so changes
            // to those through the returned header would show in later lookups.
            return retHeader;
        }
    }
}
