/*
 * Gathers a finished test, its person and its protocol template into a single-row DataTable of
 * shared details for a printed report. It first reads the template properties and the test's own
 * properties into local strings and numbers. A type switch fills fields that only running-economy,
 * speed and poling tests have, and those fields stay empty or zero for other tests. Finally it
 * declares the columns and adds one row whose values are given in the same order as the columns.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Services.Report;

/// <summary>
/// The DataObject attribute and the Select-typed DataObjectMethod below expose this class and
/// method to data-source tools that look for these attributes.
/// </summary>
public partial class ReportsDataProviderService
{
    private string _parameter;

    [DataObjectMethod(DataObjectMethodType.Select, false)]
    public DataTable GetCommonData(TestBase test, string organization)
    {
        // The table always holds one row, so report fields can bind directly to its columns.
        var dt = new DataTable();
        var person = test.Person;
        var template = test.ProtocolStep.Template;
        var conditionCode = template.Condition.Code;
        var testTypeId = template.TestType.TestTypeId;
        var metrnome = template.GetProperty("MetronomePeriod");
        var metrnomeS = string.Empty;
        // The Hertz and reps-per-minute values are appended only when a period exists, giving
        // "period/hertz/reps", for example 0.5, 2 and 120 give "0.5/2/120". A value that fails to
        // parse leaves hz at 0, so it prints as "0".
        if (!string.IsNullOrEmpty(metrnome))
        {
            double hz;
            double.TryParse(metrnome, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out hz);
            metrnomeS = hz.ToString(CultureInfo.InvariantCulture);
            metrnome = template.GetProperty("MetronomeHertz");
            if (!string.IsNullOrEmpty(metrnome))
            {
                double.TryParse(metrnome, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out hz);
                metrnomeS = $"{metrnomeS}/{hz.ToString(CultureInfo.InvariantCulture)}";
            }
            metrnome = template.GetProperty("MetronomeRepsPerMin");
            if (!string.IsNullOrEmpty(metrnome))
            {
                double.TryParse(metrnome, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out hz);
                metrnomeS = $"{metrnomeS}/{hz.ToString(CultureInfo.InvariantCulture)}";
            }
        }
        var testIdType = template.TestType.TestTypeId;
        var testType = template.TestType.Name;
        var conditionName = template.Condition.Name;
        var exercise = template.Condition.Code;
        var description = template.Description;
        var side = test.TestSide.ToString();
        var comment = test.Comment;
        var testTaken = test.Taken;
        var testDate = test.Taken.ToShortDateString();
        var testTime = test.Taken.ToShortTimeString();
        // If ExecutionTime is missing or not an integer, TryParse leaves testDuration at 0.
        int.TryParse(template.GetProperty("ExecutionTime"), out var testDuration);
        var external = template.LoadType == TestLoadType.Dynamic;
        var usedLoad = test.UsedWeight;
        var bodyWeightPercentage = template.BodyWeightIncluded;
        // With BodyWeightIncluded 50 and usedLoad 80 this reads "50% / 40Kg", and the kilograms
        // are rounded to one decimal.
        var percentageString = $"{bodyWeightPercentage}% / {Math.Round(usedLoad * bodyWeightPercentage / 100f, 1)}Kg";
        var externalLoad = 0f;
        var totalLoad = 0d;
        // For Dynamic load templates, ExternalLoad and TotalLoad are left at 0 in the row.
        if (!external)
        {
            // External load adds a share of usedLoad, scaled by BodyWeightPercentage, to the
            // test's own external load. The total then adds a second share scaled by
            // BodyWeightIncluded.
            externalLoad = test.ExternalLoad + (usedLoad * template.BodyWeightPercentage / 100f);
            totalLoad = externalLoad + (usedLoad * bodyWeightPercentage / 100f);
        }
        var numberOfSteps = 0;
        var startMode = string.Empty;
        var totalDistance = string.Empty;
        var totalTime = string.Empty;
        var poleLength = string.Empty;
        var dynamicMode = string.Empty;
        var pullingLoad = 0;
        var startLoad = string.Empty;
        var maxVelLoad = string.Empty;
        switch (test)
        {
            case RunningEconomyTest:
                var steps = test.Results.Count;
                // Ten percent of the results, rounded, are dropped from each end. 47 results give
                // 4.7, which rounds to 5, so 37 steps remain. Math.Round rounds halves to even, so
                // 45 results give 4.5, which rounds to 4, so 37 steps remain.
                var heat = Math.Round(steps * 10 / 100d, 0);
                numberOfSteps = (int)(steps - (heat * 2));
                break;
            case SpeedTest:
                if (testIdType == TypeOfTest.SingleSprintTest || testIdType == TypeOfTest.AgilityTest)
                {
                    // Only these condition codes read total distance, start mode, summed time and
                    // pulling load from properties.
                    if (conditionCode == "SST" || conditionCode == "SHS" || conditionCode == "A180")
                    {
                        var totalDistanceValue = 0f;
                        float.TryParse(template.GetProperty("TotalDistance"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out totalDistanceValue);
                        var startModes = (StartModes)int.Parse(template.GetProperty("StartMode"));
                        // The regex puts a space wherever a lowercase letter is followed by an
                        // uppercase one, so a name shaped like AbCd prints as "Ab Cd".
                        startMode = Regex.Replace(startModes.ToString(), "([a-z])([A-Z])", "$1 $2");
                        // The distance is formatted with the current culture, while totalTime
                        // below uses the invariant culture.
                        totalDistance = totalDistanceValue.ToString();
                        try
                        {
                            // Cast throws if any result is not a SpeedTestResult. The catch then
                            // logs a warning and leaves totalTime empty, so the report is still
                            // built.
                            totalTime = test.Results.Cast<SpeedTestResult>().Sum(t => t.IntervalTime).ToString(CultureInfo.InvariantCulture);
                        }
                        catch (Exception ex)
                        {
                            IoC.Get<Castle.Core.Logging.ILogger>().Warn($"Error calculating total time: {ex.Message}");
                        }

                        var pulling = test.GetProperty("PullingLoad");
                        if (!string.IsNullOrEmpty(pulling))
                        {
                            var value = 0f;
                            float.TryParse(pulling, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value);
                            // The parsed load is truncated toward zero, so 7.9 becomes 7. An empty
                            // or unparsable property leaves it at 0.
                            pullingLoad = (int)value;
                        }
                    }
                    else if (conditionCode == "RBAS" || conditionCode == "OBAS" || conditionCode == "RES" || conditionCode == "OVR")
                    {
                        // The Any check keeps Last from throwing when there are no results. The
                        // final interval's Distance is taken as the total, formatted to two
                        // decimals.
                        if (test.Results.Any())
                        {
                            totalDistance = test.Results.Cast<SpeedTestResult>().Last().Distance.ToString("0.00");
                        }
                        
                        // The control mode depends only on the velocity flag. The start and
                        // max-velocity load texts are filled only when a selectable load is
                        // enabled.
                        dynamicMode = template.DynaVelocityControl ? "Velocity" : "Distance";
                        if (template.DynaSelectableLoad)
                        {
                            var startLoadK = test.GetProperty("StartLoadK");
                            var startLoadP = "";
                            if(float.TryParse(test.GetProperty("StartLoadP"), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var val))
                            {
                                startLoadP = val.ToString("0.0");
                            }
                            // A start load of 12 and a parsed percentage of 15 read "12 Kg | 15.0
                            // % of BW". If StartLoadP does not parse, that slot is blank.
                            startLoad = $"{startLoadK} Kg | {startLoadP} % of BW";
                            if (template.DynaVelocityControl)
                            {
                                var maxVelLoadK = test.GetProperty("MaxVelLoadK");
                                var maxVelLoadP = test.GetProperty("MaxVelLoadP");
                                // Both max-velocity values are inserted as raw property text,
                                // without parsing or reformatting.
                                maxVelLoad = $"{maxVelLoadK} Kg | {maxVelLoadP} % of BW";
                            }
                        }
                    }
                }
                break;
            case PolingTest:
                // Only the first poling result's pole length is reported.
                poleLength = test.Results.Cast<PolingTestResult>().FirstOrDefault()?.PoleLength.ToString() ?? string.Empty;
                break;
        }

        // DataRowCollection.Add takes values by position. Any column added, removed or reordered
        // here needs the same change in the value list below, or values land in the wrong columns
        // or fail type conversion.
        dt.Columns.Add("Logo", typeof(Uri));
        dt.Columns.Add("PersonName", typeof(string));
        dt.Columns.Add("PersonPid", typeof(string));
        dt.Columns.Add("PersonFid", typeof(string));
        dt.Columns.Add("PersonAge", typeof(int));
        dt.Columns.Add("PersonGender", typeof(string));
        dt.Columns.Add("TestTaken", typeof(DateTime));
        dt.Columns.Add("TestDate", typeof(string));
        dt.Columns.Add("TestTime", typeof(string));
        dt.Columns.Add("Metronome", typeof(string));
        dt.Columns.Add("Exercise", typeof(string));
        dt.Columns.Add("TestTypeId", typeof(int));
        dt.Columns.Add("TestType", typeof(string));
        dt.Columns.Add("TestCondition", typeof(string));
        dt.Columns.Add("TestConditionCode", typeof(string));
        dt.Columns.Add("TestDescription", typeof(string));
        dt.Columns.Add("Comment", typeof(string));
        dt.Columns.Add("Side", typeof(string));
        dt.Columns.Add("TestDuration", typeof(int));
        dt.Columns.Add("ExternalLoad", typeof(double));
        dt.Columns.Add("PercentageLoad", typeof(double));
        dt.Columns.Add("PercentageLoadString", typeof(string));
        dt.Columns.Add("TotalLoad", typeof(double));
        dt.Columns.Add("Organization", typeof(string));
        // NumberOfSteps is a string column but receives an int. The DataTable converts the value
        // when the row is added.
        dt.Columns.Add("NumberOfSteps", typeof(string));
        dt.Columns.Add("StartMode", typeof(string));
        dt.Columns.Add("TotalDistance", typeof(string));
        dt.Columns.Add("TotalTime", typeof(string));
        dt.Columns.Add("PoleLength", typeof(string));
        dt.Columns.Add("DynaControlMode", typeof(string));
        dt.Columns.Add("PullingLoad", typeof(int));
        dt.Columns.Add("StartLoad", typeof(string));
        dt.Columns.Add("MaxVelLoad", typeof(string));
        dt.Columns.Add("NoComment", typeof(bool));

        // The logo is given as a relative component Uri. The report resolves it against the
        // application's resources.
        dt.Rows.Add(new Uri("/Privivia.ObdeRex;component/Images/close.png", UriKind.Relative),
            person.Name,
            person.Pid ?? "",
            person.Fid ?? "",
            person.Age,
            person.Gender.ToString(),
            testTaken,
            testDate,
            testTime,
            metrnomeS,
            template.System ? template.SubName : template.Name,
            testTypeId,
            testType,
            conditionName,
            exercise,
            description,
            comment,
            side,
            testDuration,
            externalLoad,
            bodyWeightPercentage,
            percentageString,
            totalLoad,
            organization,
            numberOfSteps,
            startMode,
            totalDistance,
            totalTime,
            poleLength,
            dynamicMode,
            pullingLoad,
            startLoad,
            maxVelLoad,
            comment.IsNullOrEmpty());
        // The row's last value sets NoComment from comment.IsNullOrEmpty(), which the report can
        // use to hide the comment area.
        return dt;
    }
}
