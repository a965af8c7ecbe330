/*
 * Chooses which measured result properties a printed report section shows, and in what order, for
 * each test condition. Each property is looked up in the full result list by its numeric property
 * id. FilterProps reads the condition from the template, switches first on the condition code and
 * then on the requested section, and builds a new ordered list. A condition or section it does not
 * handle gets back a copy of the whole input. Along the way it writes display settings onto the
 * chosen objects: hidden flags, group numbers, unit of measure, header variant and descriptions.
 * Some sections are built by CSConditionFilter or LineGradientCalculationSummary, and this method
 * only trims or adjusts what they return.
 */
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Reports.ReportComponents.Interfaces;
using QuestPDF.Elements;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privivia.ObdeRex.Reports.ReportServices.Composer
{
    public partial class ReportComposerBase : IReportComposer, IDisposable
    {
        /// <summary>
        /// Returns the ordered list of properties one report section should show. The order of each
        /// collection expression below is the order of the result. Every selection uses
        /// Enumerable.First, which throws InvalidOperationException when no element matches. So
        /// every id listed for a condition and section must be in mlProps, or building that section
        /// fails. When an id occurs more than once, only its first occurrence is picked. The
        /// setters used below compile on the result of First, so MlPropertyInfo is a class. Flags
        /// written here therefore land on the very objects the caller's mlProps holds, and they
        /// stay there after the call.
        /// </summary>
        protected List<MlPropertyInfo> FilterProps(List<MlPropertyInfo> mlProps, ITemplate template,
            ReportPropertiesFilterType filterFor)
        {
            // The fallback result is a new list holding the same elements as mlProps in the same
            // order. A condition or section that no branch handles returns all properties
            // unchanged. The caller can still add to or remove from the returned list without
            // resizing mlProps.
            var filteredProps = mlProps.ToList();

            // The condition code is read once. The switch below uses it, and so do the
            // checks inside conditions 1 and 2 that add an extra group only for code 2.
            var conditionCode = template.Condition.TestConditionId;
            bool.TryParse(template.GetProperty("Skating"), out var skating);

            // The numbers in the comments below are the numeric ids of the named enum members, so
            // TestConditionCode.Lfv is condition 37 and ResultPropertiesNames.pV is id 100. A code
            // added to either enum reaches a branch only if a case label with its value is added
            // here.
            switch (conditionCode)
            {
                // Conditions 37, 41 and 43 share one set of section rules. Any of the three codes
                // reaches the same inner switch.
                case TestConditionCode.Lfv:
                case TestConditionCode.Res:
                case TestConditionCode.Ovr:
                    {
                        switch (filterFor)
                        {
                            // The top section for these conditions shows twelve properties. It
                            // begins with ids 100, 101, 102, then 167 between 102 and 103, and
                            // ends with 218, 219, 225, 221, 235 and 236. Listing 225 before 221
                            // makes 225 print first, because the order here is the display order.
                            case ReportPropertiesFilterType.TestSummaryTop:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pV),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tpV),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.dpV),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_AP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pF),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.SSF),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tFly10),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.dFly10),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tFly30),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.sl30M),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.sf30M)
                                    ];
                                    break;
                                }
                            // The limited top section shows five properties, in the order 138,
                            // 155, 139, 207, 208.
                            case ReportPropertiesFilterType.TestSummaryTopLimited:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.d),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.t),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.V),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.KE),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.KeBw)
                                    ];
                                    break;
                                }
                            // This section's content comes entirely from CSConditionFilter. It
                            // receives both the full list and the current copy, and whatever list
                            // it returns becomes the result.
                            case ReportPropertiesFilterType.TestSummaryTopBottom:
                                {
                                    filteredProps = CSConditionFilter(mlProps, filteredProps);
                                    break;
                                }
                            // The bottom section is likewise built by
                            // LineGradientCalculationSummary from the full list and the current
                            // copy. Nothing further is changed for conditions 37, 41 and 43.
                            case ReportPropertiesFilterType.TestSummaryBottom:
                                {
                                    filteredProps = LineGradientCalculationSummary(mlProps, filteredProps);
                                    break;
                                }
                        }

                        // Ends the condition case. A section type not matched by the inner switch
                        // leaves the full copy in place.
                        break;
                    }
                // Condition 39 defines its own top, top-bottom and bottom sections. A limited top
                // section is not handled, so that request returns every property.
                case TestConditionCode.Rus:
                    {
                        switch (filterFor)
                        {
                            // Six properties: ids 100 and 102, then the run 248 to 251 in
                            // ascending order.
                            case ReportPropertiesFilterType.TestSummaryTop:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pV),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.dpV),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.VAtMinus15M),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.VAtMinus10M),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.VAtMinus5M),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.VAtTakeoff)
                                    ];
                                    break;
                                }
                            // Eleven properties. Id 8 sits second in the order but is marked
                            // hidden just below, so it stays in the list while flagged not to be
                            // shown. After 165 and 166 the list goes 241, 242, then 237 to 240,
                            // and ends with 247.
                            case ReportPropertiesFilterType.TestSummaryTopBottom:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AV),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Side),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_tc),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_tf),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_AngVelC),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_AngVelR),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_cl),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_fl),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_sl),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_sf),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_Imb)
                                    ];
                                    // The lookup runs on the new list, but the object is shared
                                    // with mlProps. The hidden flag therefore also sits on id 8
                                    // wherever else mlProps is used, including the bottom section
                                    // of this condition, which lists id 8 as well. Nothing in this
                                    // method sets IsHidden back to false.
                                    filteredProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Side).IsHidden = true;
                                    break;
                                }
                            // Twelve properties. Ids 138 and 139 come first, then 8, then 108
                            // before 107, then 198 and 199, then 144 to 147 and finally 154.
                            case ReportPropertiesFilterType.TestSummaryBottom:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.d),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.V),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Side),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tc),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tf),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AngVelC),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AngVelR),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.cl),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.fl),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.sl),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.sf),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Imb)
                                    ];
                                    break;
                                }
                        }

                        break;
                    }
                // Condition 27 handles four sections. Two of them reuse the helpers from
                // conditions 37, 41 and 43 and then drop entries from what those helpers return.
                case TestConditionCode.Sst:
                    {
                        switch (filterFor)
                        {
                            // Only three properties, 389, 390 and 218, in that order.
                            case ReportPropertiesFilterType.TestSummaryTop:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.fvpF),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.fvpP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.SSF)
                                    ];
                                    break;
                                }
                            // Five properties. Here 232 and 233 sit between 155 and 139, unlike
                            // the limited top section of conditions 37, 41 and 43.
                            case ReportPropertiesFilterType.TestSummaryTopLimited:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.d),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.t),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.IntT),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.IntV),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.V)
                                    ];
                                    // Copies the template's unit-of-measure value onto property
                                    // 138 only. The object is shared, so 138 keeps this value
                                    // after the call. The lookup cannot fail, because 138 was put
                                    // into the list just above.
                                    filteredProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.d).Som = template.SoM;
                                    break;
                                }
                            // Starts from the same helper output that conditions 37, 41 and 43
                            // show in full. Ids 143 and 105 are then taken out of it.
                            case ReportPropertiesFilterType.TestSummaryTopBottom:
                                {
                                    filteredProps = CSConditionFilter(mlProps, filteredProps);
                                    // Both elements are found before anything is removed, so each
                                    // lookup searches the helper's complete output. Each First
                                    // throws if CSConditionFilter's result lacks 143 or 105, so
                                    // that helper's output for this condition must contain both.
                                    var toRemove = new[]
                                    {
                                        filteredProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AF),
                                        filteredProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AP)
                                    };
                                    // List.Remove drops the first element equal to each collected
                                    // item. Any further duplicates of 143 or 105 stay in the list.
                                    foreach (var prop in toRemove)
                                    {
                                        filteredProps.Remove(prop);
                                    }
                                    break;
                                }
                            // Uses the bottom-section helper shared with conditions 37, 41 and 43.
                            // It then removes three ids and switches the header variant of 139.
                            case ReportPropertiesFilterType.TestSummaryBottom:
                                {
                                    filteredProps = LineGradientCalculationSummary(mlProps, filteredProps);
                                    // All three must be present in
                                    // LineGradientCalculationSummary's output, or First throws
                                    // before any removal happens. For example, with a helper
                                    // result of 155, 143, 105, 139, 144 in that order, the
                                    // removals leave 139, 144.
                                    var toRemove = new[]
                                    {
                                        filteredProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.t),
                                        filteredProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AF),
                                        filteredProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AP)
                                    };
                                    foreach (var prop in toRemove)
                                    {
                                        filteredProps.Remove(prop);
                                    }

                                    // Unlike the lookups above, FirstOrDefault tolerates a missing
                                    // 139. When the helper's output has no 139, the header change
                                    // is skipped and the section is still built.
                                    var alternativ = filteredProps.FirstOrDefault(p => p.PropertyNameEnum == ResultPropertiesNames.V);
                                    if (alternativ != null)
                                    {
                                        // Sets the header flag on the shared object, so 139 keeps
                                        // the alternative header anywhere else mlProps is used
                                        // after this call.
                                        alternativ.UseAlternativeHeaderText = true;
                                    }
                                    break;
                                }
                        }
                        break;
                    }
                // Conditions 29, 46, 47, 45 and 26 each handle one section type. Any other section
                // for these codes returns the full copy.
                case TestConditionCode.Shs:
                    // Seven properties headed by 252, followed by 138, 155, 232, 233, 142 and 253.
                    if (filterFor == ReportPropertiesFilterType.TestSummaryTopLimited)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.reT),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.d),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.t),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.IntT),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.IntV),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AV),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Fatigue)
                        ];
                    }
                    break;
                // Section type 24 is the one handled for condition 46.
                case TestConditionCode.A180:
                    // Seven properties, matching condition 29 except for two things. 252 is not at
                    // the front, and 234 is placed between 155 and 232. For example, the third
                    // entry here is 234, where condition 29 has 155.
                    if (filterFor == ReportPropertiesFilterType.A180)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.d),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.t),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.IntD),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.IntT),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.IntV),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AV),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Fatigue)
                        ];
                    }
                    break;
                // Section type 21 is the one handled for condition 47.
                case TestConditionCode.Cod:
                    // Seventeen properties. After 256 and 178, id 100 is placed between the runs
                    // 373 to 377 and 378 to 382. Then come 371 and 372, and 155 and 108 close the
                    // list.
                    if (filterFor == ReportPropertiesFilterType.CodTable)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Num),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.eLoad),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.HAP),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.HBP),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.ABI),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.HBF),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.HBI),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pV),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AD),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.ED),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.LD),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.DecRatio),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.DecAccRatio),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.dTS),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tTS),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.t),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tc)
                        ];
                    }
                    break;
                // Section type 22 is the one handled for condition 45.
                case TestConditionCode.Ada:
                    // Thirteen properties, exactly the middle of condition 47's list in the same
                    // order. Condition 47's first two ids, 256 and 178, and its last two, 155 and
                    // 108, are left out.
                    if (filterFor == ReportPropertiesFilterType.AccDecTable)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.HAP),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.HBP),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.ABI),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.HBF),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.HBI),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pV),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AD),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.ED),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.LD),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.DecRatio),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.DecAccRatio),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.dTS),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tTS)
                        ];
                    }
                    break;
                // Section type 23 is the one handled for condition 26.
                case TestConditionCode.Lps:
                    // Four properties. Note that 233 comes before 232 here, the reverse of the
                    // order used for conditions 27, 29 and 46.
                    if (filterFor == ReportPropertiesFilterType.LapsTable)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.d),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.t),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.IntV),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.IntT)
                        ];
                    }
                    break;
                // Conditions 16, 17 and 18 share section types 4 and 6.
                case TestConditionCode.Sj:
                case TestConditionCode.Cmj:
                case TestConditionCode.Lj:
                    {
                        switch (filterFor)
                        {
                            // Seventeen properties. The list starts with 155 and 8, then 106, 104,
                            // and 109 to 114 in ascending order, then 117, 200, 201, 126, 129 and
                            // 132. Id 163 comes last.
                            case ReportPropertiesFilterType.JumpFpTable:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.t),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Side),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.hcg),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Tmov),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tEcc),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pVCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pVEcc),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Stiffness),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Fi),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.NICon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.NIEcc),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.RFD),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pFt),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pFl),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Rsi)
                                    ];
                                    break;
                                }
                            // A four-entry subset: 155, 8, 106 and 107.
                            case ReportPropertiesFilterType.JumpCgTable:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.t),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Side),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.hcg),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tf)
                                    ];
                                    break;
                                }
                        }
                        break;
                    }
                // Condition 19 handles the same two section types as conditions 16 to 18, with its
                // own lists.
                case TestConditionCode.Dj:
                    {
                        switch (filterFor)
                        {
                            // Seventeen properties, the same count as conditions 16 to 18, but
                            // with 206, 255 and 386 added and a different order. Here 163 sits in
                            // the middle rather than at the end, and 104, 109 and 114 are not
                            // included.
                            case ReportPropertiesFilterType.JumpFpTable:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.t),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Side),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.DropH),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.DropHCalc),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pVEcc),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.hcg),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tEcc),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pVCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Rsi),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Dri),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Fi),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.NICon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.NIEcc),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.RFD),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pFt),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pFl)
                                    ];
                                    break;
                                }
                            // Eight properties. Id 104 is placed after 108, and 163 closes the
                            // list.
                            case ReportPropertiesFilterType.JumpCgTable:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.t),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Side),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.DropH),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.hcg),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tf),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tc),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Rsi)
                                    ];
                                    break;
                                }
                        }
                        break;
                    }
                // Conditions 20 and 21 handle only section type 5.
                case TestConditionCode.Rj:
                case TestConditionCode.H:
                    // Nine properties in a fixed order that is not ascending: 170, 171, 172, 176,
                    // 173, 175, 168, 174, 388.
                    if (filterFor == ReportPropertiesFilterType.SeriesJumpsSummary)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Jumps),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Tt),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Freq),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Fatigue_tc),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Idx_tftc),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Fatigue_hcg),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_Stiffness),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_top5Rsi),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_top5Dri)
                        ];
                    }
                    break;
                // Condition 3 handles only section type 7.
                case TestConditionCode.End:
                    // Ten properties. Ids 171 and 172 are placed among the 190 to 197 range, not
                    // beside it: 171 comes second and 172 eighth.
                    if (filterFor == ReportPropertiesFilterType.DstEnduranceSummary)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Reps),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Tt),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.MaxDisp),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Tw),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Tp),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.FatgWperSec),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.FatgPercPerSec),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Freq),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.FatgWperRep),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.FatgPercPerRep)
                        ];
                    }
                    break;
                // Conditions 1 and 2 build grouped sections. Each group's entries get the same
                // GroupNumber, numbered from 1 in the order the groups are appended. Code 2 adds
                // one more group than code 1.
                case TestConditionCode.Con:
                case TestConditionCode.Ecc:
                    {
                        switch (filterFor)
                        {
                            // Section type 8 starts from an empty list, so only the groups
                            // appended below appear.
                            case ReportPropertiesFilterType.DstEcc:
                                {
                                    filteredProps = new List<MlPropertyInfo>();

                                    List<MlPropertyInfo> group =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Date),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Time),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Side)
                                    ];
                                    // GroupNumber is written onto the shared objects. Ids 11, 104,
                                    // 112 and others also appear in section type 19 with different
                                    // group numbers, so they carry whichever number the most
                                    // recent call gave them.
                                    group.ForEach(p => p.GroupNumber = 1);
                                    filteredProps.AddRange(group);

                                    // Group 2 holds eleven properties. Three of them use the
                                    // enum-constant comparison, ids 104, 123, 112 and 111, and the
                                    // rest use numeric ids. Both styles match the same way.
                                    group =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.APCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tpP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.RVDCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AFCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AVCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.mPVCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pVCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tpVCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.DCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tCon)
                                    ];
                                    group.ForEach(p => p.GroupNumber = 2);
                                    filteredProps.AddRange(group);

                                    // Only condition 2 appends a third group of five. For example,
                                    // condition 1 returns 3 + 11 = 14 properties here, and
                                    // condition 2 returns 3 + 11 + 5 = 19.
                                    if (conditionCode == TestConditionCode.Ecc)
                                    {
                                        group =
                                        [
                                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.APEcc),
                                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AFEcc),
                                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AVEcc),
                                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.DEcc),
                                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tEcc)
                                        ];
                                        group.ForEach(p => p.GroupNumber = 3);
                                        filteredProps.AddRange(group);
                                    }
                                    break;
                                }
                            // Section type 18 is a flat, ungrouped list of nine: 362 to 368, then
                            // 218, then 369. No GroupNumber is written, so these objects keep
                            // whatever group number an earlier call set.
                            case ReportPropertiesFilterType.FvSummary:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.MaxP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.ExtLoadMaxP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.TotLoadMaxP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.PowRat),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.OneRepMaxExtLoad),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.OneRepMaxTotLoad),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.LoadRat),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.SSF),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.CorrelCoeff)
                                    ];
                                    break;
                                }
                            // Section type 19 is a grouped variant of section type 8. Id 11 stands
                            // alone in group 1, and ids 179 and 178 form a new group 2. Every
                            // later group number moves up by one.
                            case ReportPropertiesFilterType.FvResults:
                                {
                                    filteredProps = new List<MlPropertyInfo>();

                                    List<MlPropertyInfo> group =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Time)
                                    ];
                                    group.ForEach(p => p.GroupNumber = 1);
                                    filteredProps.AddRange(group);

                                    // Id 179 is placed before 178 within this group.
                                    group =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tLoad),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.eLoad)
                                    ];
                                    group.ForEach(p => p.GroupNumber = 2);
                                    filteredProps.AddRange(group);

                                    // This group is section type 8's second group without ids 185
                                    // and 183, leaving nine entries.
                                    group =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.APCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tpP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AFCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AVCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.pVCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tpVCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.DCon),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tCon)
                                    ];
                                    group.ForEach(p => p.GroupNumber = 3);
                                    filteredProps.AddRange(group);

                                    // As in section type 8, the last group is added only for
                                    // condition 2, here as group 4. Condition 1 returns 1 + 2 + 9
                                    // = 12 properties, and condition 2 returns 12 + 5 = 17.
                                    if (conditionCode == TestConditionCode.Ecc)
                                    {
                                        group =
                                        [
                                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.APEcc),
                                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AFEcc),
                                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AVEcc),
                                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.DEcc),
                                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.tEcc)
                                        ];
                                        group.ForEach(p => p.GroupNumber = 4);
                                        filteredProps.AddRange(group);
                                    }
                                    break;
                                }
                        }
                        break;
                    }
                // Conditions 24 and 25 handle only section type 9. Of ids 260 and 261, exactly one
                // is left visible.
                case TestConditionCode.Iso:
                case TestConditionCode.Trh:
                    // Nine properties are listed, and one of the last two is then hidden, so eight
                    // are shown.
                    if (filterFor == ReportPropertiesFilterType.IsometricTable)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.t),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Side),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.mF),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.TtM),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Tt),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.RFD),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.RfdTp),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.RfdW),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.RfdP)
                        ];

                        // Every property with id 260 in mlProps is checked, not only the one that
                        // was picked. The First lookup above guarantees at least one exists. For
                        // example, if that 260 has an empty ValueStr, 260 is hidden and 261 is
                        // shown. If it holds text, 261 is hidden instead.
                        if (mlProps.Where(p => p.PropertyNameEnum == ResultPropertiesNames.RfdW).Any(p => p.ValueStr.IsNullOrEmpty()))
                        {
                            // The flag is set on the shared object. Nothing in this method clears
                            // it, so it stays set if a later call finds 260 filled.
                            filteredProps.First(p => p.PropertyNameEnum == ResultPropertiesNames.RfdW).IsHidden = true;
                        }
                        else
                        {
                            filteredProps.First(p => p.PropertyNameEnum == ResultPropertiesNames.RfdP).IsHidden = true;
                        }
                    }
                    break;
                // Conditions 32 and 34 handle only section type 10.
                case TestConditionCode.Tma:
                case TestConditionCode.Fa:
                    // Eighteen properties in pairs, each base id followed by its partner: 165/265,
                    // 166/266, 239/267, 240/268, 168/269, 262/270, 264/271, 263/272 and 273/274.
                    // The base ids are not in ascending order, for example 264 comes before 263.
                    if (filterFor == ReportPropertiesFilterType.RunEcoTable)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_tc),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_tc),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_tf),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_tf),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_sl),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_sl),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_sf),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_sf),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_Stiffness),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_Stiffness),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_VertStiff),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_VertStiff),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_StrAng),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_StrAng),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_VertOsc),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_VertOsc),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_Asymmetry),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_Asymmetry)
                        ];
                    }
                    break;
                // Condition 33 has three section types. The first also writes plain-language
                // descriptions onto the chosen properties.
                case TestConditionCode.Gpw:
                    {
                        switch (filterFor)
                        {
                            // Nineteen properties. Ids 277 and 139 lead, followed by a set of ids
                            // from 275 to 292 in a fixed mixed order. Changing this order changes
                            // the printed row order.
                            case ReportPropertiesFilterType.TemporalGaitTable:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.steps),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.V),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_V),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Cad),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_Cad),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.GCT),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_GCT),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.DS),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_DS),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.S),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_S),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.St),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_St),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.PS),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_PS),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.FF),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_FF),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.LR),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Std_LR)
                                    ];

                                    // Only ten of the nineteen entries receive a description: 277,
                                    // 139, 275, 276, 278, 281, 283, 280, 279 and 282. The others,
                                    // such as 284 or 291, keep whatever PropertyDescription they
                                    // already had. Each assignment writes to the shared object, so
                                    // the text remains on it after the call.
                                    foreach (var prop in filteredProps)
                                    {
                                        if (prop.PropertyNameEnum == ResultPropertiesNames.steps)
                                        {
                                            prop.PropertyDescription = "Number of steps";
                                        }
                                        else if (prop.PropertyNameEnum == ResultPropertiesNames.V)
                                        {
                                            prop.PropertyDescription = "Velocity of a complete gait cycle";
                                        }
                                        else if (prop.PropertyNameEnum == ResultPropertiesNames.Cad)
                                        {
                                            prop.PropertyDescription = "Stepping rate";
                                        }
                                        else if (prop.PropertyNameEnum == ResultPropertiesNames.GCT)
                                        {
                                            prop.PropertyDescription = "Duration of a complete gait cycle";
                                        }
                                        else if (prop.PropertyNameEnum == ResultPropertiesNames.DS)
                                        {
                                            prop.PropertyDescription = "Percentage of a gait cycle that both feet are on the ground";
                                        }
                                        else if (prop.PropertyNameEnum == ResultPropertiesNames.S)
                                        {
                                            prop.PropertyDescription = "Average % of a gait cycle that either foot is off the ground";
                                        }
                                        else if (prop.PropertyNameEnum == ResultPropertiesNames.St)
                                        {
                                            prop.PropertyDescription = "Average % of a gait cycle that either foot is on the ground";
                                        }
                                        else if (prop.PropertyNameEnum == ResultPropertiesNames.PS)
                                        {
                                            prop.PropertyDescription = "Average % of a gait cycle that either foot is in pre swing phase";
                                        }
                                        else if (prop.PropertyNameEnum == ResultPropertiesNames.FF)
                                        {
                                            prop.PropertyDescription = "Average % of a gait cycle that either foot is in flat foot phase";
                                        }
                                        else if (prop.PropertyNameEnum == ResultPropertiesNames.LR)
                                        {
                                            prop.PropertyDescription = "Average % of a gate cycle that either foot is in load response phase";
                                        }
                                    }
                                    break;
                                }
                            // Twenty-five properties in five blocks of five. Each block is four
                            // consecutive ids followed by one id from 313 to 317: 293 to 296 then
                            // 313, 297 to 300 then 314, and so on up to 309 to 312 then 317.
                            case ReportPropertiesFilterType.GaitSymmetryTable:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.SwgLTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.SwgLTimeStd),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.SwgRTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.SwgRTimeStd),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.SwgAsym),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.StncLTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.StncLTimeStd),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.StncRTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.StncRTimeStd),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.StncAsym),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.PsLTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.PsLTimeStd),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.PsRTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.PsRTimeStd),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.PsAsym),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.FFLTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.FFLTimeStd),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.FFRTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.FFRTimeStd),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.FFAsym),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.LRLTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.LRLTimeStd),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.LRRTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.LRRTimeStd),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.LRAsym)
                                    ];
                                    break;
                                }
                            // Nine properties. Id 318 comes first, then ids drawn from the blocks
                            // of section type 12, in descending steps of four: 309, 305, 301, 293,
                            // then 311, 307, 303, 295. Id 297 is not included.
                            case ReportPropertiesFilterType.GaitPhasesTable:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.GaitNum),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.LRLTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.FFLTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.PsLTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.SwgLTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.LRRTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.FFRTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.PsRTime),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.SwgRTime)
                                    ];
                                    break;
                                }
                        }
                        break;
                    }
                // Condition 28 handles only section type 14.
                case TestConditionCode.Jmm:
                    // Six properties. Ids 10, 11 and 8 are placed between 345 and the pair 346,
                    // 347. No group numbers are set, unlike the similar ids in conditions 1 and 2.
                    if (filterFor == ReportPropertiesFilterType.JointMinMaxTable)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.AttP),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Date),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Time),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Side),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.MinAng),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.MaxAng)
                        ];
                    }
                    break;
                // Conditions 35 and 36 share section types 15, 16 and 17, each a short fixed list.
                case TestConditionCode.Pso:
                case TestConditionCode.Psc:
                    {
                        switch (filterFor)
                        {
                            // Six properties: 350 to 352, then 348 and 349, then 357.
                            case ReportPropertiesFilterType.Sway2D:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Ar),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Al),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Pl),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.MeanCopD),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.StdCopD),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.MPV)
                                    ];
                                    break;
                                }
                            // Six properties: 353 to 356, then 358 and 359. Id 357 is used by
                            // section type 15 instead.
                            case ReportPropertiesFilterType.Sway1D:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.PAP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.PML),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.MPVAP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.MPVML),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.RAP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.RML)
                                    ];
                                    break;
                                }
                            // The smallest section, two properties, 360 and 361.
                            case ReportPropertiesFilterType.SwayFrequency:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.FPAP),
                                        mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.FPML)
                                    ];
                                    break;
                                }
                        }
                        break;
                    }
                // Condition 48 handles only section type 20. It shows 370 followed by 171, 172 and
                // 165.
                case TestConditionCode.Ct:
                    if (filterFor == ReportPropertiesFilterType.ContactTimeSummary)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.ContNum),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Tt),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Freq),
                            mlProps.First(r => r.PropertyNameEnum == ResultPropertiesNames.Avg_tc)
                        ];
                    }
                    break;
                // The running-economy table pairs each average with its deviation, one pair a row
                // in the order of the table's record headers; the side is the column's.
                case TestConditionCode.RunEcoManualIncrementation:
                case TestConditionCode.RunEcoTimeIncrementation:
                    if (filterFor == ReportPropertiesFilterType.RunEco)
                    {
                        filteredProps = PickProps(mlProps, ResultPropertiesNames.Avg_tc, ResultPropertiesNames.Std_tc,
                            ResultPropertiesNames.Avg_tf, ResultPropertiesNames.Std_tf, ResultPropertiesNames.Avg_sl,
                            ResultPropertiesNames.Std_sl, ResultPropertiesNames.Avg_sf, ResultPropertiesNames.Std_sf,
                            ResultPropertiesNames.Avg_Stiffness, ResultPropertiesNames.Std_Stiffness,
                            ResultPropertiesNames.Avg_VertStiff, ResultPropertiesNames.Std_VertStiff,
                            ResultPropertiesNames.Avg_StrAng, ResultPropertiesNames.Std_StrAng,
                            ResultPropertiesNames.Avg_VertOsc, ResultPropertiesNames.Std_VertOsc,
                            ResultPropertiesNames.Avg_Asymmetry, ResultPropertiesNames.Std_Asymmetry);
                    }
                    break;
            }
            // The result is either the fallback copy, a new list built in a branch, or the list a
            // helper returned, possibly trimmed. This method itself never adds to, removes from or
            // reorders mlProps. The display settings written above do stay on its objects.
            return filteredProps;
        }

        /// <summary>
        /// The top-and-bottom summary of conditions 37, 41 and 43: distance, time, average
        /// velocity, average force and average power, in that order, those that mlProps holds.
        /// The callers take 143 (average force) and 105 (average power) out again for one condition.
        /// </summary>
        private List<MlPropertyInfo> CSConditionFilter(List<MlPropertyInfo> mlProps, List<MlPropertyInfo> filteredProps)
        {
            return PickProps(mlProps, ResultPropertiesNames.d, ResultPropertiesNames.t, ResultPropertiesNames.AV,
                ResultPropertiesNames.AF, ResultPropertiesNames.AP);
        }

        /// <summary>
        /// The bottom summary of the line-gradient calculation: time, average force, average power,
        /// velocity and peak force, those that mlProps holds, in that order.
        /// </summary>
        private List<MlPropertyInfo> LineGradientCalculationSummary(List<MlPropertyInfo> mlProps, List<MlPropertyInfo> filteredProps)
        {
            return PickProps(mlProps, ResultPropertiesNames.t, ResultPropertiesNames.AF, ResultPropertiesNames.AP,
                ResultPropertiesNames.V, ResultPropertiesNames.pF);
        }

        private static List<MlPropertyInfo> PickProps(List<MlPropertyInfo> mlProps, params ResultPropertiesNames[] names)
        {
            return names.SelectMany(n => mlProps.Where(p => p.PropertyNameEnum == n).Take(1)).ToList();
        }
    }
}
