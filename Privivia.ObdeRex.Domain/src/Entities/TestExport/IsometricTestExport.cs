/*
 * Writes isometric strength test results into the first sheet of a C1 Excel book, one row per
 * call. The instance keeps the next free row in _lastRaw and whether the header row has been
 * written. Rows only append when the same instance is reused for every result of a book; a fresh
 * instance starts again at row 0 and overwrites what is there.
 */
using System;
using C1.WPF.Excel;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;


namespace Privivia.ObdeRex.Domain.Entities.TestExport {
    public sealed class IsometricTestExport : ITestExport {
       private int _lastRaw;
       private bool _headersAdded;
       public TestBase Test { get; set; }

        public void GetExcelSheet(TestBase test, C1XLBook book) {}

        public void GetExcelSheet(ITestResult test, C1XLBook book) => GetExcelSheet((IsometricStrengthTestResult)test, book);

        public void GetExcelSheet(IsometricStrengthTestResult testResult, C1XLBook book) {

          var person = testResult.Test.Person;
          var template = testResult.Test.ProtocolStep.Template;
          
          var isoSheet = book.Sheets[0];

          // The first call writes the header into row 0 and moves _lastRaw from 0 to 1, so the
          // first result lands in row 1.
          if (!_headersAdded) { // First row
             isoSheet[0, 0].Value = "Name";
             isoSheet[0, 1].Value = "Test Type";
             isoSheet[0, 2].Value = "Date";
             isoSheet[0, 3].Value = "Time";
             isoSheet[0, 4].Value = "Side";
             isoSheet[0, 5].Value = "Threshold [N]";
             isoSheet[0, 6].Value = "Max Force [N]";
             isoSheet[0, 7].Value = "Time to Max";
             isoSheet[0, 8].Value = "RFD";
             isoSheet[0, 9].Value = "RFD Type";
             isoSheet[0, 10].Value = "Window [ms]";
             isoSheet[0, 11].Value = "Percent";
             _headersAdded = true;
             _lastRaw++;
          }
          
         isoSheet[_lastRaw, 0].Value = person.FirstName + " " + person.LastName;
         isoSheet[_lastRaw, 1].Value = "ISO";
         // In a custom .NET date format the "/" is replaced by the current culture's date
         // separator.
         isoSheet[_lastRaw, 2].Value = testResult.Taken.Date.ToString("dd/MM/yyyy");
         isoSheet[_lastRaw, 3].Value = testResult.Taken.TimeOfDay;
         isoSheet[_lastRaw, 4].Value = testResult.Side;
         isoSheet[_lastRaw, 5].Value = template.GetProperty("IsoThreshold");             
         isoSheet[_lastRaw, 6].Value = testResult.MaximumForce;
         isoSheet[_lastRaw, 7].Value = testResult.TimeToMaximumForce;
         isoSheet[_lastRaw, 8].Value = testResult.Rfd;      
         
         isoSheet[_lastRaw, 9].Value = template.Rfd;
         // Only "Max" and "Fixed" fill a settings column. "Max" puts the window in column 10, and
         // "Fixed" puts a range such as "10 - 90" in column 11. Any other value leaves both
         // columns blank.
         switch (template.Rfd)
         {
            case "Max":
               isoSheet[_lastRaw, 10].Value = template.GetProperty("RfdWindow");
               break;
            case "Fixed":
               var percentFrom = template.GetProperty("RfdFrom");
               var percentTo = template.GetProperty("RfdTo");
               isoSheet[_lastRaw, 11].Value = percentFrom + " - " + percentTo;
               break;
         }             
             
         _lastRaw++;                                
       }
      }
   }
