/*
 * Runs a standing-balance test on a force plate by turning each four-cell force sample into
 * centre-of-pressure coordinates, kept in three parallel lists, and turning those lists into a
 * PosturalSwayTestResult. In a live run, Start clears the lists, ProcessData sends primary force
 * plate samples to ProcessForcePlateData, and Stop calls CalculateResults, which fills the result
 * and adds it to Results. Recalculate sets Offline, replays the stored raw samples between an
 * existing result's Start and End through the same sample path, and hands the new result back
 * without adding it to Results. GenerateCopCollection builds the centred rows used by
 * CalculateResults and by the static GetAreaValues, and SaveAll and Delete persist or remove
 * results together with the base test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AutoMapper;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.System;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Template;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Services.Calc;
using Privivia.ObdeRex.Domain.Services.Tools;
using Dew.Math;
using Dew.Signal;
using NHibernate;
using Environment = System.Environment;
using Privivia.ObdeRex.Domain.Interfaces.Repository;
using MathNet.Numerics;
 using Privivia.ObdeRex.Domain.Interfaces.Data;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    [Serializable]
    public class PosturalSwayTest : TestBase
    {
        #region Fields
        /// <summary>
        /// Result being built for the current recording; the first sample creates it and
        /// CalculateResults fills it.
        /// </summary>
        private PosturalSwayTestResult _result;
        /// <summary>
        /// Passed to the caller's result object through Update at the end of Recalculate.
        /// </summary>
        private PosturalSwayTestResult _recalculatedResult;
        /// <summary>
        /// The x list, the y list and _timeList are parallel, with one entry per sample at the same
        /// index; Start or ProcessOfflineData must create them before samples arrive.
        /// </summary>
        private List<double> _xCopList;
        private List<double> _yCopList;
        private List<int> _timeList;
        private ISensor _sensor;
        private TemplateUnit _templateUnit;
        private double xCoefficient = 0.002881;
        private double yCoefficient = 0.003846;
        private DateTime _testTakenTime;
        /// <summary>
        /// Timestamp of the latest sample, used as the end of a live result.
        /// </summary>
        private int _timestamp;
        /// <summary>
        /// Plate dimensions, copied from the sensor's unit while either one is still zero.
        /// </summary>
        private int _fpLength;
        private int _fpWidth;
        #endregion

        #region Results

        /// <summary>
        /// Loads stored results on first use when the test has an id, and never returns null.
        /// </summary>
        public override ObservableCollection<ITestResult> Results
        {
            get
            {
                if (_results == null)
                {
                    // A test with TestId 0 has nothing stored, so it starts with an empty
                    // collection.
                    if (TestId != 0)
                        _results = new ObservableCollection<ITestResult>(IoC.Get<IAppDataManager>().GetTestResults(this));

                    _results ??= new ObservableCollection<ITestResult>();
                }
                return _results;
            }
        }
        #endregion

        #region Properties

        public uint RequiredTime { get; set; }
        /// <summary>
        /// When true, Stop finishes the test without calculating a result.
        /// </summary>
        public bool Reset { get; set; }
        #endregion

        #region Constructors

        /// <summary>
		/// For NHibernate
		/// </summary>
        public PosturalSwayTest()
        {
        }

        public PosturalSwayTest(TestType type, TemplateProtocolStep protocolStep, bool setInitialStatus = true)
            : base(type, protocolStep, setInitialStatus)
        {

        }
        #endregion

        #region Data

        /// <summary>
        /// Only samples from a ForcePlateSensor on the primary unit, when that unit is a
        /// TemplateUnit, go to the centre-of-pressure path; all other samples are handled by the
        /// base class.
        /// </summary>
        protected override bool ProcessData(DataReceivedEventArgs e, ITestBase t, ITemplateUnit u)
        {
            if (e.Sensor is ForcePlateSensor && u.IsPrimary && u is TemplateUnit tu)
            {
                return (ProcessForcePlateData(e, tu));
            }

            return base.ProcessData(e, t, u);
        }



        /// <summary>
        /// When ShouldRecalculate is set, clears all capture state and replays every stored
        /// measurement through the live sample path with saving turned off, then calculates
        /// results.
        /// </summary>
        protected override bool ProcessOfflineData(OfflineDataReceivedEventArgs e, ITestBase t, TemplateUnit u, CombinedTemplateUnit cu)
        {
            // This code is only used for recalculation of the previously measured data
            if (e.ShouldRecalculate)
            {
                _xCopList = new List<double>();
                _yCopList = new List<double>();
                _timeList = new List<int>();
                // With _result null, the first replayed sample creates a fresh result; since
                // Results is already filled, TimestampOffset is kept and Start stays comparable
                // with the stored result.
                _result = null;

                foreach (var measurement in e.Data)
                {
                    DataReceivedEventArgs ee = new DataReceivedEventArgs()
                    {
                        Data = measurement,
                        Sensor = u.PreferredSensor,
                        ShouldPlot = true,
                        ShouldSave = false
                    };
                    ProcessForcePlateData(ee, u);
                }

                CalculateResults();
                return true;
            }

            return base.ProcessOfflineData(e, t, u, cu);
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Each sample is an object array: index 0 holds an int timestamp and indices 1 to 4 hold
        /// the four float cell forces.
        /// </summary>
        private bool ProcessForcePlateData(DataReceivedEventArgs e, TemplateUnit t)
        {
            ISensor s = e.Sensor;
            object[] v = e.Data;
            _timestamp = (int)v[0];

            IMessage msg = new MessageForTestDebugger(MessageActions.TestDebug,new object[]
            {
                string.Format("Timestamp = {0}", _timestamp)
            });
            IoC.Get<IEventAggregator>().PublishOnUIThreadAsync(msg);

            // The first sample of a recording creates the result and sets its Start relative to
            // TimestampOffset.
            if (_result == null)
            {
                // The offset is taken only when no result exists yet. For example, a first sample
                // at 5000 sets the offset to 5000 and Start to 0, and a later recording that
                // begins at 9000 gets Start 4000.
                if (!Results.Any())
                {
                    TimestampOffset = _timestamp;
                }
                _result = new PosturalSwayTestResult(this)
                {
                    Start = _timestamp - TimestampOffset,
                    Taken = DateTime.Now
                };
            }

            if(_fpLength == 0 || _fpWidth == 0)
            {
                // The direct cast requires the sensor's unit to be a ForcePlateUnit; a null unit
                // leaves the dimensions at zero, so the next sample tries again.
                ForcePlateUnit fpUnit = (ForcePlateUnit)e.Sensor.Unit;
                if (fpUnit != null)
                {
                    _fpWidth = fpUnit.Width;
                    _fpLength = fpUnit.Length;
                }
            }

            _sensor = s;
            _templateUnit = t;

            float f1 = (float)v[1];
            float f2 = (float)v[2];
            float f3 = (float)v[3];
            float f4 = (float)v[4];

            // Negative readings are clamped to zero before they are summed and weighted.
            if (f1 < 0) f1 = 0;
            if (f2 < 0) f2 = 0;
            if (f3 < 0) f3 = 0;
            if (f4 < 0) f4 = 0;

            float totalValue = f1 + f2 + f3 + f4;
            double totalWeight = Privivia.ObdeRex.Domain.Services.Calc.Convert.NewtonToKg(totalValue);
            // The ML coordinate is the share of force on cells 1 and 4 times the plate length, and
            // AP is the share on cells 1 and 2 times the width. For example, f1 = f4 = 100 and f2
            // = f3 = 300 give 200 / 800 = 0.25, so a length of 400 yields 100.
            float cop_SwayML = ((f1 + f4) * _fpLength) / totalValue;
            float cop_SwayAP = ((f1 + f2) * _fpWidth) / totalValue;

            // A sample with no load has no centre of pressure and is not recorded.
            if (totalValue > 0)
            {
                _xCopList.Add(cop_SwayML);
                _yCopList.Add(cop_SwayAP);
                _timeList.Add(_timestamp);
            }

            // Only live samples are forwarded for display; replayed samples are not.
            if (!Offline)
                OnDataAvailable(s, new object[] { v, null }, t);

            return true;
        }

        /// <summary>
        /// Splits the angle range into 3-degree bins from 0 up to and including 360 (121 bins). In
        /// each bin it keeps the row with the greatest distance, so the output is the outer outline
        /// of the sway, ordered by angle.
        /// </summary>
        private static IEnumerable<double[]> FindMaxValues(IEnumerable<double[]> sourceCollection)
        {
            // Materialised once because the bin filter below runs over the whole collection once
            // per bin.
            IList<double[]> coplist = sourceCollection as IList<double[]> ?? sourceCollection.ToList();

            List<double[]> maxValueList = new List<double[]>();
            for (int i = 0; i <= 360; i += 3)
            {
                List<double[]> thirdList = coplist.Where(t => t[0] >= i && t[0] < (i + 3)).ToList();
                double[] maxArr = new double[] { };
                double maxFromList = 0.0;
                foreach (var arr in thirdList)
                {
                    // for distance
                    if (!(arr[3] < maxFromList))
                    {
                        maxFromList = arr[3];
                        maxArr = arr;
                    }
                }

                // Bins with no rows add nothing, so the outline can have fewer than 121 points.
                if (maxArr.Any())
                    maxValueList.Add(maxArr);
            }

            return maxValueList;
        }

        /// <summary>
        /// Takes either raw rows (timestamp, x, y) or extracted lists (x, y and an optional time
        /// list) and returns rows centred on a mean or on given averages; returns null when both
        /// sources are null.
        /// </summary>
        private static IEnumerable<double[]> GenerateCopCollection(IEnumerable<object[]> rawDataCollection, IEnumerable<object> extractedDataCollection, IEnumerable<double> averageValues)
        {
            if (rawDataCollection == null && extractedDataCollection == null)
                return null;

            List<double> xValues = new List<double>();
            List<double> yValues = new List<double>();
            List<int> tList = new List<int>();

            // Extracted lists are used only when no raw rows are given.
            if (rawDataCollection == null)
            {
                List<object> tempCollection = extractedDataCollection.ToList();

                xValues = tempCollection[0].As<List<double>>();
                yValues = tempCollection[1].As<List<double>>();
                // Without a time list, every row gets timestamp 0.
                tList = tempCollection.Count > 2 ? tempCollection[2].As<List<int>>() : null;
            }
            else
            {
                // Each list is sorted by timestamp on its own, so x, y and time stay aligned by
                // index.
                xValues = rawDataCollection.OrderBy(t => t[0]).Select(t => t[1]).Cast<float>().Select(dummy => (double)dummy).ToList();
                yValues = rawDataCollection.OrderBy(t => t[0]).Select(t => t[2]).Cast<float>().Select(dummy => (double)dummy).ToList();
                tList = rawDataCollection.OrderBy(t => t[0]).Select(t => t[0]).Cast<int>().ToList();
            }

            var xValuesTransformed = GenericCalc.LowPassFilter(10,200,xValues);
            var yValuesTransformed = GenericCalc.LowPassFilter(10, 200, yValues);

            // Filtered values replace the inputs only when there are more than 400 samples;
            // shorter series stay unfiltered.
            if (xValues.Count() > 400)
            {
                int c = 0;
                for (int i = 0; i< xValues.Count; i++)
                {
                    float x;
                    float y;
                    // The first 200 outputs take filtered values mirrored from index 400 down to
                    // 201 (c = 0 reads 400, c = 199 reads 201); later outputs read the same index.
                    if (c < 200)
                    {
                        x = (float)xValuesTransformed[400 - c];
                        y = (float)yValuesTransformed[400 - c];
                    }
                    else
                    {
                        x = (float)xValuesTransformed[c];
                        y = (float)yValuesTransformed[c];
                    }
                    xValues[i] = x;
                    yValues[i] = y;
                    c++;
                }
            }
            double avgX = 0;
            double avgY = 0;
            // Given averages are read as x at index 0 and y at index 1; otherwise the series' own
            // means are used, so each coordinate becomes an offset from the mean centre.
            if (averageValues != null)
            {
                avgX = averageValues.ToArray()[0];
                avgY = averageValues.ToArray()[1];
            }
            else
            {
                avgX = xValues.Average();
                avgY = yValues.Average();
            }


            var newXValues = xValues.Select(xValue => new { xValue, newX = xValue - avgX }).Select(dummy => dummy.newX).ToList();

            var newYValues = yValues.Select(yValue => new { yValue, newY = yValue - avgY }).Select(dummy => dummy.newY).ToList();

            List<double[]> copList = new List<double[]>();

            for (int i = 0; i < newXValues.Count; i++)
            {
                int t = 0;
                if (tList != null)
                    t = tList[i];

                double newXValue = newXValues[i];
                double newXValue2 = newYValues[i];

                // Radial distance of the point from the centre.
                double dist = Math.Sqrt(Math.Pow(newXValue, 2) + Math.Pow(newXValue2, 2));
                // Atan returns -90 to 90 degrees, and the quadrant corrections below map this to 0
                // to 360. For example, (-1, -1) gives 45 + 180 = 225, and (1, -1) gives -45 + 360
                // = 315.
                double angle = Math.Atan(newXValue2 / newXValue);
                angle = angle * (180 / Math.PI);

                if (newXValue < 0 && newXValue2 >= 0)
                {
                    angle = angle + 180;
                }
                else if (newXValue < 0 && newXValue2 < 0)
                {
                    angle = angle + 180;
                }

                if (newXValue >= 0 && newXValue2 < 0)
                {
                    angle = angle + 360;
                }

                // Row layout is angle, x, y, distance, timestamp; CalculateResults and
                // FindMaxValues read these by position.
                copList.Add(new double[] { angle, newXValue, newXValue2, dist, t });
            }


            return copList;
        }

        #endregion


        #region Public methods

        /// <summary>
        /// Saves the base test first, then each result.
        /// </summary>
        public override bool SaveAll(bool overrideDal = false)
        {
            var result = true;
            bool applySave = true;
            string diagMessage = "";


            // With overrideDal, the outcome of the base save is ignored and each result is written
            // through EmergencySave; otherwise a failed base save stops the method before any
            // result is touched.
            if (overrideDal)
                base.SaveAll(overrideDal);
            else if (!base.SaveAll())
                return false;

            // The first result that fails to persist stops the loop, so later results are not
            // tried; the method then logs a warning and returns false.
            foreach (var r in Results)
            {
                if (overrideDal)
                    NHibernateHelper.EmergencySave(r);

                else if (!IoC.Get<IAppDataManager>().Persist(r))
                {
                    applySave = false;
                    diagMessage = "Postural sway test result failed to save.";

                    break;
                }
            }

            if (!applySave)
            {
                Logger.Warn("Test save doesn't succeed. " + diagMessage);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Clears the capture lists and _result so the next sample starts a new recording; the
        /// taken time recorded here becomes the Taken value of the live result.
        /// </summary>
        public override TestStartResult Start(bool customRecording = false, Recording recording = Recording.Off)
        {
            GenericMessage msg = new GenericMessage(MessageActions.TestStart);

            EventAggregator.PublishOnUIThreadAsync(msg);

            _testTakenTime = DateTime.Now;
            _xCopList = new List<double>();
            _yCopList = new List<double>();
            _timeList = new List<int>();
            _result = null;

            return base.Start(customRecording, recording);
        }

        /// <summary>
        /// The first call asks the view for a 5 countdown and returns CountingDown; only a call
        /// made while Countingdown is true marks the test as Started and starts the base test.
        /// </summary>
        public override TestStartResult StartTest()
        {
            if (!Countingdown)
            {
                IMessage msg = new MessageForTestView(MessageActions.CheckCountdown, new object[] { 5 });
                EventAggregator.PublishOnUIThreadAsync(msg);
                return TestStartResult.CountingDown;
            }
            ChangeTestStatus(TestStatuses.Started);

            return base.StartTest();
        }

        /// <summary>
        /// Calculation runs only after the base stop has completed. The status becomes Finished
        /// whether or not Reset skipped the calculation.
        /// </summary>
        public override async Task Stop(bool silentStop = false)
        {
            await base.Stop(silentStop);
            if (!Reset)
                CalculateResults();

            ChangeTestStatus(TestStatuses.Finished);
        }

        /// <summary>
        /// Builds centred rows from the capture lists, then derives distance statistics, path
        /// lengths, velocities, ranges, alignment, spectral frequencies and sway area, and stores
        /// them in _result.
        /// </summary>
        public override void CalculateResults()
        {
            double total = 0.0;
            List<double> swayValues = new List<double>();

            double totalCopDist = 0.0;
            double sumSagittalDist = 0.0;
            double sumFrontalDist = 0.0;
            double sumRadialDist = 0.0;

            double sumSagittalVelocity = 0.0;
            double sumFrontalVelocity = 0.0;
            double sumRadialVelocity = 0.0;

            double alignmentTotal = 0.0;

            // With fewer than 1000 samples, no result is produced.
            if(_timeList.Count() < 1000)
            {
                return;
            }

            List<object> extractedDataCollection = new List<object>
            {
                _xCopList,
                _yCopList,
                _timeList
            };

            var copCollection = GenerateCopCollection(null, extractedDataCollection, null).ToList();

            for (int i = 0; i < copCollection.Count; i++)
            {
                total += copCollection[i][3];
                swayValues.Add(copCollection[i][3]);

                // The step quantities below use each row and the row after it.
                if (i < copCollection.Count - 1)
                {
                    double y2y1 = copCollection[i + 1][2] - copCollection[i][2];
                    double x2x1 = copCollection[i + 1][1] - copCollection[i][1];


                    // Absolute per-step changes add up to separate AP and ML path lengths, while
                    // the total path adds up their Euclidean step lengths.
                    double sagittalDist = Math.Abs(y2y1);
                    double frontalDist = Math.Abs(x2x1);
                    sumSagittalDist += sagittalDist;
                    sumFrontalDist += frontalDist;

                    totalCopDist += Math.Sqrt(Math.Pow(frontalDist, 2) + Math.Pow(sagittalDist, 2));
                    // Each step is divided by a fixed 0.005, so a step of 0.01 adds 2 to the
                    // velocity sum.
                    sumSagittalVelocity += sagittalDist/0.005;
                    sumFrontalVelocity += frontalDist/0.005;
                    sumRadialVelocity += Math.Sqrt(Math.Pow(frontalDist, 2) + Math.Pow(sagittalDist, 2)) / 0.005;

                    //angle calculation
                    double angle = 0;
                    // The step direction is left at 0 when either difference is zero, but the
                    // quadrant corrections still apply. For example, x2x1 = -0.5 with y2y1 = 0
                    // gives 180.
                    if (y2y1 != 0 && x2x1 != 0)
                    {
                        angle = Math.Atan(y2y1 / x2x1);
                        angle = angle * (180 / Math.PI);
                    }


                    if (x2x1 < 0 && y2y1 >= 0)
                    {
                        angle = angle + 180;
                    }
                    else if (x2x1 < 0 && y2y1 < 0)
                    {
                        angle = angle + 180;
                    }
                    else if (x2x1 >= 0 && y2y1 < 0)
                    {
                        angle = angle + 360;
                    }

                    // A step at 0 degrees adds 180, a step at 180 degrees adds 0, and a step at
                    // 270 degrees adds -90.
                    alignmentTotal += (180 - Math.Abs(angle));
                }
            }


            // Mean and standard deviation are taken over the radial distance of every row.
            var mean = total / copCollection.Count;

            double stdDev = GenericCalc.CalculateStdDev(swayValues);
            double alignment = alignmentTotal / (copCollection.Count - 1);

            double meanVelocityAp = sumSagittalVelocity / (copCollection.Count - 1);
            double meanVelocityMl = sumFrontalVelocity / (copCollection.Count - 1);
            double meanVelocityRadial = sumRadialVelocity / (copCollection.Count - 1);

            // Peak-to-peak extent of the centred AP (y) and ML (x) coordinates.
            double rangeAp = copCollection.Max(t => t[2]) - copCollection.Min(t => t[2]); //Sagittální
            double rangeMl = copCollection.Max(t => t[1]) - copCollection.Min(t => t[1]); //Frontální

            GenericCalc.SimpleFft filteringService = new GenericCalc.SimpleFft();
            // Each spectrum row is read as frequency at index 0 and magnitude at index 1.
            List<double[]> fftPathMl = filteringService.CalfFFt(copCollection.Select(t => t[1]).ToList(), 200, true, false);
            List<double[]> fftPathAp = filteringService.CalfFFt(copCollection.Select(t => t[2]).ToList(), 200, true, false);
            double totalCopDistMl = 0.0;
            double totalCopDistAp = 0.0;
            int mSelectedIndex = 0;
            // Sums the magnitudes below frequency 1 and records the first bin at or above it. If
            // no bin reaches 1, mSelectedIndex stays 0 and both frequencies below stay 0.
            for (int i = 0; i < fftPathMl.Count; i++)
            {
                if (fftPathMl[i][0] < 1)
                {
                    totalCopDistMl += fftPathMl[i][1];
                    totalCopDistAp += fftPathAp[i][1];
                }
                else
                {
                    mSelectedIndex = i;
                    break;
                }
            }
            double tempVariable1 = 0;
            double tempVariable2 = 0;
            //fft (80 percent)
            double freqMl80 = 0;
            double freqAp80 = 0;
            // Finds the first frequency where the running sum reaches 80 percent of the sub-1
            // total. For example, magnitudes 2, 5 and 3 at 0.1, 0.2 and 0.3 give a total of 10 and
            // running sums of 2, 7 and 9, so the result is 0.3.
            for (int i = 0; i < mSelectedIndex; i++)
            {
                tempVariable1 = tempVariable1 + fftPathMl[i][1];
                if (tempVariable1 >= totalCopDistMl * 0.8)
                {
                    freqMl80 = fftPathMl[i][0];
                    break;
                }
            }

            for (int i = 0; i< mSelectedIndex; i++)
            {
                tempVariable2 = tempVariable2 + fftPathAp[i][1];
                if (tempVariable2 >= totalCopDistAp * 0.8)
                {
                    freqAp80 = fftPathAp[i][0];
                    break;
                }
            }

            // Area is a fan of triangles around the centre, each formed by two neighbouring
            // outline points.
            List<double[]> maxValCopDistance = FindMaxValues(copCollection).ToList();
            double totalAreaArapezia = 0.0;
            for (int i = 0; i < maxValCopDistance.Count; i++)
            {
                double c, b;
                double cAngle;
                // The last triangle joins the final point back to the first, across an angle of
                // 360 minus the last angle plus the first angle.
                if (i == maxValCopDistance.Count - 1)
                {
                    c = maxValCopDistance[i][3];
                    b = maxValCopDistance[0][3];
                    cAngle = (360 - maxValCopDistance[i][0]) + maxValCopDistance[0][0];
                }
                else
                {
                    c = maxValCopDistance[i][3];
                    b= maxValCopDistance[i+1][3];
                    cAngle = maxValCopDistance[i+1][0] - maxValCopDistance[i][0];
                }

                // This is formula for area of arapezia. which is S =  1/2 * a * b * Sin(lambda)
                totalAreaArapezia += 0.5 * c * b * Math.Sin(cAngle * 0.0174532925);
            }

            _result.MeanCopDistance = mean;
            _result.StdCopDistance = stdDev;
            _result.Area = totalAreaArapezia;


            _result.PathAp = sumSagittalDist;
            _result.PathMl = sumFrontalDist;
            _result.PathLength = totalCopDist;
            _result.MeanPathVelocityAp = meanVelocityAp;
            _result.MeanPathVelocityMl = meanVelocityMl;
            _result.MeanPathVelocity = meanVelocityRadial;

            _result.RangeAp = rangeAp;
            _result.RangeMl = rangeMl;


            _result.Alignment = alignment;


            _result.FftPathAp = freqAp80;
            _result.FftPathMl = freqMl80;

            // A live result gets its taken time, side and relative End, is added to Results and is
            // published. A replayed result is only exposed as RecalculatedResult.
            if (!Offline)
            {
                _result.Taken = _testTakenTime;
                _result.Side = TestSide;
                _result.End = _timestamp - TimestampOffset;
                Results.Add(_result);

                OnDataAvailable(_sensor, new object[] { null, _result }, _templateUnit);
            }
            else
            {
                RecalculatedResult = _result;
                _recalculatedResult = _result;
            }
        }

        /// <summary>
        /// Recalculate the postural sway test and send the new result to the result window
        /// </summary>
        /// <param name="result">The result whose Start and End select the data and which receives the update</param>
        public void Recalculate(ref object result)
        {
            // Returns when no data entry holds stored raw samples.
            if (Data.All(t => t.RawData.Count == 0))
                return;

            // Offline makes CalculateResults store RecalculatedResult instead of adding to
            // Results, and stops samples from being forwarded for display; the flag stays set
            // after this method returns.
            Offline = true;

            // Uses the first primary data entry whose UnitTypeMseId is 3.
            ITestData testData = Data.FirstOrDefault(t => t.TemplateUnit.IsPrimary &&
                                                                   t.TemplateUnit.UnitTypeMseId == (int)UnitTypes.ForcePlate);

            if (testData == null)
                return;

            ISensor s = null;
            TemplateUnit templateUnit = testData.TemplateUnit as TemplateUnit;
            // When no sensor is preferred, the unit is created by reflection from its stored type
            // name through a parameterless constructor, and its first sensor becomes the preferred
            // one. If the type or the constructor is not found, the method continues with no
            // preferred sensor.
            if (templateUnit.PreferredSensor == null)
            {
                Type unitType = Type.GetType(templateUnit.UnitType.FullName);
                if (unitType != null)
                {
                    ConstructorInfo ctor = unitType.GetConstructor(Type.EmptyTypes);
                    if (ctor != null)
                    {
                        var unit = ctor.Invoke(new object[] { }) as Unit;
                        if (unit == null)
                            return;

                        s = unit.Sensors[0];
                        templateUnit.PreferredUnit = unit;
                        templateUnit.PreferredSensor = s;
                    }
                }
            }

            ObjectArrayDictionary2 data = testData.RawData;
            if (data.Count == 0)
                return;

            // The result's Start and End are relative to TimestampOffset, and adding the offset
            // turns them into raw keys. For example, an offset of 5000 with Start 0 and End 6000
            // selects keys 5000 to 11000 inclusive.
            int start = ((dynamic)result).Start;
            int end = ((dynamic)result).End;

            start += TimestampOffset;
            end += TimestampOffset;

            // Values are taken in ascending key order so the replay follows the original sample
            // order.
            var dataSelect = data.Where(t => t.Key >= start && t.Key <= end).OrderBy(t => t.Key).ToDictionary(t => t.Key, t => t.Value).OrderBy(t => t.Key).Select(measurement => measurement.Value).ToList();

            OfflineDataReceivedEventArgs e = new OfflineDataReceivedEventArgs()
            {
                Data = dataSelect,
                Sensor = templateUnit.PreferredSensor,
                ShouldPlot = true,
                ShouldSave = false,
                ShouldRecalculate = true
            };

            if (ProcessOfflineData(e, this, templateUnit, null))
            {
                CalculateResults();
                ((dynamic)result).Update(_recalculatedResult);
            }
        }

        /// <summary>
        /// Converts TestId to a Guid and deletes this test's result rows in a transaction with
        /// native SQL before the base class deletes the test.
        /// </summary>
        public override void Delete()
        {
            LittleEndianGuidConverter littleEndianGuidConverter = new LittleEndianGuidConverter();
            Guid id = (Guid)littleEndianGuidConverter.Convert(TestId, null, null, null);

            using (var session = NHibernateHelper.GetSession())
            {
                using (ITransaction t = session.BeginTransaction())
                {
                    string q = "DELETE FROM PosturalSwayTestResult WHERE TEST=CHAR_TO_UUID(:id)";
                    // The id is passed as a string and turned back into a UUID by CHAR_TO_UUID
                    // inside the query.
                    session.CreateSQLQuery(q).SetParameter("id", id.ToString()).ExecuteUpdate();

                    t.Commit();
                }
                session.Close();
            }
            base.Delete();
        }

        /// <summary>
        /// Returns centred rows for outside callers, built from raw rows or from extracted lists.
        /// When maxValues is true, it returns only the 3-degree outline points that
        /// CalculateResults uses for the sway area.
        /// </summary>
        public static IEnumerable<double[]> GetAreaValues(IEnumerable<object[]> sourceCollection, IEnumerable<object> extractedCollection, IEnumerable<double> averageValues, bool maxValues)
        {
            IEnumerable<double[]> copCollection =
                GenerateCopCollection(sourceCollection, extractedCollection, averageValues);

            return maxValues ? FindMaxValues(copCollection) : copCollection;
        }
        #endregion
    }
}
