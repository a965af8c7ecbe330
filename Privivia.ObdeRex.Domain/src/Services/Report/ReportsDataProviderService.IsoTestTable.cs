/*
 * Turns one isometric strength test into report rows for a chosen side mode. The method first
 * picks which results to show, then fills in any missing result times from the test's own time. It
 * then wraps each result in a row container. When both a left and a right result are shown, it
 * adds one more row holding the left/right differences.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports.DataEntities;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces;

namespace Privivia.ObdeRex.Domain.Services.Report
{

    
    public partial class ReportsDataProviderService
    {
	    [DataObjectMethod(DataObjectMethodType.Select, false)]
	    [Obsolete("use another GetIsometricTableData")]
	    public List<IsoTestResultDataContainer> GetIsoTestTableData(object test, string testSide)
	    {
		    var result = new List<IsoTestResultDataContainer>();

		    // Any input that is not an isometric strength test yields an empty list.
		    if (test is not IsometricStrengthTest isoTest) return result;

		    // Lower-casing makes mode matching case-insensitive, and any string other than "both"
		    // or "leftright" falls to the default branch.
		    string side = testSide.ToLower();
		    List<IsometricStrengthTestResult> testResults = new List<IsometricStrengthTestResult>();

		    if (side.Equals("both") && !isoTest.Results.Any(r => r.Side == TestSide.Both))
			    return result;

		    // Returns early only when neither a left nor a right result exists.
		    if (side.Equals("leftright") && !isoTest.Results.Any(r => r.Side == TestSide.Left) && !isoTest.Results.Any(r => r.Side == TestSide.Right))
			    return result;

		    switch (side)
		    {
			    case "both":
				    //one result + biggest push for both legs
				    testResults.Add(isoTest.Results.Where(t => t.Side == TestSide.Both)
					    .Cast<IsometricStrengthTestResult>().MaxBy(r => r.MaximumForce)); //first max result amount push points to discard side problems

				    if (testResults.Any())
				    {
					    // The test number of the strongest both-legs push picks which left and
					    // right results are paired with it.
					    int testResultNumber = testResults.First().TestNumber; //the one with the max value points towards the right number

					    testResults.Add(isoTest.Results.Cast<IsometricStrengthTestResult>()
						    .Where(t => t.Side == TestSide.Left && t.TestNumber == testResultNumber).MaxBy(r => r.MaximumForce));
					    testResults.Add(isoTest.Results.Cast<IsometricStrengthTestResult>()
						    .Where(t => t.Side == TestSide.Right && t.TestNumber == testResultNumber).MaxBy(r => r.MaximumForce));
					    testResults.RemoveAll(r => r == null);
				    }
				    break;
			    case "leftright":
				    //largest of left/right leg for printing, not for calculations
				    var leftRightGroups = isoTest.Results
					    .Cast<IsometricStrengthTestResult>()
					    .GroupBy(t => t.TestNumber)
					    .Where(g => g.All(e => e.Side != TestSide.Both))
					    .SelectMany(t => t)
					    .GroupBy(r => r.Side);

				    // Keeps the strongest result per side.
				    testResults.AddRange(leftRightGroups.Select(rGroup => rGroup.ToList().MaxBy(r => r.MaximumForce)));
				    // Sorting by side keeps the row order independent of grouping order.
				    testResults = testResults.OrderBy(r => r.Side).ToList();
				    break;
			    default:
				    //results from all tests, even if they are not displayed, for calculating rel strengths
				    testResults = isoTest.Results.Cast<IsometricStrengthTestResult>().ToList();
				    break;
		    }

		    if (!testResults.Any()) return result;
		    // Start is treated as a millisecond offset. If the earliest Start is 1000 and a
		    // result's Start is 4500, its Taken becomes the test's Taken plus 3500 ms. This step
		    // changes the result objects in place, so it must run before the rows are built.
		    var firstTestStart = isoTest.Results.Cast<IsometricStrengthTestResult>().OrderBy(t => t.Start).First().Start;
		    foreach (var testResult in testResults)
		    {
			    if (testResult.Taken == DateTime.MinValue) {
				    testResult.Taken = isoTest.Taken.AddMilliseconds(testResult.Start - firstTestStart);
			    }
		    }

		    foreach (IsometricStrengthTestResult r in testResults)
		    {
			    result.Add(new IsoTestResultDataContainer(r));
		    }

		    //add Relative Strengths per test number if there are both legs tested.
		    if ((side.Equals("both") && testResults.Count() == 3) || (side.Equals("leftright") && result.Count == 2))
		    {
			    var leftResult = testResults.FirstOrDefault(r => r.Side == TestSide.Left);
			    var rightResult = testResults.FirstOrDefault(r => r.Side == TestSide.Right);
			    if (leftResult != null && rightResult != null)
			    {
				    var data = DateTime.Now;
				    var leg = TestSide.All;
				    // Each difference is 100 times the natural log of the left value over the
				    // right one, so equal legs give 0.
				    var force = (float)Math.Log(leftResult.MaximumForce / rightResult.MaximumForce) * 100;
				    var timeToMaximum = (float)Math.Log(leftResult.TimeToMaximumForce / rightResult.TimeToMaximumForce) * 100;
				    var timeToFailure = (float)Math.Log(leftResult.TimeToFailure / rightResult.TimeToFailure) * 100;
				    var rfd = (float)Math.Log(leftResult.Rfd / rightResult.Rfd) * 100;
				    if (side.Equals("both"))
				    {
					    // Only the "both" mode labels the difference row.
					    result.Add(new IsoTestResultDataContainer(data, leg, force, timeToMaximum, timeToFailure, rfd, "", "", "", "L/R Difference[%]"));
				    }
				    else
				    {
					    result.Add(new IsoTestResultDataContainer(data, leg, force, timeToMaximum, timeToFailure, rfd, "", "", "", ""));
				    }
			    }
		    }
		    return result;
	    }
	}
}
