/*
 * Turns each test into an AnalysisReport: header and footer fields come from the first row of
 * ReportData's common data, the left and right parameter sets and the comment come from
 * ReportData's test parameters, and logos are loaded as bitmaps from the application's pack
 * resources. ComposeReportsData drives this per test and extends the raw data before each report
 * is built. For result tables, GroupHeaders picks a column layout by table kind and builds
 * HeadersGroup objects through CreateHeadersGroup and CreateColumnsList, whose column keys run
 * col_1, col_2 and onward across all groups of one table. The two ConvertTo2DArrayWithPadding
 * overloads lay property values out as rectangular string grids for table bodies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Resources;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports;
using Privivia.ObdeRex.Domain.Entities.Reports.Styles;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Report;
using Privivia.ObdeRex.Reports.Model;
using Privivia.ObdeRex.Reports.Model.MlTable;
using Privivia.ObdeRex.Reports.Model.MlTable.Styles;
using Privivia.ObdeRex.Reports.Model.MlTable.TableComponents;
using Color = System.Drawing.Color;
using MlPropertyInfo = Privivia.ObdeRex.Domain.Entities.Reports.MlPropertyInfo;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Interfaces.LicenseManager;
using Privivia.ObdeRex.Reports.Enums;
using Privivia.ObdeRex.Reports.Model.MlTable.Enums;
using Privivia.ObdeRex.Reports.Model.Member;
using Privivia.ObdeRex.Reports.Model.Property;
using Privivia.ObdeRex.Reports.ReportComponents.Interfaces;

namespace Privivia.ObdeRex.Reports.ReportServices.Composer
{
    public partial class ReportComposerBase : IReportComposer, IDisposable
    {
        #region Client version of the members and functions
        protected void AddComment(TestBase item, AnalysisReport report)
        {
            // The same query as the parameter lists but with the last flag set; only the value of
            // the first returned entry is kept, and it replaces any comment already on the report.
            var testProperties = ReportData.GetTestParameters(item, true, null, true);
            report.Comment = testProperties[0].ParameterValue;
        }

        /// <summary>
        /// Adds two Test property sets, left then right, each filled from its own parameter query
        /// in the order ReportData returns the entries.
        /// </summary>
        protected void AddTestPropertiesData(TestBase item, AnalysisReport report)
        {
            // The second argument picks the side: true fills the left set here, false fills the
            // right set below.
            var testLeftProperties = ReportData.GetTestParameters(item, true, null, false);
            var leftPropertySet = new PropertySet() { PropertyType = PropertyType.Test, Placement = PropertyPlacement.Left };

            foreach (var pair in testLeftProperties)
            {
                // Each parameter name is the key and its value text the entry, so the set keeps
                // ReportData's naming as it stands.
                leftPropertySet.Properties.Add(pair.Parameter, pair.ParameterValue);
            }

            var testRightProperties = ReportData.GetTestParameters(item, false, null, false);
            var rightPropertySet = new PropertySet() { PropertyType = PropertyType.Test, Placement = PropertyPlacement.Right };

            foreach (var pair in testRightProperties)
            {
                rightPropertySet.Properties.Add(pair.Parameter, pair.ParameterValue);
            }

            // Left is added before right, so the sets appear in the report's list in that order.
            report.PropertySets.Add(leftPropertySet);
            report.PropertySets.Add(rightPropertySet);
        }


        protected void AddHeaderAndFooterData(TestBase item, AnalysisReport report)
        {
            // The license value read here is passed into the common data query; only the first row
            // of the returned table feeds the header and footer.
            string license = LicenseChecker.GetInfo(LicenseManagerENUM.PhoneNumber);
            DataRow commonDataRow = ReportData.GetCommonData(item, license).Rows[0];
            // A description containing this phrase, in any letter case, is treated as no
            // description and leaves the subtitle empty; any other description is used as it is,
            // with its original casing.
            string description = ((string)commonDataRow["TestDescription"]).ToLower().Contains("start a new test definition")
                ? ""
                : (string)commonDataRow["TestDescription"];

            report.Title = (string)commonDataRow["Exercise"];
            report.SubTitle = description;
            report.TestType = (string)commonDataRow["TestType"];
            report.Condition = (string)commonDataRow["TestCondition"];
            report.StartMode = (string)commonDataRow["StartMode"];
            report.OrganizationName = (string)commonDataRow["Organization"];
            // Three logos are set: the report logo from settings, a faded product logo for the
            // footer, and a picture chosen by test type.
            report.ReportLogo = MlSettings.GetLogoImage();
            // The two product pictures come through WPF pack URIs and GDI+, which only Windows
            // has; elsewhere the report goes without them.
            if (OperatingSystem.IsWindows())
            {
                report.PoweredByLogo = GetPoweredByLogo();
                report.AnalysisLogo = GetAnalysisLogo(item);
            }
            // The person's name is trimmed, while the PID and FID strings are copied unchanged
            // from the row.
            var member = new MemberInfo 
            {
                Name = ((string)commonDataRow["PersonName"]).Trim(),
                PID = (string)commonDataRow["PersonPid"],
                FID = (string)commonDataRow["PersonFid"]
            };

            report.Member = member;
        }


        /// <summary>
        /// Reads a named image from the Images/Reports folder of the application's resources and
        /// returns its bytes.
        /// </summary>
        protected byte[] GetImageFromResources(string imageName)
        {
            // Both an empty name and a missing resource return an empty array, so callers get a
            // byte array rather than null.
            if (ExtensionMethods.IsNullOrEmpty(imageName))
            {
                return Array.Empty<byte>(); // Return an empty byte array if the image name is empty or null
            }

            var resourceUri = new Uri(Path.Combine("pack://application:,,,/Privivia.ObdeRex;component/Images/Reports", imageName));
            var resourceStreamInfo = Application.GetResourceStream(resourceUri);

            if (resourceStreamInfo != null)
            {
                // The whole stream is read in one call, sized by the stream's length cast to int.
                using (var reader = new BinaryReader(resourceStreamInfo.Stream))
                {
                    return reader.ReadBytes((int)resourceStreamInfo.Stream.Length);
                }
            }

            return Array.Empty<byte>(); // Return an empty byte array if the resource is not found
        }

        /// <summary>
        /// Builds reports one test at a time and in input order; items that are not TestBase are
        /// skipped.
        /// </summary>
        private async Task<List<AnalysisReport>> ComposeReportsData(List<ITestBase> data)
        {
            var reports = new List<AnalysisReport>();

            foreach (var item in data)
            {
                var testItem = item as TestBase;
                if (testItem != null)
                {
                    // Raw data is extended and awaited before the report is created, so
                    // CreateAnalysisReport works on the extended data.
                    await testItem.ExtendRawDataAsync();
                    var newReport = CreateNewReport();
                    var analysisReport = await CreateAnalysisReport(newReport, testItem);
                    // A null result from CreateAnalysisReport drops that test without stopping the
                    // rest, so the output list can be shorter than the input.
                    if (analysisReport != null)
                    {
                        reports.Add(analysisReport);
                    }
                }

            }
            return reports;
        }

        private void FillInTableData(Model.MlTable.TableComponents.Table table, IEnumerable<MlPropertyInfo> mlProps)
        {

        }

        /// <summary>
        /// Returns the column header groups for one result table; the layout depends on the table
        /// kind, and most kinds yield a single group with order 1.
        /// </summary>
        private HeadersGroup[] GroupHeaders(List<MlPropertyInfo> mlProps, TestConditionCode condition, ReportPropertiesFilterType tableType)
        {
            var result = new List<HeadersGroup>();



            switch (tableType)
            {
                // Interval tables take their headers from the given properties, one column per
                // property, under a single group displayed as Average Data.
                case ReportPropertiesFilterType.IntervalsData:
                    {

                        var columnHeaders = mlProps.Select(p => p.GetColumnHeader(condition)).ToArray();
                        var columns = CreateColumnsList(columnHeaders);
                        var headersGroup = CreateHeadersGroup(1, "intervalsAvgData", "Average Data", columns);
                        result.Add(headersGroup);
                    }
                    break;
                case ReportPropertiesFilterType.SummaryData:
                    {
                        // Names for groups in order of appearance: the first group has a blank
                        // name, then Concentric, then Eccentric.
                        var groupHeaders = new[] { "", "Concentric", "Eccentric" };
                        // GroupBy keeps the order in which each GroupNumber first appears, so
                        // groups follow the property list rather than the numeric value of
                        // GroupNumber.
                        var distinctGroups = mlProps.GroupBy(mlP => mlP.GroupNumber);
                        var groupIdx = 0;
                        var offSet = 0;

                        foreach (var distinctGroup in distinctGroups)
                        {
                            var columnHeaders = distinctGroup.Select(p => p.GetColumnHeader(condition)).ToArray();
                            // The offset keeps keys unique across groups: group sizes 2, 3 and 3
                            // give col_1 to col_2, col_3 to col_5 and col_6 to col_8.
                            var columns = CreateColumnsList(columnHeaders, offSet);
                            // The same text is used for the group's name and its display name, and
                            // the order is 1-based.
                            var headersGroup = CreateHeadersGroup(groupIdx + 1, groupHeaders[groupIdx], groupHeaders[groupIdx], columns);
                            result.Add(headersGroup);
                            groupIdx++;
                            offSet += distinctGroup.Count();
                        }
                    }
                    break;
                case ReportPropertiesFilterType.AverageData:
                case ReportPropertiesFilterType.RunEco:
                    {
                        // These kinds ignore the given properties; their headers come from fixed
                        // custom headers for the condition and table kind.
                        var columnHeaders = MlPropertyInfo.GetCustomColumnHeaders(condition, tableType).ToArray();
                        var columns = CreateColumnsList(columnHeaders);
                        var headersGroup = CreateHeadersGroup(1, "AverageData", "Average Data", columns);
                        result.Add(headersGroup);
                    }
                    break;
                case ReportPropertiesFilterType.TemporalGaitData:
                    {
                        var columnHeaders = MlPropertyInfo.GetCustomColumnHeaders(condition, tableType).ToArray();
                        var columns = CreateColumnsList(columnHeaders);
                        var headersGroup = CreateHeadersGroup(1, "TemporalGaitData", "", columns);
                        result.Add(headersGroup);
                    }
                    break;
                case ReportPropertiesFilterType.GaitSymmetryData:
                    {
                        var columnHeaders = MlPropertyInfo.GetCustomColumnHeaders(condition, tableType).ToArray();
                        var columns = CreateColumnsList(columnHeaders);
                        var headersGroup = CreateHeadersGroup(1, "GaitSymmetryData", "", columns);
                        result.Add(headersGroup);
                    }
                    break;
                case ReportPropertiesFilterType.GaitPhasesData:
                    {
                        var columnHeaders = MlPropertyInfo.GetCustomColumnHeaders(condition, tableType).ToArray();
                        var columns = CreateColumnsList(columnHeaders);
                        var headersGroup = CreateHeadersGroup(1, "GaitPhasesData", "", columns);
                        result.Add(headersGroup);
                    }
                    break;
                case ReportPropertiesFilterType.FvSummaryData:
                    {
                        var columnHeaders = MlPropertyInfo.GetCustomColumnHeaders(condition, tableType).ToArray();

                        var columns = CreateColumnsList(columnHeaders);
                        var headersGroup = CreateHeadersGroup(1, "FvSummaryData", "", columns);
                        result.Add(headersGroup);
                    }
                    break;
                case ReportPropertiesFilterType.StepsSummaryData:
                    {
                        // Same grouping as summary tables, with a Load group inserted after the
                        // blank first group, so names run blank, Load, Concentric, Eccentric.
                        var groupHeaders = new[] { "", "Load", "Concentric", "Eccentric" };
                        var distinctGroups = mlProps.GroupBy(mlP => mlP.GroupNumber);
                        var groupIdx = 0;
                        var offSet = 0;

                        foreach (var distinctGroup in distinctGroups)
                        {
                            var columnHeaders = distinctGroup.Select(p => p.GetColumnHeader(condition)).ToArray();
                            var columns = CreateColumnsList(columnHeaders, offSet);
                            var headersGroup = CreateHeadersGroup(groupIdx + 1, groupHeaders[groupIdx], groupHeaders[groupIdx], columns);
                            result.Add(headersGroup);
                            groupIdx++;
                            offSet += distinctGroup.Count();
                        }
                    }
                    break;
                default:
                    {
                        // Any other kind gets one unnamed group with one column per property.
                        var columnHeaders = mlProps.Select(p => p.GetColumnHeader(condition)).ToArray();
                        var columns = CreateColumnsList(columnHeaders);
                        var headersGroup = CreateHeadersGroup(1, "", "", columns);
                        result.Add(headersGroup);
                    }
                    break;
            }

            return result.ToArray();
        }

        private HeadersGroup CreateHeadersGroup(int order, string name, string displayName, List<TableColumn> columns)
        {
            return new HeadersGroup()
            {
                Order = order,
                Name = name,
                DisplayName = displayName,
                Columns = columns.ToArray(),
            };
        }

        /// <summary>
        /// Column keys are 1-based and shifted by offset: three headers with offset 2 give col_3,
        /// col_4 and col_5.
        /// </summary>
        private List<TableColumn> CreateColumnsList(ReportColumnHeader[] headers, int offset = 0)
        {
            var result = new List<TableColumn>();

            for (int i = 1; i <= headers.Length; i++)
            {
                var header = headers[i - 1];

                // Every column is typed as text; only the display text, visibility and background
                // color come from the header.
                var column = new TableColumn
                {
                    Key = $"col_{i + offset}",
                    DisplayName = header.Text,
                    Type = ColumnType.Text,
                    IsVisible = header.IsVisible
                };

                ApplyColumnStyle(column, header.Style);
                result.Add(column);
            }
            return result;
        }

        /// <summary>
        /// Pads a jagged list of rows into a rectangle whose width is the longest row: rows of 3
        /// and 1 items give a 2 by 3 grid with the second row's last two cells empty.
        /// </summary>
        private string[,] ConvertTo2DArrayWithPadding(List<List<MlPropertyInfo>> list, bool addUnit = false, string unitSeperator = "")
        {
            // A null or empty list gives a 0 by 0 array, so callers can always read the
            // dimensions.
            if (list == null || list.Count == 0)
            {
                return new string[0, 0]; // Return empty array if list is empty
            }

            int rows = list.Count;
            int maxColumns = list.Max(innerList => innerList?.Count ?? 0); // Find the max column count, handling nulls
            string[,] array2D = new string[rows, maxColumns];

            for (int i = 0; i < rows; i++)
            {
                // A null row becomes a row of empty strings.
                var innerList = list[i] ?? new List<MlPropertyInfo>(); // Treat null list as an empty list
                int currentListCount = innerList.Count;

                for (int j = 0; j < maxColumns; j++)
                {
                    string value = j < currentListCount ? innerList[j].ValueStr : string.Empty; // Use string.Empty for empty spaces
                    // The unit is appended only to non-empty values, so padded cells stay blank:
                    // value 12.5, separator of one space and unit cm give 12.5 cm.
                    if (!value.IsNullOrEmpty() && addUnit)
                    {
                        value += unitSeperator;
                        value += innerList[j].FormattedUnit;
                    }
                    array2D[i, j] = value;
                }
            }

            return array2D;
        }

        /// <summary>
        /// Only the temporal gait kind is laid out here; every other kind returns a 0 by 0 array.
        /// </summary>
        private string[,] ConvertTo2DArrayWithPadding(List<MlPropertyInfo> list, ReportPropertiesFilterType filterType)
        {
            string[,] result = new string[0, 0];

            if (filterType == ReportPropertiesFilterType.TemporalGaitData)
            {
                // One row for the first item and one per later pair, so four or five items give
                // three rows.
                var rows = list.Count == 0 ? 0 : list.Count / 2 + 1;
                var columns = 4;
                result = new string[rows, columns];

                int counter = 0; // Counter to track the index in the elements list

                // Fill the array row by row
                for (int r = 0; r < rows; r++)
                {
                    // Column 0 holds the unit, 1 the value, 2 a second value and 3 the
                    // description, or empty when it is null.
                    var current = list[counter];
                    result[r, 0] = current.FormattedUnit;
                    result[r, 1] = current.ValueStr;
                    // The first row holds one item with column 2 empty; each later row pairs two
                    // items, so five items are laid out as [0], [1] with [2], and [3] with [4].
                    result[r, 2] = counter == 0 || counter + 1 >= list.Count ? string.Empty : list[counter + 1].ValueStr;
                    result[r, 3] = current.PropertyDescription ?? string.Empty;

                    // After the first row the counter moves by two, stepping past the item placed
                    // in column 2.
                    if (counter > 0)
                    {
                        counter++;
                    }
                    counter++; // Move to the next element for the next row
                }
            }


            return result;
        }


        /// <summary>
        /// Picks a picture by test type, tested in the order shown; a test that matches no case
        /// gets a 1 by 1 bitmap, so a bitmap is always returned.
        /// </summary>
        private Bitmap GetAnalysisLogo(TestBase item)
        {
            Bitmap defaultImage = new Bitmap(1, 1);
            StreamResourceInfo resourceStreamInfo = null;

            // The condition code only matters for jump tests; other jump conditions leave the
            // stream unset and fall through to the 1 by 1 bitmap.
            var conditionCode = item.ProtocolStep.Template.Condition.TestConditionId;

            // Check for specific derived types of TestBase
            if (item is JumpTest)
            {
                switch (conditionCode)
                {
                    case TestConditionCode.Sj:
                    case TestConditionCode.Cmj:
                    case TestConditionCode.JumpTest_DJ0:
                    case TestConditionCode.JumpTest_DJ1:
                        resourceStreamInfo = Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Squat.png"));
                        break;
                    case TestConditionCode.JumpTest_10XJ:
                    case TestConditionCode.JumpTest_30XJ:
                        resourceStreamInfo = Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Jump.png"));
                        break;
                }
            }
            else if (item is IsometricStrengthTest)
            {
                // Isometric and dynamic strength tests use the same barbell picture.
                resourceStreamInfo = Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Barbell.png"));
            }
            else if (item is DynamicStrengthTest)
            {
                resourceStreamInfo = Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Barbell.png"));
            }
            else if (item is SpeedTest)
            {
                resourceStreamInfo = Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Sprint.png"));
            }
            else if (item is PosturalSwayTest)
            {
                resourceStreamInfo = Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Report_Balance.png"));
            }

            if (resourceStreamInfo != null)
            {
                return new Bitmap(resourceStreamInfo.Stream);
            }

            return defaultImage;
        }

        /// <summary>
        /// Loads the product text image for the footer and returns it at half opacity, or a 1 by 1
        /// bitmap when no stream is returned.
        /// </summary>
        private Bitmap GetPoweredByLogo()
        {
            Bitmap defaultImage = new Bitmap(1, 1);

            StreamResourceInfo resourceStreamInfo = Application.GetResourceStream(new Uri("pack://application:,,,/Privivia.ObdeRex;component/Images/Ml_Text.png"));

            if (resourceStreamInfo != null)
            {
                return ReportsDataProviderService.SetImageOpacity(new Bitmap(resourceStreamInfo.Stream), 0.5f);
            }

            return defaultImage;
        }

        /// <summary>
        /// Always gives the column a fresh ColumnStyle and copies over only the background color,
        /// and only when the header's style sets one.
        /// </summary>
        private void ApplyColumnStyle(TableColumn column, TableCellStyle style)
        {
            column.Style = new ColumnStyle();

            if (style.BackgroundColor.HasValue)
            {
                column.Style.BackgroundColor = style.BackgroundColor.Value;
            }
        }
        #endregion

    }
}
