/*
 * Turns one isometric strength test into report rows: it selects trials by the requested side
 * mode, keeps the highest-force ones, stamps missing trial times, wraps each trial in a row
 * container and may append an asymmetry row. Missing times are written back onto the test's own
 * result objects, so the test is changed by this call.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telerik.Reporting;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Reports.ReportTemplates.ReportObjects;
using MoreLinq;

namespace Privivia.ObdeRex.Reports.ReportTemplates
{
	public partial class ReportsData
	{
		[DataObjectMethod(DataObjectMethodType.Select)]
		public List<IsoTestResultDataContainer> GetIsoTestTableData(object test, string testSide)
		{
			var results = new List<IsoTestResultDataContainer>();
			// Any object that is not an IsometricStrengthTest gives an empty list.
			if (!(test is IsometricStrengthTest isoTest))
				return results;

			// Matching is case-insensitive; any other value selects no trials.
			var side = testSide.ToLower();
			var testResultSet = new List<IsometricStrengthTestResult>();
			switch (side)
			{
				case "both":
				{
					// MaxBy yields every trial tied at the top force, so a tie adds more than one
					// row.
					testResultSet.AddRange(isoTest.Results.Where(t => t.Side == TestSide.Both).Cast<IsometricStrengthTestResult>().Maxima(r => r.MaximumForce).ToList());
					if (testResultSet.Any())
					{
						// The one-sided trials must share the test number of the best bilateral
						// trial.
						var testNumber = testResultSet.First().TestNumber;
						testResultSet.AddRange(isoTest.Results.Cast<IsometricStrengthTestResult>().Where(t => t.Side == TestSide.Left && t.TestNumber == testNumber).Maxima(r => r.MaximumForce).ToList());
						testResultSet.AddRange(isoTest.Results.Cast<IsometricStrengthTestResult>().Where(t => t.Side == TestSide.Right && t.TestNumber == testNumber).Maxima(r => r.MaximumForce).ToList());
					}
					break;
				}
				case "leftright":
				{
					// Drops every test number that has a bilateral trial, then groups the
					// remaining trials by side.
					var resultsBySide = isoTest.Results.Cast<IsometricStrengthTestResult>().GroupBy(t => t.TestNumber).Where(g => g.All(e => e.Side != TestSide.Both)).SelectMany(t => t).GroupBy(r => r.Side);
					testResultSet.AddRange(resultsBySide.Select(rGroup => rGroup.ToList().Maxima(r => r.MaximumForce).Single()));
					testResultSet = testResultSet.OrderBy(r => r.Side).ToList();
					break;
				}
				default:
					break;
			}

			// The earliest Start of all trials; a test without trials gives 0 and no rows.
			var firstTest = isoTest.Results.Cast<IsometricStrengthTestResult>().Select(t => t.Start).DefaultIfEmpty().Min();
			foreach (IsometricStrengthTestResult sResult in testResultSet)
			{
				// Start is treated as milliseconds after the earliest trial; for example, a test
				// taken at 10:00:00 with first Start 1000 and this Start 3500 gives 10:00:02.5.
				if (sResult.Taken == DateTime.MinValue)
					sResult.Taken = isoTest.Taken.AddMilliseconds(sResult.Start - firstTest);
			}
			foreach (IsometricStrengthTestResult data in testResultSet)
			{
				results.Add(new IsoTestResultDataContainer(data));
			}
			// add left/right diff if test data contains both left and right
			if ((side.Equals("both") && testResultSet.Count() == 3) ||
				(side.Equals("leftright") && results.Count == 2))
			{
				IsometricStrengthTestResult leftres = testResultSet.FirstOrDefault(r => r.Side == TestSide.Left);
				IsometricStrengthTestResult rightres = testResultSet.FirstOrDefault(r => r.Side == TestSide.Right);

				if (leftres != null && rightres != null)
				{
					var testDate = DateTime.Now;
					var resultSide = TestSide.LeftOverRight;
					// Natural log of left over right, times 100; for example, left 110 and right
					// 100 give about 9.53, so a positive value means left is larger.
					var maxForce = (float)Math.Log(leftres.MaximumForce / rightres.MaximumForce) * 100f;
					var timeToPeak = (float)Math.Log(leftres.TimeToMaximumForce /
												rightres.TimeToMaximumForce) * 100f;
					var timeToFailure = (float)Math.Log(leftres.TimeToFailure /
												rightres.TimeToFailure) * 100f;
					var rfd = (float)Math.Log(leftres.Rfd / rightres.Rfd) * 100f;
					// Only the bilateral mode labels the difference row.
					if (side.Equals("both"))
						results.Add(new IsoTestResultDataContainer(testDate, resultSide, maxForce, timeToPeak, timeToFailure, rfd, "", "", "", "L/R Difference[%]"));
					else
						results.Add(new IsoTestResultDataContainer(testDate, resultSide, maxForce, timeToPeak, timeToFailure, rfd, "", "", "", ""));
				}
			}
			return results;
		}
	}
}
