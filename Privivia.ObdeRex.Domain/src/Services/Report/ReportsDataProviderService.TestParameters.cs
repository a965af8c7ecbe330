/*
 * Turns one test and its template into an ordered list of label and value rows for a report table.
 * The test's runtime type picks a branch. For sprint tests, the template's test type and condition
 * code then decide which dates, times, distances, loads and thresholds are read from the results,
 * the template properties and the test properties. Every branch fills one working list. A shared
 * metronome row is then appended, and the list is split into a left or a right column, with the
 * right one padded by blank rows to the left one's line count. In comment-only mode none of this
 * runs and the result is a single comment row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Services.Report
{
    [System.ComponentModel.DataObject]
    public partial class ReportsDataProviderService
    {
        /// <summary>
        /// Returns the rows for one column of the parameter table, or one comment row when
        /// commentOnly is set. The template, its test type and its condition are read before
        /// commentOnly is checked, so every call needs a test whose protocol step has a template.
        /// </summary>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select, false)]
        public List<TestParameterObj> GetTestParameters(ITestBase test, bool leftTable, object[] testResults, bool commentOnly)
        {
            // The list handed back to the caller, filled either from the column split of the
            // working list or with the single comment row.
            var returnList = new List<TestParameterObj>();

            // Working list that every branch appends to in display order; inserting a row at an
            // index shifts every later row down, and the column split reads this final order.
            var tempList = new List<TestParameterObj>();

            var template = test.ProtocolStep.Template;
            var templateType = template.TestType.TestTypeId;
            var testCondition = template.Condition.TestConditionId;
            // Captures the current system of measurement so the same value can be written back to
            // the settings just before returning.
            var soM = IoC.Get<ISystemSettings>().SystemOfMeasurement;
            // The template's own measurement system, used only by the stepwise branch when it
            // formats the total distance.
            var templateSom = template.SoM;


            if (!commentOnly)
            {
                // The type checks are tried in this order against the runtime type of the test; a
                // test matching none of them gets no type rows, only the metronome row when its
                // template defines one.
                if (test is SpeedTest)
                {
                    // Date and Time always take the first two rows for speed tests, which the
                    // reaction-time inserts at index 1 below rely on.
                    tempList.Add(new TestParameterObj {Parameter = "Date", ParameterValue = test.Taken.ToShortDateString()});
                    tempList.Add(new TestParameterObj {Parameter = "Time", ParameterValue = test.Taken.ToShortTimeString()});


                    //Display reaction time, run time and the total time.
                    if (new List<TypeOfTest>()
                    {
                        TypeOfTest.SingleSprintTest,
                        TypeOfTest.MultiSprintTest,
                        TypeOfTest.RepeatSprintTest
                    }.Contains(templateType))
                    {
                        // These condition branches run only for the three sprint test types listed
                        // above; any other speed test type goes straight to the start threshold
                        // check after this block.
                        if (testCondition == TestConditionCode.Lfv) //Längd och acceleration
                        {
                            // Declared outside the results check so the total-time step further
                            // down can tell whether a basic result was found.
                            SpeedTestResult basicResults = null;

                            if (test.Results.Any()) //Get r/t from basic results
                            {
                                // Only the first result flagged Basic is used; it carries the
                                // reaction, run and total times for the whole sprint.
                                basicResults = test.Results.Cast<SpeedTestResult>().FirstOrDefault(a => a.Basic);

                                if (basicResults != null)
                                {
                                    if (basicResults.ReactionTime > 0)
                                    {
                                        var reactiontimeParm =
                                            new TestParameterObj {Parameter = "Reaction Time", ParameterValue = basicResults.ReactionTime.ToString(CultureInfo.InvariantCulture) + " ms"};
                                        // Index 1 places Reaction Time between the first two rows,
                                        // giving Date, Reaction Time, Time.
                                        tempList.Insert(1, reactiontimeParm);
                                    }

                                    // Run time goes through TruncateDouble(3) and invariant
                                    // culture, so the decimal separator is always a point whatever
                                    // the user's culture.
                                    tempList.Add(new TestParameterObj
                                    {
                                        Parameter = "Sprint Time",
                                        ParameterValue = basicResults.RunTime.TruncateDouble(3).ToString(CultureInfo.InvariantCulture) + " sec"
                                    });
                                }
                            }

                            var totalDistSingle = 0f;
                            // The parse allows a decimal point but no sign or thousands separator
                            // and always uses invariant culture; on failure the value stays 0 and
                            // the distance row is skipped.
                            float.TryParse(template.GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint,
                                CultureInfo.InvariantCulture, out totalDistSingle);

                            if (totalDistSingle > 0f)
                            {
                                // The distance converter returns the display string, driven by the
                                // options packed into the parameter string.
                                var totalDistanceStr = (string)_distConverter.Convert(totalDistSingle, null, "withUnits|spaced|decimals*2", null);
                                tempList.Add(new TestParameterObj {Parameter = "Total Distance", ParameterValue = totalDistanceStr});
                            }

                            // A basic result supplies Total Time directly; without one, and only
                            // when results exist, the fallback below is used.
                            if (basicResults != null)
                            {
                                tempList.Add(new TestParameterObj
                                {
                                    Parameter = "Total Time",
                                    ParameterValue = basicResults.TotalTime.TruncateDouble(3).ToString(CultureInfo.InvariantCulture) + " sec"
                                });
                            }
                            else if (test.Results.Any())
                            {
                                // Last cannot throw here because this branch is entered only when
                                // Results has an item; the last result's RunTime is rounded to
                                // three decimals, e.g. 6.12345 becomes 6.123, and shown only when
                                // above zero.
                                var totalTime = Math.Round(test.Results.Cast<SpeedTestResult>().Last().RunTime, 3);

                                if (totalTime > 0d)
                                {
                                    tempList.Add(new TestParameterObj {Parameter = "Total Time", ParameterValue = totalTime.ToString(CultureInfo.InvariantCulture) + "sec"});
                                }
                            }

                            // Passed by ref, so AddExtraParams works on the same working list
                            // after every Lfv row is in place.
                            AddExtraParams(ref tempList);
                        }
                        else if (testCondition == TestConditionCode.Ada) //Adaptiv
                        {
                            var totalDistSingle = 0f;
                            // Adaptive sprints show only the configured total distance, and only
                            // when it parses to a value above zero.
                            float.TryParse(template.GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out totalDistSingle);

                            if (totalDistSingle > 0f)
                            {
                                var totalDistanceStr = (string) _distConverter.Convert(totalDistSingle, null, "withUnits|spaced|decimals*2", null);
                                tempList.Add(new TestParameterObj {Parameter = "Total Distance", ParameterValue = totalDistanceStr});
                            }
                        }
                        else if (testCondition == TestConditionCode.Cod) //Change Of Direction
                        {
                            // The cast holds because this code sits inside the SpeedTest branch.
                            var speedTest = (SpeedTest) test;
                            // Called before TotalRunTime is read, so the value checked below comes
                            // after the calculation.
                            speedTest.CalculateResults();

                            if (speedTest.TotalRunTime > 0)
                            {
                                tempList.Add(new TestParameterObj
                                {
                                    Parameter = "Total Time",
                                    ParameterValue = speedTest.TotalRunTime.TruncateDouble(3).ToString(CultureInfo.InvariantCulture) + " sec"
                                });
                            }
                        }
                        else if (testCondition == TestConditionCode.Sst) //Stepwise
                        {
                            var totTime = 0.0;
                            // Unlike the Lfv branch, this reads the basic result without first
                            // checking Results.Any(); FirstOrDefault returns null for an empty
                            // list, and both null checks below handle that case.
                            var basicResults = test.Results.Cast<SpeedTestResult>().FirstOrDefault(a => a.Basic);

                            if (basicResults != null)
                            {
                                if (basicResults.ReactionTime > 0)
                                {
                                    var reactiontimeParm =
                                        new TestParameterObj {Parameter = "Reaction Time", ParameterValue = basicResults.ReactionTime.ToString(CultureInfo.InvariantCulture) + " ms"};
                                    tempList.Insert(1, reactiontimeParm);
                                }

                                tempList.Add(new TestParameterObj
                                {
                                    Parameter = "Sprint Time",
                                    ParameterValue = basicResults.RunTime.TruncateDouble(3).ToString(CultureInfo.InvariantCulture) + " sec"
                                });
                            }

                            var totalDistSingle = 0f;
                            float.TryParse(template.GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out totalDistSingle);

                            if (totalDistSingle > 0f)
                            {
                                // Unlike the other branches, the format string also carries the
                                // template's measurement system, as an integer after ownSom*.
                                var totalDistanceStr = (string)_distConverter.Convert(totalDistSingle, null, $"withUnits|spaced|decimals*2|ownSom*{((int)templateSom)}", null);
                                tempList.Add(new TestParameterObj {Parameter = "Total Distance", ParameterValue = totalDistanceStr});
                            }

                            if (basicResults != null)
                            {
                                tempList.Add(new TestParameterObj
                                {
                                    Parameter = "Total Time",
                                    ParameterValue = (basicResults.TotalTime).TruncateDouble(3).ToString(CultureInfo.InvariantCulture) + " sec"
                                });
                            }
                            else
                            {
                                // Without a basic result, the total is the sum of every result's
                                // IntervalTime, printed without truncation, e.g. intervals 1.5 and
                                // 2.5 give "4 sec".
                                totTime = test.Results.Cast<SpeedTestResult>().Sum(t => t.IntervalTime);

                                if (totTime > 0d)
                                {
                                    tempList.Add(new TestParameterObj {Parameter = "Total Time", ParameterValue = totTime.ToString(CultureInfo.InvariantCulture) + " sec"});
                                }
                            }

                            // Pulling load is read from the test's own properties, not from the
                            // template's.
                            var pullingLoadStr = test.GetProperty("PullingLoad"); //PullingLoad
                            if (!string.IsNullOrEmpty(pullingLoadStr))
                            {
                                var pullingParam = 0f;
                                float.TryParse(pullingLoadStr, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out pullingParam);
                                // The int cast drops the fraction, so a stored 12.7 shows as 12kg;
                                // anything below 1, or an unparsable value, gives 0 and no row.
                                var pullingLoad = (int) pullingParam;

                                if (pullingLoad > 0)
                                {
                                    tempList.Add(new TestParameterObj
                                    {
                                        Parameter = "Pulling Load",
                                        ParameterValue = pullingLoad + "kg"
                                    });
                                }
                            }

                            AddExtraParams(ref tempList);
                        }
                        else if (testCondition == TestConditionCode.Shs)
                        {
                            // Each TryParse leaves its variable at 0 when the property is missing
                            // or is not an integer.
                            int.TryParse(template.GetProperty("Gates"), out var gates);
                            int.TryParse(template.GetProperty("RestTime"), out var restTime);
                            int.TryParse(template.GetProperty("ShuttleRuns"), out var shuttleRun);

                            // Stays empty unless gates is 1 or 2; for any other value no Gates row
                            // appears, yet the Total Distance row below is still added with an
                            // empty value.
                            var tD = "";
                            switch (gates)
                            {
                                case 1:
                                    tempList.Add(new TestParameterObj {Parameter = "Gates", ParameterValue = "Single"});
                                    float.TryParse(template.GetProperty("ShuttleLapLength"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var shuttleLapLength);

                                    // Single-gate distance is the lap length times the number of
                                    // runs, e.g. 20 and 10 give 200, formatted with no decimals.
                                    var totalDistSingle = shuttleLapLength * shuttleRun;
                                    tD = (string) _distConverter.Convert(totalDistSingle, null, "withUnits|spaced|decimals*0", null);
                                    break;
                                case 2:
                                    tempList.Add(new TestParameterObj {Parameter = "Gates", ParameterValue = "Dual"});

                                    // Dual gates use the stored total distance as it is instead of
                                    // computing it from laps.
                                    float.TryParse(template.GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var totalDistDual);

                                    tD = (string) _distConverter.Convert(totalDistDual, null, "withUnits|spaced|decimals*0", null);
                                    break;
                            }

                            // Rest Time, Number of Runs and Total Distance are added without
                            // conditions, so unparsed settings appear as 0 or as blank.
                            tempList.Add(new TestParameterObj {Parameter = "Rest Time", ParameterValue = $"{restTime}sec"});
                            tempList.Add(new TestParameterObj {Parameter = "Number of Runs", ParameterValue = $"{shuttleRun}"});
                            tempList.Add(new TestParameterObj {Parameter = "Total Distance", ParameterValue = tD});

                            // Total time is the sum of all interval times, passed through
                            // TruncateDouble(3) and shown only when above zero.
                            var totTime = test.Results.Cast<SpeedTestResult>().Sum(t => t.IntervalTime);

                            if (totTime > 0d)
                            {
                                tempList.Add(new TestParameterObj
                                {
                                    Parameter = "Total Time",
                                    ParameterValue = totTime.TruncateDouble(3).ToString(CultureInfo.InvariantCulture) + "sec"
                                });
                            }
                        }
                        else if (testCondition == TestConditionCode.Lps) //Läspunkter
                        {
                            if (templateType == TypeOfTest.AgilityTest)
                            {
                                tempList.Add(new TestParameterObj {Parameter = "Turn leg", ParameterValue = test.TurnLeg.ToString()});
                            }
                            // With no results the total time is 0; the largest TotalTime is
                            // shown only when above zero.
                            var totTime = test.Results.Cast<SpeedTestResult>().Select(t => t.TotalTime).DefaultIfEmpty(0d).Max();

                            if (totTime > 0d)
                            {
                                tempList.Add(new TestParameterObj {Parameter = "Total Time", ParameterValue = totTime.TruncateDouble(3).ToString(CultureInfo.InvariantCulture) + "sec"});
                            }
                        }
                        else if (testCondition == TestConditionCode.A180) //180-graders
                        {
                            // The 180-degree test adds up interval times and distances across all
                            // results instead of reading a basic result.
                            var sumTime = test.Results.Cast<SpeedTestResult>().Sum(t => t.IntervalTime);
                            if (sumTime > 0d)
                            {
                                tempList.Add(new TestParameterObj {Parameter = "Total Time", ParameterValue = sumTime.TruncateDouble(3).ToString(CultureInfo.InvariantCulture) + " sec"});
                            }

                            var sumDistance = test.Results.Cast<SpeedTestResult>().Sum(t => t.Distance);
                            // Distance is passed through TruncateFloat(0) and given a fixed " m"
                            // suffix rather than going through the distance converter; Turn leg is
                            // always added after it.
                            tempList.Add(new TestParameterObj {Parameter = "Total Distance", ParameterValue = sumDistance.TruncateFloat(0).ToString(CultureInfo.InvariantCulture) + " m"});
                            tempList.Add(new TestParameterObj {Parameter = "Turn leg", ParameterValue = test.TurnLeg.ToString()});
                        }
                        else if (testCondition == TestConditionCode.Res || testCondition == TestConditionCode.Ovr)
                        {
                            // The template flag picks between velocity control and distance
                            // control for the Res and Ovr conditions.
                            var dynaControlStr = template.DynaVelocityControl ? "Velocity" : "Distance";
                            tempList.Add(new TestParameterObj {Parameter = "Control Mode", ParameterValue = dynaControlStr});

                            if (test.Results.Any())
                            {
                                // With results present, the distance is taken from the last
                                // non-basic result. It is then replaced by MaxDistance when
                                // calculated data exists. With neither, it stays 0 and is still
                                // shown.
                                float totalDistance = 0;

                                if (test.Results.Cast<SpeedTestResult>().Any(t => !t.Basic))
                                {
                                    totalDistance = test.Results.Cast<SpeedTestResult>().Last(t => !t.Basic).Distance;
                                }

                                if (test.CalculatedDataObject != null)
                                {
                                    // The cast expects the calculated data of these tests to be a
                                    // DynaSpeedCalc; any other type throws InvalidCastException.
                                    totalDistance = ((DynaSpeedCalc) test.CalculatedDataObject).MaxDistance;
                                }

                                var maxDistanceStr = (string) _distConverter.Convert(totalDistance, null, "withUnits|spaced|decimals*2", null);
                                var prm = new TestParameterObj {Parameter = "Total Distance", ParameterValue = maxDistanceStr};
                                tempList.Add(prm);
                                // Finds the row just added. For example, with Date, Time and
                                // Control Mode already present it returns 3, so inserting at 3
                                // places Reaction Time there and moves Total Distance to 4.
                                var indexPrm = tempList.IndexOf(prm); //Get current index

                                //Get basic results and insert reaction time first
                                var basicResults = test.Results.Cast<SpeedTestResult>().FirstOrDefault(a => a.Basic);

                                if (basicResults != null)
                                {
                                    if (basicResults.ReactionTime > 0)
                                    {
                                        var rtPrm = new TestParameterObj {Parameter = "Reaction Time", ParameterValue = basicResults.ReactionTime.ToString(CultureInfo.InvariantCulture) + " ms"};
                                        tempList.Insert(indexPrm, rtPrm);
                                    }

                                    tempList.Add(new TestParameterObj
                                    {
                                        Parameter = "Sprint Time",
                                        ParameterValue = basicResults.RunTime.TruncateDouble(3).ToString(CultureInfo.InvariantCulture) + " sec"
                                    });
                                }
                            }

                            // Only templates with a selectable load show the start load, given
                            // both in kilograms and as a percent of body weight.
                            if (template.DynaSelectableLoad)
                            {
                                var startLoadKStr = test.GetProperty("StartLoadK");
                                string startLoadPStr = "";
                                // The percent part is reformatted to one decimal in the current
                                // culture and left empty if it does not parse, e.g. K "40" and P
                                // "50" give "40 Kg | 50.0 % of BW".
                                if (float.TryParse(test.GetProperty("StartLoadP"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var startLoadP))
                                {
                                    startLoadPStr = startLoadP.ToString("0.0");
                                }

                                var startLoadStr = startLoadKStr + " Kg | " + startLoadPStr + " % of BW";
                                tempList.Add(new TestParameterObj {Parameter = "Start Load", ParameterValue = startLoadStr});

                                if (template.DynaVelocityControl)
                                {
                                    // Under velocity control, the load at maximum velocity is
                                    // shown from both stored strings exactly as saved, without
                                    // parsing.
                                    var maxVelLoadStr = test.GetProperty("MaxVelLoadK");
                                    var maxVelLoadStrP = test.GetProperty("MaxVelLoadP");
                                    var maxVelLoadStria = maxVelLoadStr + " Kg | " + maxVelLoadStrP + " % of BW";
                                    tempList.Add(new TestParameterObj {Parameter = "Load at Max Velocity", ParameterValue = maxVelLoadStria});
                                }
                            }

                            AddExtraParams(ref tempList);
                        }
                    }

                    // Runs after the sprint block, so for these conditions Start Threshold follows
                    // every other row, including the extra parameters. It is parsed with the
                    // invariant culture and added only when parsing succeeds.
                    if (testCondition == TestConditionCode.Lfv || testCondition == TestConditionCode.Res || testCondition == TestConditionCode.Ovr)
                    {
                        if (float.TryParse(test.GetProperty("StartThreshold"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var startThreshold))
                        {
                            tempList.Add(new TestParameterObj {Parameter = "Start Threshold", ParameterValue = startThreshold.ToString(CultureInfo.InvariantCulture) + " m/s"});
                        }
                    }
                }
                else if (test is IsometricStrengthTest)
                {
                    tempList.Add(new TestParameterObj {Parameter = "Date", ParameterValue = test.Taken.ToShortDateString()});
                    // Gender and age come from the person linked to the test rather than from the
                    // template.
                    tempList.Add(new TestParameterObj {Parameter = "Gender", ParameterValue = test.Person.Gender.ToString()});
                    tempList.Add(new TestParameterObj {Parameter = "Age", ParameterValue = test.PersonAge.ToString()});
                    // Body weight is formatted with two decimals and no unit.
                    tempList.Add(new TestParameterObj {Parameter = "Body Weight", ParameterValue = test.UsedWeight.ToString("0.00")});

                    // Defaults to 0, which is shown as the threshold when IsoThreshold is missing
                    // or is not an integer.
                    var th = 0;
                    var threshold = test.ProtocolStep.Template.GetProperty("IsoThreshold");
                    if (!threshold.IsNullOrEmpty())
                    {
                        int.TryParse(threshold, out th);
                    }

                    tempList.Add(new TestParameterObj {Parameter = "Threshold", ParameterValue = th.ToString()});
                }
                else if (test is DynamicStrengthTest)
                {
                    // Percentage of body weight included in the load, combined with the used
                    // weight for the final load row in both layouts.
                    var bodyWeightIncluded = template.BodyWeightIncluded;
                    var bodyWeight = test.UsedWeight;

                    // The End condition gets the fuller layout with time, defined duration and
                    // optional concentric and eccentric loads; every other condition gets the
                    // short layout.
                    if (testCondition != TestConditionCode.End)
                    {
                        // Dynamic load type gets Date and Side rows, while any other load type
                        // gets Total and External Load instead; a test never gets both pairs in
                        // this layout.
                        var isBilateral = template.LoadType == TestLoadType.Dynamic;

                        if (isBilateral)
                        {
                            tempList.Add(new TestParameterObj {Parameter = "Date", ParameterValue = test.Taken.ToShortDateString()});
                            tempList.Add(new TestParameterObj {Parameter = "Side", ParameterValue = test.TestSide.ToString()});
                        }

                        if (!isBilateral)
                        {
                            var loadStr1 = test.ExternalLoadGui;
                            var loadStr2 = test.TotalLoadGui;
                            tempList.Add(new TestParameterObj {Parameter = "Total Load", ParameterValue = loadStr2 + "Kg"});
                            tempList.Add(new TestParameterObj {Parameter = "External Load", ParameterValue = loadStr1 + "Kg"});
                        }

                        // The load is weight times percent over 100, rounded to one decimal, e.g.
                        // 70% of 80 kg gives "70% / 56Kg".
                        tempList.Add(new TestParameterObj {Parameter = "Load As Percentage Of Body Weight", ParameterValue = $"{bodyWeightIncluded}% / {Math.Round(bodyWeight * bodyWeightIncluded / 100f, 1)}Kg"});
                    }
                    else
                    {
                        var hasMainSensor = template.IsDynaMainSensor();
                        var hasVariableLoad = template.LoadType == TestLoadType.Multiple;

                        tempList.Add(new TestParameterObj {Parameter = "Date", ParameterValue = test.Taken.ToShortDateString()});
                        tempList.Add(new TestParameterObj {Parameter = "Time", ParameterValue = test.Taken.ToShortTimeString()});

                        // A missing or non-integer ExecutionTime shows "---" in place of the
                        // duration.
                        if (int.TryParse(template.GetProperty("ExecutionTime"), out var executionTime))
                        {
                            tempList.Add(new TestParameterObj {Parameter = "Defined test duration", ParameterValue = $"{executionTime} sec"});
                        }
                        else
                        {
                            tempList.Add(new TestParameterObj {Parameter = "Defined test duration", ParameterValue = "---"});
                        }

                        tempList.Add(new TestParameterObj {Parameter = "Side", ParameterValue = test.TestSide.ToString()});

                        var loadStr1 = test.ExternalLoadGui;
                        var loadStr2 = test.TotalLoadGui;

                        // Concentric and eccentric loads appear only for a main-sensor template
                        // with multiple load type, and only when both forces parse in the invariant
                        // culture.
                        if (hasMainSensor && hasVariableLoad)
                        {
                            if (double.TryParse(test.GetProperty("ConcentricForce"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var concForce) && double.TryParse(test.GetProperty("EccentricForce"), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var eccForce))
                            {
                                // Both forces are divided by the same constant and then shown with
                                // one decimal under a Kg label.
                                concForce /= 9.806650161743164;
                                eccForce /= 9.806650161743164;

                                tempList.Add(new TestParameterObj {Parameter = "Concentric Load", ParameterValue = $"{concForce:0.0}Kg"});
                                tempList.Add(new TestParameterObj {Parameter = "Eccentric Load", ParameterValue = $"{eccForce:0.0}Kg"});
                            }
                        }

                        tempList.Add(new TestParameterObj {Parameter = "Total Load", ParameterValue = loadStr2 + "Kg"});
                        tempList.Add(new TestParameterObj {Parameter = "External Load", ParameterValue = loadStr1 + "Kg"});
                        tempList.Add(new TestParameterObj {Parameter = "Load As Percentage Of Body Weight", ParameterValue = $"{bodyWeightIncluded}% / {Math.Round(bodyWeight * bodyWeightIncluded / 100f, 1)}Kg"});
                    }
                }
                else if (test is GaitPhasesTest)
                {
                    tempList.Add(new TestParameterObj {Parameter = "Date", ParameterValue = test.Taken.ToShortDateString()});
                    tempList.Add(new TestParameterObj {Parameter = "Time", ParameterValue = test.Taken.ToShortTimeString()});
                }
                else if (test is JumpTest)
                {
                    // Cmv, Sj, Cj and Lj show the date; jump tests whose condition is in neither
                    // list get no rows from this branch.
                    if (new List<TestConditionCode>()
                    {
                        TestConditionCode.Cmv,
                        TestConditionCode.Sj,
                        TestConditionCode.Cj,
                        TestConditionCode.Lj
                    }.Contains(testCondition))
                    {
                        tempList.Add(new TestParameterObj {Parameter = "Date", ParameterValue = test.Taken.ToShortDateString()});

                        if (testCondition == TestConditionCode.Lj)
                        {
                            if (test.Results.Any())
                            {
                                // Only Lj adds an external load, read from the first result; the
                                // Any check guarantees there is a first result to read.
                                tempList.Add(new TestParameterObj {Parameter = "External Load", ParameterValue = $"{test.Results.FirstOrDefault().ExternalLoad} Kg"});
                            }
                        }
                    }
                    else if (new List<TestConditionCode>()
                    {
                        TestConditionCode.Spj,
                        TestConditionCode.Dlj
                    }.Contains(testCondition))
                    {
                        // The Spj and Dlj variants also show the time and the tested side.
                        tempList.Add(new TestParameterObj {Parameter = "Date", ParameterValue = test.Taken.ToShortDateString()});
                        tempList.Add(new TestParameterObj {Parameter = "Time", ParameterValue = test.Taken.ToShortTimeString()});
                        tempList.Add(new TestParameterObj {Parameter = "Side", ParameterValue = test.TestSide.ToString()});
                    }
                }
                else if (test is JointFlexibilityTest)
                {
                    tempList.Add(new TestParameterObj {Parameter = "Date", ParameterValue = test.Taken.ToShortDateString()});
                    tempList.Add(new TestParameterObj {Parameter = "Time", ParameterValue = test.Taken.ToShortTimeString()});
                    tempList.Add(new TestParameterObj {Parameter = "Side", ParameterValue = test.TestSide.ToString()});
                }
                else if (test is PosturalSwayTest)
                {
                    tempList.Add(new TestParameterObj {Parameter = "Date", ParameterValue = test.Taken.ToShortDateString()});
                    tempList.Add(new TestParameterObj {Parameter = "Time", ParameterValue = test.Taken.ToShortTimeString()});

                    // Same duration rule as the endurance layout: a missing or non-integer
                    // ExecutionTime shows "---".
                    if (int.TryParse(template.GetProperty("ExecutionTime"), out var executionTime))
                    {
                        tempList.Add(new TestParameterObj {Parameter = "Defined test duration", ParameterValue = $"{executionTime} sec"});
                    }
                    else
                    {
                        tempList.Add(new TestParameterObj {Parameter = "Defined test duration", ParameterValue = "---"});
                    }

                    tempList.Add(new TestParameterObj {Parameter = "Side", ParameterValue = test.TestSide.ToString()});
                }
                else if (test is RunningEconomyTest)
                {
                    tempList.Add(new TestParameterObj {Parameter = "Date", ParameterValue = test.Taken.ToShortDateString()});
                    tempList.Add(new TestParameterObj {Parameter = "Time", ParameterValue = test.Taken.ToShortTimeString()});

                    var numberOfSteps = 0;

                    if (test.Results.Any())
                    {
                        //Remove the 10% first and 10% last steps.
                        var resultsCount = test.Results.Count;
                        // Math.Round rounds halves to even by default. With 25 results, 2.5 rounds
                        // to 2, so 25 minus 4 gives 21 steps. With 15 results, 1.5 rounds to 2,
                        // giving 11. With no results the count stays 0.
                        double perc = Math.Round(resultsCount * 10.0 / 100.0, 0);
                        numberOfSteps = resultsCount - (int) (perc * 2.0);
                    }

                    tempList.Add(new TestParameterObj {Parameter = "Number Of Steps", ParameterValue = $"{numberOfSteps}"});
                }
                else if (test is ContactTimeTest)
                {
                    tempList.Add(new TestParameterObj {Parameter = "Date", ParameterValue = test.Taken.ToShortDateString()});
                    tempList.Add(new TestParameterObj {Parameter = "Time", ParameterValue = test.Taken.ToShortTimeString()});
                }

                // The metronome row applies to every test type and is appended after the type
                // rows, but only when MetronomePeriod is set.
                var metronomePeriod = template.GetProperty("MetronomePeriod");
                var metroStr = string.Empty;

                if (!metronomePeriod.IsNullOrEmpty())
                {
                    // The period is parsed and written back in invariant culture; a failed parse
                    // leaves dbl at 0, so "0" is shown.
                    double.TryParse(metronomePeriod, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var dbl);
                    metroStr = dbl.ToString(CultureInfo.InvariantCulture);

                    // The same variable is reused for the Hertz and reps-per-minute properties,
                    // and each one present is appended after a slash, e.g. 0.5, 2 and 120 give
                    // "0.5/2/120".
                    metronomePeriod = template.GetProperty("MetronomeHertz");

                    if (!string.IsNullOrEmpty(metronomePeriod))
                    {
                        double.TryParse(metronomePeriod, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dbl);
                        metroStr += "/" + dbl.ToString(CultureInfo.InvariantCulture);
                    }

                    metronomePeriod = template.GetProperty("MetronomeRepsPerMin");

                    if (!string.IsNullOrEmpty(metronomePeriod))
                    {
                        double.TryParse(metronomePeriod, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dbl);
                        metroStr += "/" + dbl.ToString(CultureInfo.InvariantCulture);
                    }

                    tempList.Add(new TestParameterObj {Parameter = "Metronome", ParameterValue = metroStr});
                }


                // For the left table only the first tuple element of LeftRight, the row list, is
                // kept.
                if (leftTable)
                {
                    returnList = LeftRight(leftTable, ref tempList).Item1;
                }
                else
                {
                    // For the right table, the left split is run first and then the right split,
                    // both on the same ref list, so the two line counts can be compared.
                    var (listLeft, lineCountLeft) = LeftRight(true, ref tempList);    
                    var (listRight, lineCountRight) = LeftRight(leftTable, ref tempList);

                    // For example, 5 left lines against 3 right lines adds 2 empty rows; when the
                    // right side is longer, nothing is removed.
                    var missingLines = lineCountLeft - lineCountRight;

                    if (missingLines > 0)
                    {
                        for (var i = 0; i < missingLines; i++)
                        {
                            listRight.Add(new TestParameterObj {Parameter = "", ParameterValue = ""});
                        }
                    }

                    returnList = listRight;
                }
            }
            else
            {
                // Comment-only mode skips every parameter row and returns exactly one row, either
                // the comment or a "NoComment" placeholder with an empty value.
                var testComment = test.Comment;

                if (!testComment.IsNullOrEmpty())
                {
                    returnList.Add(new TestParameterObj { Parameter = "Comment", ParameterValue = testComment });
                }
                else
                {
                    returnList.Add(new TestParameterObj { Parameter = "NoComment", ParameterValue = "" });
                }

            }

            // Writes the measurement system captured at the start back to the settings, in both
            // modes, before returning.
            IoC.Get<ISystemSettings>().SystemOfMeasurement = soM;
            return returnList;

            // The row the loaded sprint variants add after their own: the external load, when set.
            void AddExtraParams(ref List<TestParameterObj> list)
            {
                if (test is TestBase testBase && testBase.ExternalLoad > 0)
                {
                    list.Add(new TestParameterObj {Parameter = "External Load", ParameterValue = testBase.ExternalLoad + "kg"});
                }
            }

            // The left column takes the first half of the rows (the larger half when their number
            // is odd), the right column the rest; the count is that of the rows returned.
            (List<TestParameterObj>, int) LeftRight(bool left, ref List<TestParameterObj> list)
            {
                var half = (list.Count + 1) / 2;
                var rows = left ? list.Take(half).ToList() : list.Skip(half).ToList();
                return (rows, rows.Count);
            }
        }
    }
}
