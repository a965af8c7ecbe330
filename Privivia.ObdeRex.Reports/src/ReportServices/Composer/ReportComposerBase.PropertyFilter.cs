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

            // The condition code is read once, into t. The switch below uses it, and so do the
            // checks inside conditions 1 and 2 that add an extra group only for code 2.
            var t = template.Condition.TestConditionId;
            bool.TryParse(template.GetProperty("Skating"), out var skating);

            // The two comparison styles below pick the same elements. Comparing PropertyNameEnum
            // to a cast constant and casting it to int before comparing both match on the numeric
            // id. Casts like (TestConditionCode)37 and (ReportPropertiesFilterType)24 are matched
            // as plain numbers. A code added to either enum reaches a branch only if a case label
            // with its value is added here.
            switch (t)
            {
                // Conditions 37, 41 and 43 share one set of section rules. Any of the three codes
                // reaches the same inner switch.
                case (TestConditionCode)37:
                case (TestConditionCode)41:
                case (TestConditionCode)43:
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
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)100),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)101),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)102),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 167),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)103),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)104),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 218),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 219),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 225),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 221),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 235),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 236)
                                    ];
                                    break;
                                }
                            // The limited top section shows five properties, in the order 138,
                            // 155, 139, 207, 208.
                            case ReportPropertiesFilterType.TestSummaryTopLimited:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 138),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 155),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 139),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 207),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 208)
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
                case (TestConditionCode)39:
                    {
                        switch (filterFor)
                        {
                            // Six properties: ids 100 and 102, then the run 248 to 251 in
                            // ascending order.
                            case ReportPropertiesFilterType.TestSummaryTop:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)100),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)102),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 248),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 249),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 250),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 251)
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
                                        mlProps.First(r => (int)r.PropertyNameEnum == 142),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)8),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 165),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 166),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 241),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 242),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 237),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 238),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 239),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 240),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 247)
                                    ];
                                    // The lookup runs on the new list, but the object is shared
                                    // with mlProps. The hidden flag therefore also sits on id 8
                                    // wherever else mlProps is used, including the bottom section
                                    // of this condition, which lists id 8 as well. Nothing in this
                                    // method sets IsHidden back to false.
                                    filteredProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)8).IsHidden = true;
                                    break;
                                }
                            // Twelve properties. Ids 138 and 139 come first, then 8, then 108
                            // before 107, then 198 and 199, then 144 to 147 and finally 154.
                            case ReportPropertiesFilterType.TestSummaryBottom:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 138),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 139),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)8),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)108),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)107),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 198),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 199),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 144),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 145),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 146),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 147),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 154)
                                    ];
                                    break;
                                }
                        }

                        break;
                    }
                // Condition 27 handles four sections. Two of them reuse the helpers from
                // conditions 37, 41 and 43 and then drop entries from what those helpers return.
                case (TestConditionCode)27:
                    {
                        switch (filterFor)
                        {
                            // Only three properties, 389, 390 and 218, in that order.
                            case ReportPropertiesFilterType.TestSummaryTop:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 389),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 390),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 218)
                                    ];
                                    break;
                                }
                            // Five properties. Here 232 and 233 sit between 155 and 139, unlike
                            // the limited top section of conditions 37, 41 and 43.
                            case ReportPropertiesFilterType.TestSummaryTopLimited:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 138),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 155),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 232),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 233),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 139)
                                    ];
                                    // Copies the template's unit-of-measure value onto property
                                    // 138 only. The object is shared, so 138 keeps this value
                                    // after the call. The lookup cannot fail, because 138 was put
                                    // into the list just above.
                                    filteredProps.First(r => (int)r.PropertyNameEnum == 138).Som = template.SoM;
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
                                        filteredProps.First(r => (int)r.PropertyNameEnum == 143),
                                        filteredProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)105)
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
                                        filteredProps.First(r => (int)r.PropertyNameEnum == 155),
                                        filteredProps.First(r => (int)r.PropertyNameEnum == 143),
                                        filteredProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)105)
                                    };
                                    foreach (var prop in toRemove)
                                    {
                                        filteredProps.Remove(prop);
                                    }

                                    // Unlike the lookups above, FirstOrDefault tolerates a missing
                                    // 139. When the helper's output has no 139, the header change
                                    // is skipped and the section is still built.
                                    var alternativ = filteredProps.FirstOrDefault(p => (int)p.PropertyNameEnum == 139);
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
                case (TestConditionCode)29:
                    // Seven properties headed by 252, followed by 138, 155, 232, 233, 142 and 253.
                    if (filterFor == ReportPropertiesFilterType.TestSummaryTopLimited)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => (int)r.PropertyNameEnum == 252),
                            mlProps.First(r => (int)r.PropertyNameEnum == 138),
                            mlProps.First(r => (int)r.PropertyNameEnum == 155),
                            mlProps.First(r => (int)r.PropertyNameEnum == 232),
                            mlProps.First(r => (int)r.PropertyNameEnum == 233),
                            mlProps.First(r => (int)r.PropertyNameEnum == 142),
                            mlProps.First(r => (int)r.PropertyNameEnum == 253)
                        ];
                    }
                    break;
                // Section type 24 is the one handled for condition 46.
                case (TestConditionCode)46:
                    // Seven properties, matching condition 29 except for two things. 252 is not at
                    // the front, and 234 is placed between 155 and 232. For example, the third
                    // entry here is 234, where condition 29 has 155.
                    if (filterFor == (ReportPropertiesFilterType)24)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => (int)r.PropertyNameEnum == 138),
                            mlProps.First(r => (int)r.PropertyNameEnum == 155),
                            mlProps.First(r => (int)r.PropertyNameEnum == 234),
                            mlProps.First(r => (int)r.PropertyNameEnum == 232),
                            mlProps.First(r => (int)r.PropertyNameEnum == 233),
                            mlProps.First(r => (int)r.PropertyNameEnum == 142),
                            mlProps.First(r => (int)r.PropertyNameEnum == 253)
                        ];
                    }
                    break;
                // Section type 21 is the one handled for condition 47.
                case (TestConditionCode)47:
                    // Seventeen properties. After 256 and 178, id 100 is placed between the runs
                    // 373 to 377 and 378 to 382. Then come 371 and 372, and 155 and 108 close the
                    // list.
                    if (filterFor == (ReportPropertiesFilterType)21)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => (int)r.PropertyNameEnum == 256),
                            mlProps.First(r => (int)r.PropertyNameEnum == 178),
                            mlProps.First(r => (int)r.PropertyNameEnum == 373),
                            mlProps.First(r => (int)r.PropertyNameEnum == 374),
                            mlProps.First(r => (int)r.PropertyNameEnum == 375),
                            mlProps.First(r => (int)r.PropertyNameEnum == 376),
                            mlProps.First(r => (int)r.PropertyNameEnum == 377),
                            mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)100),
                            mlProps.First(r => (int)r.PropertyNameEnum == 378),
                            mlProps.First(r => (int)r.PropertyNameEnum == 379),
                            mlProps.First(r => (int)r.PropertyNameEnum == 380),
                            mlProps.First(r => (int)r.PropertyNameEnum == 381),
                            mlProps.First(r => (int)r.PropertyNameEnum == 382),
                            mlProps.First(r => (int)r.PropertyNameEnum == 371),
                            mlProps.First(r => (int)r.PropertyNameEnum == 372),
                            mlProps.First(r => (int)r.PropertyNameEnum == 155),
                            mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)108)
                        ];
                    }
                    break;
                // Section type 22 is the one handled for condition 45.
                case (TestConditionCode)45:
                    // Thirteen properties, exactly the middle of condition 47's list in the same
                    // order. Condition 47's first two ids, 256 and 178, and its last two, 155 and
                    // 108, are left out.
                    if (filterFor == (ReportPropertiesFilterType)22)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => (int)r.PropertyNameEnum == 373),
                            mlProps.First(r => (int)r.PropertyNameEnum == 374),
                            mlProps.First(r => (int)r.PropertyNameEnum == 375),
                            mlProps.First(r => (int)r.PropertyNameEnum == 376),
                            mlProps.First(r => (int)r.PropertyNameEnum == 377),
                            mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)100),
                            mlProps.First(r => (int)r.PropertyNameEnum == 378),
                            mlProps.First(r => (int)r.PropertyNameEnum == 379),
                            mlProps.First(r => (int)r.PropertyNameEnum == 380),
                            mlProps.First(r => (int)r.PropertyNameEnum == 381),
                            mlProps.First(r => (int)r.PropertyNameEnum == 382),
                            mlProps.First(r => (int)r.PropertyNameEnum == 371),
                            mlProps.First(r => (int)r.PropertyNameEnum == 372)
                        ];
                    }
                    break;
                // Section type 23 is the one handled for condition 26.
                case (TestConditionCode)26:
                    // Four properties. Note that 233 comes before 232 here, the reverse of the
                    // order used for conditions 27, 29 and 46.
                    if (filterFor == (ReportPropertiesFilterType)23)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => (int)r.PropertyNameEnum == 138),
                            mlProps.First(r => (int)r.PropertyNameEnum == 155),
                            mlProps.First(r => (int)r.PropertyNameEnum == 233),
                            mlProps.First(r => (int)r.PropertyNameEnum == 232)
                        ];
                    }
                    break;
                // Conditions 16, 17 and 18 share section types 4 and 6.
                case (TestConditionCode)16:
                case (TestConditionCode)17:
                case (TestConditionCode)18:
                    {
                        switch (filterFor)
                        {
                            // Seventeen properties. The list starts with 155 and 8, then 106, 104,
                            // and 109 to 114 in ascending order, then 117, 200, 201, 126, 129 and
                            // 132. Id 163 comes last.
                            case (ReportPropertiesFilterType)4:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 155),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)8),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)106),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)104),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)109),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)110),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)111),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)112),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)113),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)114),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)117),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 200),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 201),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)126),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 129),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 132),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 163)
                                    ];
                                    break;
                                }
                            // A four-entry subset: 155, 8, 106 and 107.
                            case (ReportPropertiesFilterType)6:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 155),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)8),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)106),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)107)
                                    ];
                                    break;
                                }
                        }
                        break;
                    }
                // Condition 19 handles the same two section types as conditions 16 to 18, with its
                // own lists.
                case (TestConditionCode)19:
                    {
                        switch (filterFor)
                        {
                            // Seventeen properties, the same count as conditions 16 to 18, but
                            // with 206, 255 and 386 added and a different order. Here 163 sits in
                            // the middle rather than at the end, and 104, 109 and 114 are not
                            // included.
                            case (ReportPropertiesFilterType)4:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 155),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)8),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 206),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 255),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)113),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)106),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)110),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)111),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)112),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 163),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 386),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)117),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 200),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 201),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)126),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 129),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 132)
                                    ];
                                    break;
                                }
                            // Eight properties. Id 104 is placed after 108, and 163 closes the
                            // list.
                            case (ReportPropertiesFilterType)6:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 155),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)8),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 206),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)106),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)107),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)108),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)104),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 163)
                                    ];
                                    break;
                                }
                        }
                        break;
                    }
                // Conditions 20 and 21 handle only section type 5.
                case (TestConditionCode)20:
                case (TestConditionCode)21:
                    // Nine properties in a fixed order that is not ascending: 170, 171, 172, 176,
                    // 173, 175, 168, 174, 388.
                    if (filterFor == (ReportPropertiesFilterType)5)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => (int)r.PropertyNameEnum == 170),
                            mlProps.First(r => (int)r.PropertyNameEnum == 171),
                            mlProps.First(r => (int)r.PropertyNameEnum == 172),
                            mlProps.First(r => (int)r.PropertyNameEnum == 176),
                            mlProps.First(r => (int)r.PropertyNameEnum == 173),
                            mlProps.First(r => (int)r.PropertyNameEnum == 175),
                            mlProps.First(r => (int)r.PropertyNameEnum == 168),
                            mlProps.First(r => (int)r.PropertyNameEnum == 174),
                            mlProps.First(r => (int)r.PropertyNameEnum == 388)
                        ];
                    }
                    break;
                // Condition 3 handles only section type 7.
                case (TestConditionCode)3:
                    // Ten properties. Ids 171 and 172 are placed among the 190 to 197 range, not
                    // beside it: 171 comes second and 172 eighth.
                    if (filterFor == (ReportPropertiesFilterType)7)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => (int)r.PropertyNameEnum == 190),
                            mlProps.First(r => (int)r.PropertyNameEnum == 171),
                            mlProps.First(r => (int)r.PropertyNameEnum == 197),
                            mlProps.First(r => (int)r.PropertyNameEnum == 191),
                            mlProps.First(r => (int)r.PropertyNameEnum == 192),
                            mlProps.First(r => (int)r.PropertyNameEnum == 193),
                            mlProps.First(r => (int)r.PropertyNameEnum == 195),
                            mlProps.First(r => (int)r.PropertyNameEnum == 172),
                            mlProps.First(r => (int)r.PropertyNameEnum == 194),
                            mlProps.First(r => (int)r.PropertyNameEnum == 196)
                        ];
                    }
                    break;
                // Conditions 1 and 2 build grouped sections. Each group's entries get the same
                // GroupNumber, numbered from 1 in the order the groups are appended. Code 2 adds
                // one more group than code 1.
                case (TestConditionCode)1:
                case (TestConditionCode)2:
                    {
                        switch (filterFor)
                        {
                            // Section type 8 starts from an empty list, so only the groups
                            // appended below appear.
                            case (ReportPropertiesFilterType)8:
                                {
                                    filteredProps = new List<MlPropertyInfo>();

                                    List<MlPropertyInfo> group =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)10),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)11),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)8)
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
                                        mlProps.First(r => (int)r.PropertyNameEnum == 184),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)104),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 188),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 185),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)123),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 181),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 183),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)112),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 182),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 180),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)111)
                                    ];
                                    group.ForEach(p => p.GroupNumber = 2);
                                    filteredProps.AddRange(group);

                                    // Only condition 2 appends a third group of five. For example,
                                    // condition 1 returns 3 + 11 = 14 properties here, and
                                    // condition 2 returns 3 + 11 + 5 = 19.
                                    if (t == (TestConditionCode)2)
                                    {
                                        group =
                                        [
                                            mlProps.First(r => (int)r.PropertyNameEnum == 189),
                                            mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)120),
                                            mlProps.First(r => (int)r.PropertyNameEnum == 187),
                                            mlProps.First(r => (int)r.PropertyNameEnum == 186),
                                            mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)110)
                                        ];
                                        group.ForEach(p => p.GroupNumber = 3);
                                        filteredProps.AddRange(group);
                                    }
                                    break;
                                }
                            // Section type 18 is a flat, ungrouped list of nine: 362 to 368, then
                            // 218, then 369. No GroupNumber is written, so these objects keep
                            // whatever group number an earlier call set.
                            case (ReportPropertiesFilterType)18:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 362),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 363),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 364),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 365),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 366),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 367),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 368),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 218),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 369)
                                    ];
                                    break;
                                }
                            // Section type 19 is a grouped variant of section type 8. Id 11 stands
                            // alone in group 1, and ids 179 and 178 form a new group 2. Every
                            // later group number moves up by one.
                            case (ReportPropertiesFilterType)19:
                                {
                                    filteredProps = new List<MlPropertyInfo>();

                                    List<MlPropertyInfo> group =
                                    [
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)11)
                                    ];
                                    group.ForEach(p => p.GroupNumber = 1);
                                    filteredProps.AddRange(group);

                                    // Id 179 is placed before 178 within this group.
                                    group =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 179),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 178)
                                    ];
                                    group.ForEach(p => p.GroupNumber = 2);
                                    filteredProps.AddRange(group);

                                    // This group is section type 8's second group without ids 185
                                    // and 183, leaving nine entries.
                                    group =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 184),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)104),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 188),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)123),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 181),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)112),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 182),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 180),
                                        mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)111)
                                    ];
                                    group.ForEach(p => p.GroupNumber = 3);
                                    filteredProps.AddRange(group);

                                    // As in section type 8, the last group is added only for
                                    // condition 2, here as group 4. Condition 1 returns 1 + 2 + 9
                                    // = 12 properties, and condition 2 returns 12 + 5 = 17.
                                    if (t == (TestConditionCode)2)
                                    {
                                        group =
                                        [
                                            mlProps.First(r => (int)r.PropertyNameEnum == 189),
                                            mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)120),
                                            mlProps.First(r => (int)r.PropertyNameEnum == 187),
                                            mlProps.First(r => (int)r.PropertyNameEnum == 186),
                                            mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)110)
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
                case (TestConditionCode)24:
                case (TestConditionCode)25:
                    // Nine properties are listed, and one of the last two is then hidden, so eight
                    // are shown.
                    if (filterFor == (ReportPropertiesFilterType)9)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => (int)r.PropertyNameEnum == 155),
                            mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)8),
                            mlProps.First(r => (int)r.PropertyNameEnum == 153),
                            mlProps.First(r => (int)r.PropertyNameEnum == 213),
                            mlProps.First(r => (int)r.PropertyNameEnum == 171),
                            mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)126),
                            mlProps.First(r => (int)r.PropertyNameEnum == 259),
                            mlProps.First(r => (int)r.PropertyNameEnum == 260),
                            mlProps.First(r => (int)r.PropertyNameEnum == 261)
                        ];

                        // Every property with id 260 in mlProps is checked, not only the one that
                        // was picked. The First lookup above guarantees at least one exists. For
                        // example, if that 260 has an empty ValueStr, 260 is hidden and 261 is
                        // shown. If it holds text, 261 is hidden instead.
                        if (mlProps.Where(p => (int)p.PropertyNameEnum == 260).Any(p => p.ValueStr.IsNullOrEmpty()))
                        {
                            // The flag is set on the shared object. Nothing in this method clears
                            // it, so it stays set if a later call finds 260 filled.
                            filteredProps.First(p => (int)p.PropertyNameEnum == 260).IsHidden = true;
                        }
                        else
                        {
                            filteredProps.First(p => (int)p.PropertyNameEnum == 261).IsHidden = true;
                        }
                    }
                    break;
                // Conditions 32 and 34 handle only section type 10.
                case (TestConditionCode)32:
                case (TestConditionCode)34:
                    // Eighteen properties in pairs, each base id followed by its partner: 165/265,
                    // 166/266, 239/267, 240/268, 168/269, 262/270, 264/271, 263/272 and 273/274.
                    // The base ids are not in ascending order, for example 264 comes before 263.
                    if (filterFor == (ReportPropertiesFilterType)10)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => (int)r.PropertyNameEnum == 165),
                            mlProps.First(r => (int)r.PropertyNameEnum == 265),
                            mlProps.First(r => (int)r.PropertyNameEnum == 166),
                            mlProps.First(r => (int)r.PropertyNameEnum == 266),
                            mlProps.First(r => (int)r.PropertyNameEnum == 239),
                            mlProps.First(r => (int)r.PropertyNameEnum == 267),
                            mlProps.First(r => (int)r.PropertyNameEnum == 240),
                            mlProps.First(r => (int)r.PropertyNameEnum == 268),
                            mlProps.First(r => (int)r.PropertyNameEnum == 168),
                            mlProps.First(r => (int)r.PropertyNameEnum == 269),
                            mlProps.First(r => (int)r.PropertyNameEnum == 262),
                            mlProps.First(r => (int)r.PropertyNameEnum == 270),
                            mlProps.First(r => (int)r.PropertyNameEnum == 264),
                            mlProps.First(r => (int)r.PropertyNameEnum == 271),
                            mlProps.First(r => (int)r.PropertyNameEnum == 263),
                            mlProps.First(r => (int)r.PropertyNameEnum == 272),
                            mlProps.First(r => (int)r.PropertyNameEnum == 273),
                            mlProps.First(r => (int)r.PropertyNameEnum == 274)
                        ];
                    }
                    break;
                // Condition 33 has three section types. The first also writes plain-language
                // descriptions onto the chosen properties.
                case (TestConditionCode)33:
                    {
                        switch (filterFor)
                        {
                            // Nineteen properties. Ids 277 and 139 lead, followed by a set of ids
                            // from 275 to 292 in a fixed mixed order. Changing this order changes
                            // the printed row order.
                            case (ReportPropertiesFilterType)11:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 277),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 139),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 284),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 275),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 285),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 276),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 286),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 278),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 287),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 281),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 290),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 283),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 292),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 280),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 289),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 279),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 288),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 282),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 291)
                                    ];

                                    // Only ten of the nineteen entries receive a description: 277,
                                    // 139, 275, 276, 278, 281, 283, 280, 279 and 282. The others,
                                    // such as 284 or 291, keep whatever PropertyDescription they
                                    // already had. Each assignment writes to the shared object, so
                                    // the text remains on it after the call.
                                    foreach (var prop in filteredProps)
                                    {
                                        if ((int)prop.PropertyNameEnum == 277)
                                        {
                                            prop.PropertyDescription = "Number of steps";
                                        }
                                        else if ((int)prop.PropertyNameEnum == 139)
                                        {
                                            prop.PropertyDescription = "Velocity of a complete gait cycle";
                                        }
                                        else if ((int)prop.PropertyNameEnum == 275)
                                        {
                                            prop.PropertyDescription = "Stepping rate";
                                        }
                                        else if ((int)prop.PropertyNameEnum == 276)
                                        {
                                            prop.PropertyDescription = "Duration of a complete gait cycle";
                                        }
                                        else if ((int)prop.PropertyNameEnum == 278)
                                        {
                                            prop.PropertyDescription = "Percentage of a gait cycle that both feet are on the ground";
                                        }
                                        else if ((int)prop.PropertyNameEnum == 281)
                                        {
                                            prop.PropertyDescription = "Average % of a gait cycle that either foot is off the ground";
                                        }
                                        else if ((int)prop.PropertyNameEnum == 283)
                                        {
                                            prop.PropertyDescription = "Average % of a gait cycle that either foot is on the ground";
                                        }
                                        else if ((int)prop.PropertyNameEnum == 280)
                                        {
                                            prop.PropertyDescription = "Average % of a gait cycle that either foot is in pre swing phase";
                                        }
                                        else if ((int)prop.PropertyNameEnum == 279)
                                        {
                                            prop.PropertyDescription = "Average % of a gait cycle that either foot is in flat foot phase";
                                        }
                                        else if ((int)prop.PropertyNameEnum == 282)
                                        {
                                            prop.PropertyDescription = "Average % of a gate cycle that either foot is in load response phase";
                                        }
                                    }
                                    break;
                                }
                            // Twenty-five properties in five blocks of five. Each block is four
                            // consecutive ids followed by one id from 313 to 317: 293 to 296 then
                            // 313, 297 to 300 then 314, and so on up to 309 to 312 then 317.
                            case (ReportPropertiesFilterType)12:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 293),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 294),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 295),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 296),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 313),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 297),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 298),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 299),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 300),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 314),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 301),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 302),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 303),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 304),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 315),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 305),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 306),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 307),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 308),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 316),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 309),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 310),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 311),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 312),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 317)
                                    ];
                                    break;
                                }
                            // Nine properties. Id 318 comes first, then ids drawn from the blocks
                            // of section type 12, in descending steps of four: 309, 305, 301, 293,
                            // then 311, 307, 303, 295. Id 297 is not included.
                            case (ReportPropertiesFilterType)13:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 318),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 309),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 305),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 301),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 293),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 311),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 307),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 303),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 295)
                                    ];
                                    break;
                                }
                        }
                        break;
                    }
                // Condition 28 handles only section type 14.
                case (TestConditionCode)28:
                    // Six properties. Ids 10, 11 and 8 are placed between 345 and the pair 346,
                    // 347. No group numbers are set, unlike the similar ids in conditions 1 and 2.
                    if (filterFor == (ReportPropertiesFilterType)14)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => (int)r.PropertyNameEnum == 345),
                            mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)10),
                            mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)11),
                            mlProps.First(r => r.PropertyNameEnum == (ResultPropertiesNames)8),
                            mlProps.First(r => (int)r.PropertyNameEnum == 346),
                            mlProps.First(r => (int)r.PropertyNameEnum == 347)
                        ];
                    }
                    break;
                // Conditions 35 and 36 share section types 15, 16 and 17, each a short fixed list.
                case (TestConditionCode)35:
                case (TestConditionCode)36:
                    {
                        switch (filterFor)
                        {
                            // Six properties: 350 to 352, then 348 and 349, then 357.
                            case (ReportPropertiesFilterType)15:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 350),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 351),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 352),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 348),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 349),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 357)
                                    ];
                                    break;
                                }
                            // Six properties: 353 to 356, then 358 and 359. Id 357 is used by
                            // section type 15 instead.
                            case (ReportPropertiesFilterType)16:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 353),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 354),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 355),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 356),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 358),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 359)
                                    ];
                                    break;
                                }
                            // The smallest section, two properties, 360 and 361.
                            case (ReportPropertiesFilterType)17:
                                {
                                    filteredProps =
                                    [
                                        mlProps.First(r => (int)r.PropertyNameEnum == 360),
                                        mlProps.First(r => (int)r.PropertyNameEnum == 361)
                                    ];
                                    break;
                                }
                        }
                        break;
                    }
                // Condition 48 handles only section type 20. It shows 370 followed by 171, 172 and
                // 165.
                case (TestConditionCode)48:
                    if (filterFor == (ReportPropertiesFilterType)20)
                    {
                        filteredProps =
                        [
                            mlProps.First(r => (int)r.PropertyNameEnum == 370),
                            mlProps.First(r => (int)r.PropertyNameEnum == 171),
                            mlProps.First(r => (int)r.PropertyNameEnum == 172),
                            mlProps.First(r => (int)r.PropertyNameEnum == 165)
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
