/*
 * Shapes stored test results into report data sources: DataTables, result lists and rendered
 * bitmaps. Each select method takes a test or a result list, casts the results to one concrete
 * result type (a result of any other type throws InvalidCastException) and builds rows from them.
 * The force-velocity path also writes a total load back onto every result and passes the measured
 * points to ForceVelocityObj to get further point sets. Gauge images are drawn by laying out an
 * off-screen LiveCharts gauge, rendering it through WPF to PNG and reloading the PNG as a GDI+
 * Bitmap. No mutable state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Calc;
using Privivia.ObdeRex.Domain.Services.Report;
using LiveCharts;
using LiveCharts.Wpf;
using MoreLinq;
using NHibernate.Linq;
using AngularGauge = LiveCharts.Wpf.AngularGauge;
using AngularSection = LiveCharts.Wpf.AngularSection;
using Point = System.Windows.Point;
using LengthConverter = Privivia.ObdeRex.Domain.Entities.Converters.LengthConverter;


namespace Privivia.ObdeRex.Reports.ReportTemplates
{
    public partial class ReportsData
    {
        #region Private fields
        private readonly DistanceConverter _distConverter = new DistanceConverter();
        private readonly VelocityConverter _velConverter = new VelocityConverter();
        private readonly LengthConverter _lengthConverter = new LengthConverter();
        #endregion

        #region Public methods
        #region Fv test
        /// <summary>
        /// DataObjectMethod with Select marks this as a select method for data-source designers.
        /// Needs at least one result, because the test settings are read from results[0]. Results
        /// are sorted by ExternalLoad, and that order carries into the measured rows.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetFvSingleGraphData(List<DynamicStrengthTestResult> allResults)
        {
            var results = allResults.OrderBy(t => t.ExternalLoad).ToList();
            var test = results[0].Test;
            // Both values come from the lightest-load result's test and are applied to every
            // result, so all results are assumed to share one test setup.
            var usedWeight = test.UsedWeight;
            var bodyWeightIncluded = test.ProtocolStep.Template.BodyWeightIncluded;

            // Each block of rows below fills Velocity plus one other column and leaves the rest
            // DBNull, so each chart series can read its own column from one shared table.
            var dataTable = new DataTable();
            dataTable.Columns.Add("Velocity", typeof(double));
            dataTable.Columns.Add("Results", typeof(double));
            dataTable.Columns.Add("Force", typeof(double));
            dataTable.Columns.Add("Power", typeof(double));

            var fv = new List<Point>();
            var fp = new List<Point>();
            foreach (var result in results)
            {
                // The share of body weight counted as load, e.g. UsedWeight 80 and
                // BodyWeightIncluded 50 give 80 / 100 * 50 = 40, so an ExternalLoad of 20 gives a
                // TotalLoad of 60.
                var bodyWeight = usedWeight / 100 * bodyWeightIncluded;
                var load = result.ExternalLoad + bodyWeight;
                // Mutates the caller's result objects, so TotalLoad stays set after this call.
                result.TotalLoad = load;
                // fv holds the measured force against velocity and fp holds the measured load
                // average against velocity; both are handed to ForceVelocityObj together with the
                // weight settings.
                fv.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricForceAverage));
                fp.Add(new Point(result.ConcentricVelocityAverage, result.ConcentricLoadAverage));
            }

            var fvObj = new ForceVelocityObj(fv, fp, ForceVelocityTypes.LePoints, usedWeight, bodyWeightIncluded);

            foreach (var point in fv)
            {
                var dataRow = dataTable.NewRow();
                dataRow["Velocity"] = point.X;
                dataRow["Results"] = point.Y;

                dataTable.Rows.Add(dataRow);
            }

            // The CoordsF and CoordsP point sets come from ForceVelocityObj and go into the Force
            // and Power columns respectively.
            foreach (var point in fvObj.CoordsF)
            {
                var dataRow = dataTable.NewRow();
                dataRow["Velocity"] = point.X;
                dataRow["Force"] = point.Y;

                dataTable.Rows.Add(dataRow);
            }

            foreach (var point in fvObj.CoordsP)
            {
                var dataRow = dataTable.NewRow();
                dataRow["Velocity"] = point.X;
                dataRow["Power"] = point.Y;

                dataTable.Rows.Add(dataRow);
            }



            return dataTable;
        }

        /// <summary>
        /// Returns the caller's list as is, unsorted and unchanged apart from any TotalLoad already
        /// set by GetFvSingleGraphData.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<DynamicStrengthTestResult> GetFvTableData(List<DynamicStrengthTestResult> allResults)
            => allResults;
        #endregion
        #region Poling speed test
        /// <summary>
        /// Returns every result of the test as a PolingTestResult, in stored order.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<PolingTestResult> GetPoligGraphData(TestBase test)
        {
            var calcResults = new List<PolingTestResult>();

            return test.Results.Cast<PolingTestResult>().ToList();
        }

        /// <summary>
        /// Builds one row per distinct Velocity, in the order each velocity first appears, holding
        /// the averages over all repetitions at that speed. For example, two results at velocity 3
        /// with ForceLeft 100 and 110 give one row with ForceLeft 105.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetPoligTableData(TestBase test)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("Velocity", typeof(double));
            dataTable.Columns.Add("ForceLeft", typeof(float));
            dataTable.Columns.Add("ForceRight", typeof(float));
            dataTable.Columns.Add("FforceLeft", typeof(float));
            dataTable.Columns.Add("FforceRight", typeof(float));
            dataTable.Columns.Add("FindexLeft", typeof(float));
            dataTable.Columns.Add("FindexRight", typeof(float));

            var groups = test.Results.Cast<PolingTestResult>().GroupBy(t => t.Velocity);
            foreach (var group in groups)
            {
                var dataRow = dataTable.NewRow();
                dataRow["Velocity"] = group.Key;
                dataRow["ForceLeft"] = group.Average(t => t.ForceLeft);
                dataRow["ForceRight"] = group.Average(t => t.ForceRight);
                dataRow["FforceLeft"] = group.Average(t => t.ForwardForceLeft);
                dataRow["FforceRight"] = group.Average(t => t.ForwardForceRight);
                dataRow["FindexLeft"] = group.Average(t => t.FfIndexLeft);
                dataRow["FindexRight"] = group.Average(t => t.FfIndexRight);

                dataTable.Rows.Add(dataRow);
            }
            
            return dataTable;
        }

        #endregion
        #region Joint flexibility
        /// <summary>
        /// Returns the test's results as joint-flexibility results, in stored order.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<JointFlexibilityTestResult> GetJointFlexibilityData(ITestBase test)
        {
            return test.Results.Cast<JointFlexibilityTestResult>().ToList();
        }

        /// <summary>
        /// Chooses the result to draw. With primary true, it takes the first result flagged
        /// PrimaryResult, or the first result if none is flagged. With primary false, it takes the
        /// first unflagged result, but only when some result is flagged. The method returns null
        /// when the list is empty or no secondary result applies. For example, two unflagged
        /// results give an image for the first result and null for the secondary.
        /// </summary>
        public static Bitmap GetJointFlexibilityGraphData(ITestBase test, bool primary = true)
        {
            var tempList = test.Results.Cast<JointFlexibilityTestResult>().ToList();

            Bitmap image = null;
            if (tempList.Any())
            {
                if (primary)
                {
                    var primaryJoint = tempList.Any(t => t.PrimaryResult) ? tempList.First(t => t.PrimaryResult) : tempList.First();
                    image = CreateNewChartImage(primaryJoint.MinAngle, primaryJoint.MaxAngle);
                }
                else if (tempList.Any(t => t.PrimaryResult))
                {
                    if (tempList.Any(t => !t.PrimaryResult))
                    {
                        var secondaryJoint = tempList.First(t => !t.PrimaryResult);
                        image = CreateNewChartImage(secondaryJoint.MinAngle, secondaryJoint.MaxAngle);
                    }
                }
            }

            return image;
        }
        #endregion
        #region Contact Time
        /// <summary>
        /// Gives one row per result, ordered by RunningNumber, for plotting contact time per
        /// repetition.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetContactTimeGraphData(TestBase test)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("Repetition", typeof(int));
            dataTable.Columns.Add("ContactTime", typeof(double));

            foreach (ContactTimeTestResult result in test.Results.Cast<ContactTimeTestResult>().OrderBy(t => t.RunningNumber))
            {
                dataTable.Rows.Add(result.RunningNumber, result.ContactTime);
            }

            return dataTable;
        }

        /// <summary>
        /// Always returns a table with the three columns. It holds one row only when the test is a
        /// ContactTimeTest; otherwise the table is empty.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetContactTimeSummaryData(TestBase test)
        {
            var dataTable = new DataTable();
            dataTable.Columns.Add("NumberOfContacts", typeof(int));
            dataTable.Columns.Add("TotalTime", typeof(double));
            dataTable.Columns.Add("Frequency", typeof(double));

            // Recomputes the test first, so TotalTime and Frequency reflect the current results
            // before they are read.
            test.CalculateResults();
            if (test is ContactTimeTest ct)
            {
                // The contact count is the number of results. TotalTime and Frequency are cut to
                // three decimals through TruncateDouble.
                dataTable.Rows.Add(ct.Results.Count, ct.TotalTime.TruncateDouble(3),  ct.Frequency.TruncateDouble(3));
            }

            return dataTable;
        }
        #endregion
        public static Bitmap GetLogo()
        {
            return MlSettings.GetLogoImage();
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Scales an image to fit inside a picture box while keeping its aspect ratio. The box size
        /// is treated as centimetres and converted to 96-DPI pixels. The smaller of the two
        /// box/image ratios is applied to both sides, and the result is converted back to
        /// centimetres. For example, a box of 5.08 by 2.54 cm is 192 by 96 px; against a 384 by 96
        /// px image the ratios are 0.5 and 1, so 0.5 gives 192 by 48 px, which is 5.08 by 1.27 cm.
        /// </summary>
        public static Telerik.Reporting.Drawing.SizeU GetImageSize(Bitmap image, Telerik.Reporting.Drawing.SizeU pictureBoxSize)
        {
            float pWidthCm = (float)pictureBoxSize.Width.Value / 2.54F * 96F;
            float pHeightCm = (float)pictureBoxSize.Height.Value / 2.54F * 96F;
            float imageWidthPx = image.Width;
            float imageHeightPx = image.Height;
            float pWidthDiff = pWidthCm / imageWidthPx;
            float pHeightDiff = pHeightCm / imageHeightPx;
            float minDiff = Math.Min(pWidthDiff, pHeightDiff);
            imageWidthPx = imageWidthPx * minDiff / 96 * 2.54F;
            imageHeightPx = imageHeightPx * minDiff / 96 * 2.54F;
            return new Telerik.Reporting.Drawing.SizeU(Telerik.Reporting.Drawing.Unit.Cm(imageWidthPx), Telerik.Reporting.Drawing.Unit.Cm(imageHeightPx));
        }
        /// <summary>
        /// Returns a new bitmap the size of the image, with every pixel's alpha multiplied by
        /// opacity; for example, 0.5 halves it and 1 keeps it. On any exception it shows the
        /// message in a message box and returns null.
        /// </summary>
        public static Bitmap SetImageOpacity(System.Drawing.Image image, float opacity)
        {
            try
            {
                //create a Bitmap the size of the image provided  
                Bitmap bmp = new Bitmap(image.Width, image.Height);

                //create a graphics object from the image  
                using (Graphics gfx = Graphics.FromImage(bmp))
                {
                    //create a color matrix object  
                    var matrix = new ColorMatrix();
                    //set the opacity  
                    matrix.Matrix33 = opacity;

                    //create image attributes  
                    using (var attributes = new ImageAttributes())
                    {
                        //set the color matrix attribute  
                        attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default, ColorAdjustType.Bitmap);

                        //draw the original image on the new image using the image attributes  
                        gfx.DrawImage(image, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                    }
                }

                return bmp;
            }
            catch(Exception e) { System.Windows.Forms.MessageBox.Show(e.Message); return null; }
        }
        /// <summary>
        /// Draws a -180 to 180 degree gauge over a 300 degree arc. A green band covers the whole
        /// range and a blue band covers minValue to maxValue. The needle is transparent, so only
        /// the bands and the white ticks and labels show.
        /// </summary>
        private static Bitmap CreateNewChartImage(int minValue, int maxValue)
        {
            var gauge = new AngularGauge()
            {
                Width = 250,
                Height = 250,
                DisableaAnimations = false,
                FromValue = -180,
                ToValue = 180,
                LabelsStep = 40, //just a small trick to generate only 9 steps
                TicksStep = 10,
                Wedge = 300,
                TicksForeground = new SolidColorBrush(Colors.White),
                Foreground = new SolidColorBrush(Colors.White),
                FontWeight = System.Windows.FontWeights.Bold,
                NeedleFill = new SolidColorBrush(System.Windows.Media.Colors.Transparent),
                SectionsInnerRadius = .5
            };



            var primarySection = new AngularSection
            {
                FromValue = minValue,
                ToValue = maxValue,
                Fill = new SolidColorBrush(Colors.CornflowerBlue)
                
            };

            var secondarySection = new AngularSection
            {
                FromValue = -180,
                ToValue = 180,
                Fill = new SolidColorBrush(Colors.SeaGreen)
            };

            // The full-range section is added first and the measured range second, so the blue
            // band is drawn over the green one.
            gauge.Sections.Add(secondarySection);
            gauge.Sections.Add(primarySection);

            // The gauge is not in any window, so a layout pass is run by hand. This sets its
            // ActualWidth and ActualHeight before EncodeVisual sizes the render target from them.
            var viewbox = new Viewbox { Child = gauge };
            viewbox.Measure(gauge.RenderSize);
            viewbox.Arrange(new Rect(new Point(0, 0), gauge.RenderSize));
            viewbox.UpdateLayout();
            
            return EncodeVisual(gauge, new PngBitmapEncoder());
        }

        /// <summary>
        /// Renders the visual at 96 DPI in premultiplied BGRA and encodes one frame with the given
        /// encoder into memory. It then loads that encoded stream as a System.Drawing Bitmap.
        /// </summary>
        private static Bitmap EncodeVisual(FrameworkElement visual, BitmapEncoder encoder)
        {
            using (var memoryStream = new MemoryStream())
            {
                var bitmap = new RenderTargetBitmap((int)visual.ActualWidth, (int)visual.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                // write data to stream.
                encoder.Save(memoryStream);
                using (var streamImage = new Bitmap(memoryStream))
                {
                    return new Bitmap(streamImage);
                }
            }
        }

        /// <summary>
        /// True when the system settings resolved through Caliburn's IoC container report the
        /// metric system of measurement.
        /// </summary>
        private bool CheckSom()
        {
            return IoC.Get<ISystemSettings>().SystemOfMeasurement == SystemOfMeasurement.Meters;
        }
        #endregion

        #region Test parameters
        /// <summary>
        /// The parameter rows the templates bind by name; the report data service builds them.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public List<ReportsDataProviderService.TestParameterObj> GetTestParameters(TestBase test, bool leftTable, object[] testResults, bool commentOnly)
        {
            return new ReportsDataProviderService().GetTestParameters(test, leftTable, testResults, commentOnly);
        }

        /// <summary>
        /// Holds a name and its value, both as strings, for a test-parameter row.
        /// </summary>
        public class TestParameterObj
        {
            public string Parameter { get; set; }
            public string ParameterValue { get; set; }
        }
        #endregion
    }
}
