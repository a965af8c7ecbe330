/*
 * Writes one worksheet for a dynamic strength test. GetExcelSheet works out the total load from
 * the template and names the sheet after the test time. It fills the header details in rows 0 to
 * 4, the Eccentric and Concentric group titles in row 5 and the column titles in row 6. It then
 * writes one row per repetition from row 7, followed by an Averages row, with repetition times
 * given as offsets from the first result's Start.
 */
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using System;
using C1.WPF.Excel;
using System.Collections.Generic;
using System.Linq;

namespace Privivia.ObdeRex.Domain.Entities.TestExport
{
    public sealed class DynamicStrengthTestExport : ITestExport
    {
        public TestBase Test { get; set; }

        public void GetExcelSheet(TestBase test, C1XLBook book)
        {
            ITemplate template = test.ProtocolStep.Template;

            // Total load is the template's external load plus each body weight percentage applied
            // to the used weight. For example, weight 80, external 20, BodyWeightIncluded 50 and
            // BodyWeightPercentage 10 give 20 + 40 + 8 = 68.
            float bodyweight = test.UsedWeight;
            float load = template.ExternalLoad;
            if (template.BodyWeightIncluded > 0)
                load += (float)(bodyweight * template.BodyWeightIncluded / 100);
            if (template.BodyWeightPercentage > 0)
                load += (float)(bodyweight * template.BodyWeightPercentage / 100);

            // Excel does not allow ':' in sheet names, so a time such as 14:05 becomes 14_05. A
            // clashing name gets the current sheet count appended, such as 14_05(3).
            string sheetName = test.Taken.ToShortTimeString().Replace(':', '_');
            if (book.Sheets.Contains(sheetName))
                sheetName = string.Format("{0}({1})", sheetName, book.Sheets.Count);

            XLSheet sheet = book.Sheets.Add(sheetName);

            // Both ranges are on row 5, over columns 2 to 6 and 7 to 13, so each group title spans
            // the five eccentric or seven concentric columns titled in row 6.
            XLCellRange range1 = new XLCellRange(5, 5, 2, 6);
            XLCellRange range2 = new XLCellRange(5, 5, 7, 13);

            sheet[5, 2].Value = "Eccentric";
            sheet[5, 7].Value = "Concentric";

            sheet.MergedCells.Add(range1);
            sheet.MergedCells.Add(range2);

            // One bold 10-point Arial font is shared by the group titles and the Averages row.
            XLFont font = new XLFont("Arial", 10, true, false);
            sheet[5, 2].Style = new XLStyle(book) { Font = font, AlignHorz = XLAlignHorzEnum.Center };
            sheet[5, 7].Style = new XLStyle(book) { Font = font, AlignHorz = XLAlignHorzEnum.Center };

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
            sheet[1, 2].Value = "Total load used:";
            sheet[2, 2].Value = "External load:";
            sheet[3, 2].Value = "Execution time:";
            // Body weight and total load come from the sum above, while the External load cell
            // shows the test's own value rather than the template's.
            sheet[0, 3].Value = bodyweight;
            sheet[1, 3].Value = load;
            sheet[2, 3].Value = test.ExternalLoad;
            sheet[3, 3].Value = "";

            sheet[6, 0].Value = "Rep";
            sheet[6, 1].Value = "Time[s]";
            sheet[6, 2].Value = "AP[W]";
            sheet[6, 3].Value = "AF[N]";
            sheet[6, 4].Value = "AV[m/s]";
            sheet[6, 5].Value = "D[cm]";
            sheet[6, 6].Value = "t[s]";
            sheet[6, 7].Value = "AP[W]";
            sheet[6, 8].Value = "AF[N]";
            sheet[6, 9].Value = "AV[m/s]";
            sheet[6, 10].Value = "pV[m/s]";
            sheet[6, 11].Value = "tpV[s]";
            sheet[6, 12].Value = "D[cm]";
            sheet[6, 13].Value = "t[s]";

            // Each Start is divided by 1000 to fill the seconds column. With a first Start of
            // 10000, a Start of 12340 shows as 2.34.
            int absoluteStart = 0;

            if (test.Results.Count > 0 && test.Results[0] is DynamicStrengthTestResult)
                absoluteStart = ((DynamicStrengthTestResult)test.Results[0]).Start;

            for (int i = 0; i < test.Results.Count; i++)
            {
                // Every result must be a DynamicStrengthTestResult, or the cast throws
                // InvalidCastException. Repetition i goes on row 7 + i.
                DynamicStrengthTestResult result = (DynamicStrengthTestResult)test.Results[i];
                sheet[7 + i, 0].Value = i + 1;
                sheet[7 + i, 1].Value = Math.Round((result.Start - absoluteStart) / 1000.0, 2);
                // Power, force and displacement are rounded to whole numbers and the other values
                // to two decimals, and Math.Round sends midpoints to the even value.
                sheet[7 + i, 2].Value = Math.Round(result.EccentricPowerAverage);
                sheet[7 + i, 3].Value = Math.Round(result.EccentricForceAverage);
                sheet[7 + i, 4].Value = Math.Round(result.EccentricVelocityAverage, 2);
                sheet[7 + i, 5].Value = Math.Round(result.EccentricDisplacement);
                sheet[7 + i, 6].Value = Math.Round(result.EccentricTime, 2);
                sheet[7 + i, 7].Value = Math.Round(result.ConcentricPowerAverage);
                sheet[7 + i, 8].Value = Math.Round(result.ConcentricForceAverage);
                sheet[7 + i, 9].Value = Math.Round(result.ConcentricVelocityAverage, 2);
                sheet[7 + i, 10].Value = Math.Round(result.ConcentricVelocityPeak, 2);
                sheet[7 + i, 11].Value = Math.Round(result.ConcentricTimeToPeakVelocity, 2);
                sheet[7 + i, 12].Value = Math.Round(result.ConcentricDisplacement);
                sheet[7 + i, 13].Value = Math.Round(result.ConcentricTime, 2);
            }

            List<DynamicStrengthTestResult> results = test.Results.Cast<DynamicStrengthTestResult>().ToList();
            // The Averages row comes right after the last repetition: three results fill rows 7 to
            // 9, so it goes on row 10, merged over columns 0 and 1.
            int position = 7 + test.Results.Count;
            XLCellRange range = new XLCellRange(position, position, 0, 1);

            sheet[position, 0].Value = "Averages";
            sheet.MergedCells.Add(range);
            sheet[position, 0].Style = new XLStyle(book) { Font = font, AlignHorz = XLAlignHorzEnum.Center };

            // Only the style is set here, so value columns 2 to 13 get the bold font without
            // centering.
            for (int i = 2; i <= 13; i++)
            {
                sheet[position, i].Style = new XLStyle(book) { Font = font };
            }

            // Each average is the column's sum divided by the number of results, rounded the same
            // way as the repetition cells.
            sheet[position, 2].Value = Math.Round(results.Sum(item => item.EccentricPowerAverage) / results.Count);
            sheet[position, 3].Value = Math.Round(results.Sum(item => item.EccentricForceAverage) / results.Count);
            sheet[position, 4].Value = Math.Round(results.Sum(item => item.EccentricVelocityAverage) / results.Count, 2);
            sheet[position, 5].Value = Math.Round(results.Sum(item => item.EccentricDisplacement) / results.Count);
            // The cast to double makes the time averages divide in double precision before
            // rounding to two decimals.
            sheet[position, 6].Value = Math.Round((double)results.Sum(item => item.EccentricTime) / results.Count, 2);
            sheet[position, 7].Value = Math.Round(results.Sum(item => item.ConcentricPowerAverage) / results.Count);
            sheet[position, 8].Value = Math.Round(results.Sum(item => item.ConcentricForceAverage) / results.Count);
            sheet[position, 9].Value = Math.Round(results.Sum(item => item.ConcentricVelocityAverage) / results.Count, 2);
            sheet[position, 10].Value = Math.Round(results.Sum(item => item.ConcentricVelocityPeak) / results.Count, 2);
            sheet[position, 11].Value = Math.Round((double)results.Sum(item => item.ConcentricTimeToPeakVelocity) / results.Count, 2);
            sheet[position, 12].Value = Math.Round(results.Sum(item => item.ConcentricDisplacement) / results.Count);
            sheet[position, 13].Value = Math.Round((double)results.Sum(item => item.ConcentricTime) / results.Count, 2);
        }

        public void GetExcelSheet(ITestResult test, C1XLBook book)
        {
        }
    }
}
