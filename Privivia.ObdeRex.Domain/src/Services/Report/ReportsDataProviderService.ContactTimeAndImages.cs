/*
 * Builds report data for contact-time tests, either as a one-row summary table or container or as
 * per-contact pairs, and supplies the images used in reports: the logo, a copy of an image with
 * reduced transparency, joint-flexibility chart images and bitmaps rendered from WPF visuals. The
 * contact-time methods call CalculateResults on the test before reading its totals, because
 * TotalTime, Frequency and AverageContactTime are read from the test only after that call. The
 * image helpers are static and share no state, while CheckSom reads the measurement system from
 * the Caliburn.Micro IoC container each time it is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Converters;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Reports;
using Privivia.ObdeRex.Domain.Entities.Reports.DataEntities;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Report;
using Privivia.ObdeRex.Domain.Interfaces.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using DistanceConverter = Privivia.ObdeRex.Domain.Entities.Converters.DistanceConverter;
using VelocityConverter = Privivia.ObdeRex.Domain.Entities.Converters.VelocityConverter;
using LengthConverter = Privivia.ObdeRex.Domain.Entities.Converters.LengthConverter;

namespace Privivia.ObdeRex.Domain.Services.Report
{
    public partial class ReportsDataProviderService
    {
        /// <summary>
        /// Returns a DataTable for data-bound report sources, holding at most one row with the
        /// contact count and the total time and frequency, each passed through TruncateDouble(3).
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        [Obsolete("use GetSummaryForContactTimeTest instead")]
        public DataTable GetContactTimeSummaryData(TestBase test)
        {
            // The columns are always added, so a test that is not a ContactTimeTest still gives a
            // table with the full schema and zero rows.
            var table = new DataTable();
            table.Columns.Add("NumberOfContacts", typeof(int));
            table.Columns.Add("TotalTime", typeof(double));
            table.Columns.Add("Frequency", typeof(double));
            // Runs before the type check, so the calculation happens even for tests that add no
            // row.
            test.CalculateResults();

            var ct = test as ContactTimeTest;
            if (ct != null)
            {
                table.Rows.Add(ct.Results.Count, ct.TotalTime.TruncateDouble(3), ct.Frequency.TruncateDouble(3));
            }

            return table;
        }
        /// <summary>
        /// Does not call CalculateResults and reads only the stored results. Cast throws
        /// InvalidCastException if any result is not a ContactTimeTestResult.
        /// </summary>
        public IReportDataContainer GetDataForContactTimeTest(TestBase test)
        {
            var result = new ContactTimeRd();
            // Results stored with running numbers 3, 1, 2 come out as pairs keyed 1, 2, 3, so the
            // listing follows the contact order and not the storage order.
            foreach (var testResult in test.Results.Cast<ContactTimeTestResult>().OrderBy(t => t.RunningNumber))
            {
                result.ContactTimes.Add(new KeyValuePair<int, double>(testResult.RunningNumber, testResult.ContactTime));
            }

            return result;
        }
        public IReportDataContainer GetSummaryForContactTimeTest(TestBase test)
        {
            var result = new ContactTimeRd();

            // Must come before the property reads below, which read the totals from the test.
            test.CalculateResults();

            var ct = test as ContactTimeTest;

            // For any other test type the container is returned with its fields left at their
            // defaults.
            if (ct != null)
            {
                result.ContactsNumber = ct.Results.Count;
                result.TotalTime = ct.TotalTime;
                result.Frequency = ct.Frequency;
                result.AverageContactTime = ct.AverageContactTime;
            }

            return result;
        }

        public static System.Drawing.Bitmap GetLogo()
        {
            return MlSettings.GetLogoImage();
        }

        /// <summary>
        /// Draws the image onto a new bitmap of the same size through a colour matrix that scales
        /// only alpha. An opacity of 0.5 turns a fully opaque pixel into one about half
        /// transparent.
        /// </summary>
        public static System.Drawing.Bitmap SetImageOpacity(System.Drawing.Image image, float opacity)
        {
            try
            {
                var bmp = new System.Drawing.Bitmap(image.Width, image.Height);
                using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(bmp))
                {
                    // Matrix33 is the alpha scale factor. The other diagonal entries of a new
                    // ColorMatrix are 1, so the colour channels are left as they are.
                    var colormatrix = new System.Drawing.Imaging.ColorMatrix
                    {
                        Matrix33 = opacity
                    };

                    using var imgAttribute = new System.Drawing.Imaging.ImageAttributes();
                    imgAttribute.SetColorMatrix(colormatrix, System.Drawing.Imaging.ColorMatrixFlag.Default, System.Drawing.Imaging.ColorAdjustType.Bitmap);
                    // The source rectangle covers the whole image in pixels and the destination
                    // covers the whole new bitmap, so no scaling or cropping occurs.
                    gfx.DrawImage(image, new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, image.Width, image.Height, System.Drawing.GraphicsUnit.Pixel, imgAttribute);
                }

                return bmp;

            }
            catch (Exception e)
            {
                // Any failure is shown to the user and reported to the caller as null, so callers
                // must handle a null bitmap.
                MessageBox.Show(e.Message);
                return null;
            }
        }

        private static System.Drawing.Bitmap CreateNewChartImage(int minValue, int maxValue)
        {
            return null;
        }

        /// <summary>
        /// Picks one joint-flexibility result and passes its minimum and maximum angles to
        /// CreateNewChartImage, cut to whole degrees by the int casts. It returns null when there
        /// are no results.
        /// </summary>
        public static System.Drawing.Bitmap GetJointFlexibilityGraphData(ITestBase test, bool primary = true)
        {
            var resultsList = test.Results.Cast<JointFlexibilityTestResult>().ToList();
            System.Drawing.Bitmap result = null;
            if (resultsList.Any())
            {
                // The primary chart uses the result flagged PrimaryResult, or the first result if
                // none is flagged.
                if (primary)
                {
                    var testRes = resultsList.Any(t => t.PrimaryResult)
                        ? resultsList.First(t => t.PrimaryResult)
                        : resultsList.First();
                    result = CreateNewChartImage(testRes.MinAngle, testRes.MaxAngle);
                }
                else if (resultsList.Any(t => t.PrimaryResult))
                {
                    // The secondary chart is made only when one result is flagged primary and
                    // another is not, and it uses the first unflagged result.
                    if (resultsList.Any(t => !t.PrimaryResult))
                    {
                        var testRes = resultsList.First(t => !t.PrimaryResult);
                        result = CreateNewChartImage(testRes.MinAngle, testRes.MaxAngle);
                    }
                }
            }
            return result;
        }

        public class TestParameterObj
        {
            public string Parameter { get; set; }
            public string ParameterValue { get; set; }
        }

        /// <summary>
        /// Renders the visual at its laid-out size, encodes it with the given encoder and decodes
        /// the encoded bytes into a GDI+ bitmap.
        /// </summary>
        private static System.Drawing.Bitmap EncodeVisual(FrameworkElement visual, BitmapEncoder encoder)
        {
            using var stream = new MemoryStream();

            // The int casts drop fractional sizes, so a 100.7 by 50.2 element renders at 100 by 50
            // pixels, at 96 DPI with premultiplied alpha.
            var renderBitmap = new RenderTargetBitmap((int)visual.ActualWidth, (int)visual.ActualHeight, 96, 96, PixelFormats.Pbgra32);

            renderBitmap.Render(visual);
            encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
            encoder.Save(stream);
            using var decoded = new System.Drawing.Bitmap(stream);
            return new System.Drawing.Bitmap(decoded);
        }

        /// <summary>
        /// True only when the system settings select meters as the system of measurement.
        /// </summary>
        private bool CheckSom()
        {
            return IoC.Get<ISystemSettings>().SystemOfMeasurement ==
                            SystemOfMeasurement.Meters;
        }
        private DistanceConverter _distConverter = new();
        private VelocityConverter _velConverter = new();
        private LengthConverter _lengthConverter = new();

    }
}
