/*
 * Exports one jump test to a new sheet of a C1 Excel book. The sheet has a header block with
 * person, side, date, body weight, duration and jump count, then a table with one row per jump
 * from row 7, then a bold averages row right after the table. Every entry of test.Results is cast
 * to JumpTestResult, and times are milliseconds counted from the start of the first result.
 */
using System;
using System.Linq;
using C1.WPF.Excel;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.TestExport {
	public sealed class JumpTestExport : ITestExport {

		public TestBase Test { get; set; }

		public void GetExcelSheet(ITestResult test, C1XLBook book) {
		}

		public void GetExcelSheet(TestBase test, C1XLBook book) {

			var bodyWeight = test.UsedWeight;
			// jumpFirst is taken from the last result, and its End marks the end of the test. When
			// that entry is not a JumpTestResult, the method writes nothing.
			var jumpFirst = test.Results.Count > 0 ? test.Results[test.Results.Count-1] as JumpTestResult : null;
			if (jumpFirst == null) return;
			var end = jumpFirst.End;
			
			var startTime = 0;
			var jumpLast = test.Results[0] as JumpTestResult;
			if (jumpLast != null)
				startTime = jumpLast.Start;
			// Example: a start of 500 ms and an end of 12300 ms give 11.8, which is rounded up to
			// 12 s.
			var duration = Math.Ceiling((end - startTime) / 1000.0);

         var boldFont = new XLFont("Arial", 10, true, false);
			var orig = test.Taken.ToShortTimeString().Replace(':','_');
			int count = 1;
			string num = string.Empty;

		   // Sheet names come from the test time with ':' replaced by '_'. On a clash the previous
		   // "(n)" suffix is stripped, the next number is appended and the scan restarts (i = 0,
		   // then 1). So "10_30" becomes "10_30(1)" and, if that also exists, "10_30(2)". The scan
		   // starts at index 1, so the first sheet is never compared.
		   for (int i = 1; i < book.Sheets.Count; i++)
		      if (book.Sheets[i].Name == orig) {
		         if (!string.IsNullOrEmpty (num))
		            orig = orig.Replace (num, string.Empty);
		         orig = orig + "(" + count.ToString () + ")";
                 num = "(" + count.ToString() + ")";
		         count++;
		         i = 0;
		      }

		   var sheet = book.Sheets.Add(orig);
			sheet[0, 0].Value = "Test:";
			sheet[1, 0].Value = "Name:";
			sheet[2, 0].Value = "Side:";			
			sheet[3, 0].Value = "Date:";
			sheet[4, 0].Value = "Time:";
			sheet[0, 1].Value = test.Description;			
			sheet[1, 1].Value = test.Person.Name;
			sheet[2, 1].Value = test.TestSide;
			sheet[3, 1].Value = test.Taken.ToShortDateString();
			sheet[4, 1].Value = test.Taken.ToShortTimeString();
						
			sheet[0, 2].Value = "Body weight:";
			sheet[1, 2].Value = "Test Duration:";
			sheet[2, 2].Value = "Number of Jumps:";			
			
			sheet[0, 3].Value = bodyWeight;
			sheet[1, 3].Value = duration + " s";
			sheet[2, 3].Value = test.Results.Count;
			
			sheet[6, 0].Value = "Time[s]";
			sheet[6, 1].Value = "Jump no";
			sheet[6, 2].Value = "hcg[cm]";
			sheet[6, 3].Value = "tc[ms]";
			sheet[6, 4].Value = "tf[ms]";
			sheet[6, 5].Value = "AP[W/kg]";


			for (var i = 0; i < test.Results.Count; i++) {
				var jump = (JumpTestResult)test.Results[i];				
				// Example: a jump starting at 2750 ms with a startTime of 500 gives 2.25 s.
				sheet[7 + i, 0].Value = Math.Round((jump.Start - startTime) / 1000.0, 2); // start,
				sheet[7 + i, 1].Value = i + 1; // no jump
				sheet[7 + i, 2].Value = Math.Round(jump.Height, 2); // hcg[cm]
				sheet[7 + i, 3].Value = jump.ContactTime; // tc[ms]
				sheet[7 + i, 4].Value = jump.FlightTime; // tf[ms]
				sheet[7 + i, 5].Value = Math.Round(jump.AveragePowerPerBw); // AP[W/kg]								
			}

         var jumpTests = test.Results.Cast<JumpTestResult> ().ToList ();
			var sum = 7 + test.Results.Count;
			// The averages label spans columns 0 and 1 of row 7 + Count, and columns 2 to 5 of
			// that row hold the per-jump means.
			var avgCellRange = new XLCellRange (sum, sum, 0, 1);
			sheet[sum, 0].Value = "Averages";
			sheet.MergedCells.Add(avgCellRange);

			sheet[sum, 0].Style = new XLStyle(book) { Font = boldFont, AlignHorz = XLAlignHorzEnum.Center };
		   for(var i = 2; i <= 5; i++)
		      sheet[sum, i].Style = new XLStyle(book) { Font = boldFont };

			sheet[sum, 2].Value = Math.Round(jumpTests.Sum(item => item.Height) / jumpTests.Count, 2);
			sheet[sum, 3].Value = Math.Round(jumpTests.Sum(item => item.ContactTime) / jumpTests.Count);
			sheet[sum, 4].Value = Math.Round(jumpTests.Sum(item => item.FlightTime) / jumpTests.Count);
			sheet[sum, 5].Value = Math.Round(jumpTests.Sum(item => item.AveragePowerPerBw) / jumpTests.Count); // Średnia!
		}
	}
}
