/*
 * Turns a stream of foot landing and take-off events into one result per step, using motion-sensor
 * samples for velocity and distance and inertial samples for side detection.
 * PrepareAndAnalyzeStrideData is the entry point: it copies test settings into fields, converts
 * raw laser or speed-sensor samples into five-column motion rows, cleans or builds the contact
 * events, and passes everything to AnalyzeStrideData. That method walks the events as a
 * landing/take-off state machine and calls CalculateResult once per landing-to-landing step.
 * CalculateResult computes either skating or running values and writes them by reflection into a
 * result of the caller's type. Velocity, stride trackers, side state and the growing result list
 * live in fields shared by these calls, and results keep accumulating across calls until Dispose
 * clears them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.TestResults;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.TestResults;

namespace Privivia.ObdeRex.Domain.Services.Calc;

  [Serializable]
  public class StrideCalc : CalcBase, IDisposable
  {
    /// <summary>
    /// The event the walk expects next; stays None until the first event of type 1 (a landing)
    /// arrives, and never returns to None after that.
    /// </summary>
    private StrideCalc.States _state;
    /// <summary>
    /// Chosen from the template's primary units in PrepareAndAnalyzeStrideData; if no branch
    /// matches it keeps its default, Lazer, the first enum value.
    /// </summary>
    private StrideCalc.PrimaryMotionSensor _motionSensor;
    /// <summary>
    /// Set only when motion rows exist; it gates the velocity and distance reads from _motionData
    /// in CalculateResult.
    /// </summary>
    private bool _distVelOn;
    /// <summary>
    /// Set only when IMU rows exist; it decides whether the side comes from IMU data or event
    /// sides, or from ImuCalc alone.
    /// </summary>
    private bool _sideDetectionOn;
    private bool _correctSideDetected;
    /// <summary>
    /// Set once CorrectSideInResults has run, so earlier results are relabelled only the first time
    /// the IMU reports a correct side.
    /// </summary>
    private bool _collectionSideUpdated;
    /// <summary>
    /// False when the IMU streams supply the contact events; steps then take their side from the
    /// landing event instead of from IMU data.
    /// </summary>
    private bool _cgInUse;
    /// <summary>
    /// Read from the template's "Skating" property; selects the glide/double-support branch of
    /// CalculateResult instead of the contact/flight branch.
    /// </summary>
    private bool _skating;
    /// <summary>
    /// Motion rows are read as [timestamp int, distance float, velocity float, force per kg float,
    /// power per kg float]; timing-gate rows are passed through unconverted.
    /// </summary>
    private List<object[]> _motionData;
    /// <summary>
    /// IMU rows are read only at column 0 as an int timestamp and column 6 as a float value.
    /// </summary>
    private List<object[]> _imuData;
    /// <summary>
    /// Created once in the constructor and returned directly by PrepareAndAnalyzeStrideData, so
    /// callers hold this same list.
    /// </summary>
    private readonly List<ITestResult> _resultsCollection;
    /// <summary>
    /// Timestamp of the first landing that starts the walk; exposed through TimeStampAtStart.
    /// </summary>
    private int _timestampOffset;
    private float _usedWeight;
    private float _usedHeight;
    /// <summary>
    /// Set from biometrics; it stays 0 if the person has no biometrics entry with a weight, and
    /// then the length-to-leg indices become infinite or NaN.
    /// </summary>
    private double _legLength;
    /// <summary>
    /// Average velocity of the latest step that had motion samples; when a step's window has none,
    /// the value from the previous step is reused. The Velocity setter can preset it.
    /// </summary>
    private double _velocity;
    /// <summary>
    /// Copied unchanged into every running result through the Incline variable.
    /// </summary>
    private double _incline;
    private double _prevDist;
    /// <summary>
    /// Side handed to each new ImuCalc; normalised to Left or Right in PrepareAndAnalyzeStrideData
    /// and overwritten after each step when no IMU data exists.
    /// </summary>
    private TestSide _nextStepSide;
    /// <summary>
    /// Result type to instantiate; it must have a public parameterless constructor for
    /// CreateResultObj to build it.
    /// </summary>
    private Type _returnType;
    private ImuCalc _imuCalc;
    private TestConditionCode _condition;
    /// <summary>
    /// Tracks one left stride from the landing that opens it to the next right landing that closes
    /// it. Working means open, Done means closed and waiting for the StrideLength case to read and
    /// reset it.
    /// </summary>
    [NonSerialized]
    private (bool Working, bool Done, int StartTime, double VelocityBeforeLanding, double VelocityAfterTakeOff, int EndTime) _leftStride;
    /// <summary>
    /// Mirror of the left tracker for strides opened by a right step and closed by the next left
    /// landing.
    /// </summary>
    [NonSerialized]
    private (bool Working, bool Done, int StartTime, double VelocityBeforeLanding, double VelocityAfterTakeOff, int EndTime) _rightStride;

    /// <summary>
    /// Write-only; the value is reported as-is in running results.
    /// </summary>
    public double Incline
    {
      set => this._incline = value;
    }

    /// <summary>
    /// Write-only preset of _velocity, used until a step with motion samples replaces it.
    /// </summary>
    public double Velocity
    {
      set => this._velocity = value;
    }

    /// <summary>
    /// Returns the timestamp of the first landing seen by the last analysis, or 0 before any
    /// landing.
    /// </summary>
    public override int TimeStampAtStart => this._timestampOffset;

    /// <summary>
    /// The result list is created once here and is only cleared, never replaced, so repeated
    /// analyses append to it.
    /// </summary>
    public StrideCalc() => this._resultsCollection = new List<ITestResult>();

    /// <summary>
    /// Turns ordered contact events into steps: every landing after a landing/take-off pair closes
    /// a step, and CalculateResult turns that triple into one result. Motion and IMU rows are
    /// stored in fields first because CalculateResult reads them from there. Any exception stops
    /// the walk and leaves the results gathered so far in the collection.
    /// </summary>
    private void AnalyzeStrideData(
      List<object[]> motionData,
      List<object[]> contactGridData,
      List<object[]> imuData,
      (int restartMark, int timestampOffset, int cgStartMark) startTime)
    {
      try
      {
        // Without contact events there are no steps, so the method returns before touching motion
        // or IMU state.
        if (contactGridData == null || !contactGridData.Any<object[]>())
          return;
        if (motionData != null && motionData.Any<object[]>())
        {
          // Copies the rows and turns on the velocity and distance reads; with no rows, _distVelOn
          // keeps its previous value.
          this._motionData = motionData.ToList<object[]>();
          this._distVelOn = true;
        }
        if (imuData != null && imuData.Any<object[]>())
        {
          this._imuData = imuData.ToList<object[]>();
          this._sideDetectionOn = true;
        }
        // A new ImuCalc per analysis, seeded with the current next-step side and whether IMU data
        // is available.
        this._imuCalc = new ImuCalc(this._nextStepSide, this._sideDetectionOn);
        List<(int TimeStamp, byte EventType, TestSide Side, int KneeAngle, int Torque)> list;
        // Contact-grid events are sorted by timestamp and get side Both with zero knee angle and
        // torque. IMU-derived events keep their own side, knee angle and torque columns in list
        // order.
        if (this._cgInUse)
          list = contactGridData.OrderBy<object[], int>(t => (int)t[0])
            .Select<object[], (int, byte, TestSide, int, int)>(element => ((int)element[0], (byte)element[1], TestSide.Both, 0, 0)).ToList<(int, byte, TestSide, int, int)>();
        else
          list = contactGridData.Select<object[], (int, byte, TestSide, int, int)>(element => ((int)element[0], (byte)element[1], (TestSide)element[2], (int)element[3], (int)element[4])).ToList<(int, byte, TestSide, int, int)>();
        this._state = StrideCalc.States.None;
        // With a restart mark, two synthetic events at that time are put in front: a landing (type
        // 1) first, then a take-off (type 0), because the second Insert at index 0 goes ahead of
        // the first. The first real landing then closes a step that began at the restart mark. The
        // synthetic side is the opposite of the first real event's side, or Both if its side is
        // neither.
        if (startTime.restartMark > 0)
        {
          var joinedObjects = list.FirstOrDefault();
          TestSide testSide = TestSide.Both;
          if (!joinedObjects.IsDefault<(int, byte, TestSide, int, int)>())
            testSide = joinedObjects.Side == TestSide.Left ? TestSide.Right : TestSide.Left;
          list.Insert(0, (startTime.restartMark, 0, testSide, 0, 0));
          list.Insert(0, (startTime.restartMark, 1, testSide, 0, 0));
        }
        // True once a take-off has followed the current landing; only then can the next landing
        // close a step.
        bool takeOffSeen = false;
        (int TimeStamp, byte EventType, TestSide Side, int KneeAngle, int Torque) prevLanding = (0, 0, TestSide.Both, 0, 0);
        (int TimeStamp, byte EventType, TestSide Side, int KneeAngle, int Torque) prevTakeOff = (0, 0, TestSide.Both, 0, 0);
        this._prevDist = 0.0;
        int strideNumber = 1;
        // Only the first event's type is checked; after that, events are assumed to alternate
        // landing, take-off. Example: L 1000, T 1200, L 1320, T 1500, L 1640 gives steps
        // (1000,1200,1320) and (1320,1500,1640). The last landing opens a step that never closes.
        foreach ((int TimeStamp, byte EventType, TestSide Side, int KneeAngle, int Torque) gridEvent in list)
        {
          if (gridEvent.EventType == 1 && this._state == StrideCalc.States.None)
          {
            this._state = StrideCalc.States.Landing;
            takeOffSeen = false;
            this._timestampOffset = gridEvent.TimeStamp;
          }
          switch (this._state)
          {
            case StrideCalc.States.Landing:
              if (takeOffSeen)
              {
                this.CalculateResult(prevLanding, prevTakeOff, gridEvent);
                // Numbers only RunningEconomyTestResult results whose Stride is still 0, and the
                // counter advances only when it numbers one.
                if (this._resultsCollection.Last<ITestResult>() is RunningEconomyTestResult runningEconomyTestResult && runningEconomyTestResult.Stride == 0)
                  runningEconomyTestResult.Stride = strideNumber++;
                takeOffSeen = false;
              }
              // This landing opens the next step, so the events chain: each step's end is the next
              // step's start.
              prevLanding = gridEvent;
              this._state = StrideCalc.States.TakeOff;
              continue;
            case StrideCalc.States.TakeOff:
              prevTakeOff = gridEvent;
              takeOffSeen = true;
              this._state = StrideCalc.States.Landing;
              continue;
            default:
              continue;
          }
        }
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Builds one result from a step's landing, its take-off and the next landing, all timestamps
    /// in milliseconds. The values come from event timing, from averages of motion rows inside the
    /// step's time windows and from the shared _velocity and stride trackers. A result is added
    /// only if its type exposes at least one listed variable.
    /// </summary>
    private void CalculateResult(
      (int TimeStamp, byte EventType, TestSide Side, int KneeAngle, int Torque) prevLanding,
      (int TimeStamp, byte EventType, TestSide Side, int KneeAngle, int Torque) prevTakeOff,
      (int TimeStamp, byte EventType, TestSide Side, int KneeAngle, int Torque) currentLanding)
    {
      if (this._skating)
      {
        // Skating windows. Example: landing 1000, take-off 1600, next landing 1500 give double
        // support 1600−1500 = 100 ms (the new skate lands before the old one leaves), glide 600 ms
        // and step 0.5 s.
        int doubleSupportTime = prevTakeOff.TimeStamp - currentLanding.TimeStamp;
        float doubleSupportSec = doubleSupportTime / 1000f;
        int glideTime = prevTakeOff.TimeStamp - prevLanding.TimeStamp;
        float glideSec = glideTime / 1000f;
        float stepSec = (currentLanding.TimeStamp - prevLanding.TimeStamp) / 1000f;
        double legLength = this._legLength;
        double distance = 0.0;
        float stepVelocity = 0.0f;
        float glideVelocity = 0.0f;
        float doubleSupportVelocity = 0.0f;
        TestSide testSide;
        // The step velocity averages velocity over landing-to-landing, glide velocity over
        // landing-to-take-off, and double-support velocity over next-landing-to-take-off. Each
        // stays 0 when its window has no rows.
        if (this._distVelOn)
        {
          List<object[]> list = this._motionData.Where<object[]>(t => (int)t[0] >= prevLanding.TimeStamp && (int)t[0] <= currentLanding.TimeStamp).ToList<object[]>();
          if (list.Any<object[]>())
          {
            this._velocity = list.Average<object[]>(t => (float)t[2]);
            // Distance is taken from the first motion row inside the step window, not from the
            // last one.
            distance = (double) (float) list[0].ElementAt<object>(1);
            stepVelocity = list.Average<object[]>(t => (float)t[2]);
          }
          List<object[]> source1 = this._motionData.Where<object[]>(t => (int)t[0] >= prevLanding.TimeStamp && (int)t[0] <= prevTakeOff.TimeStamp).ToList<object[]>();
          if (source1.Any<object[]>())
            glideVelocity = source1.Average<object[]>(t => (float)t[2]);
          List<object[]> source2 = this._motionData.Where<object[]>(t => (int)t[0] >= currentLanding.TimeStamp && (int)t[0] <= prevTakeOff.TimeStamp).ToList<object[]>();
          if (source2.Any<object[]>())
            doubleSupportVelocity = source2.Average<object[]>(t => (float)t[2]);
        }
        if (this._sideDetectionOn)
        {
          if (this._cgInUse)
          {
            // IMU rows from landing to take-off become (value, absolute value, timestamp) triples
            // from column 6 for ImuCalc.FindSide. The first time it reports a correct side, all
            // earlier results are relabelled to match.
            List<(float, float, int)> list = this._imuData.Where<object[]>(t => (int)t[0] >= prevLanding.TimeStamp && (int)t[0] <= prevTakeOff.TimeStamp).ToList<object[]>().Select<object[], (float, float, int)>(d => ((float)d[6], Math.Abs((float)d[6]), (int)d[0])).ToList<(float, float, int)>();
            (TestSide Side, bool IsCorrect) tuple = this._imuCalc.FindSide(list);
            testSide = tuple.Side;
            if (tuple.IsCorrect && !this._collectionSideUpdated)
              this.CorrectSideInResults(testSide);
          }
          else
            testSide = prevLanding.Side;
        }
        else
        {
          // Without IMU data the side comes from ImuCalc alone and is stored as the side for the
          // next step.
          testSide = this._imuCalc.FindSide(null).Side;
          this._nextStepSide = testSide;
        }
        this._prevDist = distance;
        // Each length is a duration times the average velocity of the same window. Example: 0.5 s
        // at 8 gives a step length of 4, and a 0.6 s glide at 8 with leg length 0.954 gives an
        // index of about 5.03.
        float stepLength = stepSec * stepVelocity;
        float glideLength = glideSec * glideVelocity;
        float doubleSupportLength = doubleSupportSec * doubleSupportVelocity;
        double indexLgLl = (double) glideLength / legLength;
        float forcePerBw = 0.0f;
        float powerPerBw = 0.0f;
        // In skating, force and power per body weight are averaged over the glide window and only
        // for the Dynaspeed sensor, because only its rows carry columns 3 and 4 here.
        if (this._motionData != null && this._motionData.Any<object[]>())
        {
          if (this._motionSensor == StrideCalc.PrimaryMotionSensor.Dynaspeed)
          {
            List<float> list = this._motionData.Where<object[]>(t => (int)t[0] >= prevLanding.TimeStamp && (int)t[0] <= prevTakeOff.TimeStamp).Select<object[], float>(t => (float)t[3]).ToList<float>();
            if (list.Any<float>())
              forcePerBw = list.Average();
          }
          if (this._motionSensor == StrideCalc.PrimaryMotionSensor.Dynaspeed)
          {
            List<float> list = this._motionData.Where<object[]>(t => (int)t[0] >= prevLanding.TimeStamp && (int)t[0] <= prevTakeOff.TimeStamp).Select<object[], float>(t => (float)t[4]).ToList<float>();
            if (list.Any<float>())
              powerPerBw = list.Average();
          }
        }
        ITestResult result = this.CreateResultObj<ITestResult>();
        result.Start = prevLanding.TimeStamp;
        result.End = currentLanding.TimeStamp;
        result.Side = testSide;
        List<Variable> variableList = new List<Variable>();
        variableList.Add(Variable.GlideLength);
        variableList.Add(Variable.GlideTime);
        variableList.Add(Variable.DoubleSupportLength);
        variableList.Add(Variable.DoubleSupportTime);
        variableList.Add(Variable.StepLength);
        variableList.Add(Variable.StepFreq);
        variableList.Add(Variable.Velocity);
        variableList.Add(Variable.Distance);
        variableList.Add(Variable.Imbalance);
        variableList.Add(Variable.ForcePerBwAverage);
        variableList.Add(Variable.PowerPerBwAverage);
        variableList.Add(Variable.IndexLgLl);
        // Stays false when the result type maps none of the listed variables, in which case no
        // result is stored.
        bool anySet = false;
        foreach (Variable input in variableList)
        {
          // Only variables with a matching tagged property on the result type are written; the
          // others are skipped without error.
          PropertyInfo resultsProperty = this.GetResultsProperty(result, input);
          if (resultsProperty != null)
          {
            anySet = true;
            switch (input)
            {
              case Variable.GlideTime:
                resultsProperty.SetValue(result, glideTime);
                continue;
              case Variable.GlideLength:
                resultsProperty.SetValue(result, glideLength);
                continue;
              case Variable.DoubleSupportTime:
                resultsProperty.SetValue(result, doubleSupportTime);
                continue;
              case Variable.DoubleSupportLength:
                resultsProperty.SetValue(result, doubleSupportLength);
                continue;
              case Variable.StepLength:
                resultsProperty.SetValue(result, stepLength);
                continue;
              case Variable.StepFreq:
                // Steps per second from landing to landing: a 0.5 s step gives 2.
                resultsProperty.SetValue(result, 1 / stepSec);
                continue;
              case Variable.Velocity:
                resultsProperty.SetValue(result, _velocity);
                continue;
              case Variable.Distance:
                if (resultsProperty.PropertyType == typeof (float))
                {
                  float distanceFloat = (float) distance;
                  resultsProperty.SetValue(result, distanceFloat);
                  continue;
                }
                resultsProperty.SetValue(result, distance);
                continue;
              case Variable.IndexLgLl:
                resultsProperty.SetValue(result, indexLgLl);
                continue;
              // Imbalance compares this step with the previous stored result and always divides
              // left by right. Example: a left step of 1.6 after a right step of 1.7 gives 100 ×
              // (1 − 1.6/1.7) ≈ 5.9. A zero length on either side, or no earlier result, gives 0.
              case Variable.Imbalance:
                if (this._resultsCollection.Any<ITestResult>())
                {
                  ITestResult lastOrDefault = this._resultsCollection.LastOrDefault<ITestResult>();
                  double prevStepLength = 0.0;
                  PropertyInfo resultsProperty1 = this.GetResultsProperty(lastOrDefault, Variable.StepLength);
                  if (resultsProperty1 != null)
                    prevStepLength = (double) resultsProperty1.GetValue(lastOrDefault);
                  double numerator;
                  double denominator;
                  if (testSide == TestSide.Left)
                  {
                    numerator = (double) stepLength;
                    denominator = prevStepLength;
                  }
                  else
                  {
                    numerator = prevStepLength;
                    denominator = (double) stepLength;
                  }
                  if (numerator == 0.0 || denominator == 0.0)
                  {
                    resultsProperty.SetValue(result, 0);
                    continue;
                  }
                  resultsProperty.SetValue(result, 100.0 * (1.0 - numerator / denominator));
                  continue;
                }
                resultsProperty.SetValue(result, 0);
                continue;
              case Variable.PowerPerBwAverage:
                resultsProperty.SetValue(result, powerPerBw);
                continue;
              case Variable.ForcePerBwAverage:
                // Breaks out of the switch so that the statement after it writes forcePerBw.
                break;
              default:
                continue;
            }
            resultsProperty.SetValue(result, forcePerBw);
          }
        }
        if (!anySet)
          return;
        this._resultsCollection.Add(result);
      }
      else
      {
        // Running windows: contact runs from landing to take-off, and flight from take-off to the
        // next landing. Example: 1000, 1200, 1320 give contact 200 ms and flight 120 ms.
        int flightTime = currentLanding.TimeStamp - prevTakeOff.TimeStamp;
        float flightSec = flightTime / 1000f;
        int contactTime = prevTakeOff.TimeStamp - prevLanding.TimeStamp;
        float contactSec = contactTime / 1000f;
        double distance = 0.0;
        List<object[]> stepData;
        if (this._distVelOn)
        {
          // Velocity averages every motion row from landing to next landing; distance comes from
          // the first row in that window.
          stepData = this._motionData.Where<object[]>(t => (int)t[0] >= prevLanding.TimeStamp && (int)t[0] <= currentLanding.TimeStamp).ToList<object[]>();
          if (stepData.Any<object[]>())
          {
            this._velocity = stepData.Average<object[]>(t => (float)t[2]);
            distance = (double) (float) stepData[0].ElementAt<object>(1);
          }
        }
        TestSide testSide;
        if (this._sideDetectionOn)
        {
          if (this._cgInUse)
          {
            List<(float, float, int)> list = this._imuData.Where<object[]>(t => (int)t[0] >= prevLanding.TimeStamp && (int)t[0] <= prevTakeOff.TimeStamp).ToList<object[]>().Select<object[], (float, float, int)>(d => ((float)d[6], Math.Abs((float)d[6]), (int)d[0])).ToList<(float, float, int)>();
            (TestSide Side, bool IsCorrect) tuple = this._imuCalc.FindSide(list);
            testSide = tuple.Side;
            if (tuple.IsCorrect && !this._collectionSideUpdated)
              this.CorrectSideInResults(testSide);
          }
          else
            testSide = prevLanding.Side;
        }
        else
        {
          testSide = this._imuCalc.FindSide(null).Side;
          this._nextStepSide = testSide;
        }
        // Updates the stride trackers. Example with steps L 1000–1320, R 1320–1640, L 1640–1960:
        // the first left step opens the left stride at 1000. The right step opens the right stride
        // at 1320 and closes the left stride at 1640. The next left step reopens the left stride
        // at 1640 and closes the right stride at 1960. Side Both or All touches neither tracker.
        switch (testSide)
        {
          case TestSide.Left:
            if (!this._leftStride.Working)
            {
              this._leftStride.Working = true;
              this._leftStride.StartTime = prevLanding.TimeStamp;
              this._leftStride.VelocityBeforeLanding = this._velocity;
            }
            if (this._rightStride.Working)
            {
              this._rightStride.VelocityAfterTakeOff = this._velocity;
              this._rightStride.EndTime = currentLanding.TimeStamp;
              this._rightStride.Done = true;
              break;
            }
            break;
          case TestSide.Right:
            if (!this._rightStride.Working)
            {
              this._rightStride.Working = true;
              this._rightStride.StartTime = prevLanding.TimeStamp;
              this._rightStride.VelocityBeforeLanding = this._velocity;
            }
            if (this._leftStride.Working)
            {
              this._leftStride.VelocityAfterTakeOff = this._velocity;
              this._leftStride.EndTime = currentLanding.TimeStamp;
              this._leftStride.Done = true;
              break;
            }
            break;
        }
        this._prevDist = distance;
        // Step length is step time times velocity: (0.2 + 0.12) s × 5 = 1.6.
        double stepLength = (double) (contactSec + flightSec) * this._velocity;
        // Flight height g·t²/8 is the rise of a body in free flight for t seconds. The step length
        // is treated as the chord and the flight height as its sagitta, giving the circle radius
        // c²/(8h) + h/2. The stride angle is asin(c/2r) in degrees. A zero flight time makes the
        // height 0 and the radius infinite.
        double flightHeight = 9.8066501617431641 * Math.Pow((double) flightSec, 2.0) / 8.0;
        double radius = Math.Pow(stepLength, 2.0) / (8.0 * flightHeight) + flightHeight / 2.0;
        double strideAngle = Math.Asin(stepLength / (2.0 * radius)) * 180.0 / Math.PI;
        float usedWeight = this._usedWeight;
        double legLength = this._legLength;
        // Scales a fixed factor by (flight/contact + 1)/2, so unlike peakForce it does not depend
        // on _usedWeight.
        double maxForce = 30.808500104457479 * ((double) flightSec / (double) contactSec + 1.0) / 2.0;
        // Peak force is weight × g × π/2 × (flight/contact + 1). Example: 70, 0.12 s and 0.2 s
        // give 686.47 × π × 1.6 / 2 ≈ 1725.
        double peakForce = (double) usedWeight * 9.80664997f * Math.PI * ((double) flightSec / (double) contactSec + 1.0) / 2.0;
        // Vertical displacement is |−F·tc²/(m·π²) + g·tc²/8|. For the example: −69.0/690.9 + 0.049
        // ≈ −0.051, so 0.051.
        double verticalDisplacement = Math.Abs(-peakForce * Math.Pow((double) contactSec, 2.0) / ((double) usedWeight * Math.Pow(Math.PI, 2.0)) + 9.8066501617431641 * Math.Pow((double) contactSec, 2.0) / 8.0);
        // Leg compression is L − √(L² − (v·tc/2)²) plus the vertical displacement. With L 0.954, v
        // 5 and tc 0.2: 0.954 − 0.8125 + 0.051 ≈ 0.192. It becomes NaN when half the contact
        // distance exceeds the leg length.
        double legCompression = legLength - Math.Sqrt(Math.Pow(legLength, 2.0) - Math.Pow(this._velocity * (double) contactSec / 2.0, 2.0)) + verticalDisplacement;
        // Stiffness values for the example: 1725/0.192 ≈ 8970 and 1725/0.051 ≈ 33900. Both are
        // divided by 1000 when stored.
        double legStiffness = peakForce / legCompression;
        double verticalStiffness = peakForce / verticalDisplacement;
        // Contact length uses the average velocity between landing and take-off; flight length
        // uses the one between take-off and next landing. Each stays 0 without samples.
        float contactLength = 0.0f;
        if (this._motionData != null && this._motionData.Any<object[]>())
        {
          List<float> list = this._motionData.Where<object[]>(t => (int)t[0] >= prevLanding.TimeStamp && (int)t[0] <= prevTakeOff.TimeStamp).Select<object[], float>(t => (float)t[2]).ToList<float>();
          if (list.Any<float>())
          {
            double averageVelocity = (double) list.Average();
            contactLength = (float) ((double) contactSec * averageVelocity);
          }
        }
        float flightLength = 0.0f;
        if (this._motionData != null && this._motionData.Any<object[]>())
        {
          List<float> list = this._motionData.Where<object[]>(t => (int)t[0] >= prevTakeOff.TimeStamp && (int)t[0] <= currentLanding.TimeStamp).Select<object[], float>(t => (float)t[2]).ToList<float>();
          if (list.Any<float>())
          {
            double averageVelocity = (double) list.Average();
            flightLength = (float) ((double) flightSec * averageVelocity);
          }
        }
        float forcePerBw = 0.0f;
        if (this._motionData != null && this._motionData.Any<object[]>())
        {
          // The row-length checks let narrow rows without force or power columns be skipped
          // instead of indexed.
          List<float> list = this._motionData.Where<object[]>(t => t.Length >= 4 && (int)t[0] >= prevLanding.TimeStamp && (int)t[0] <= currentLanding.TimeStamp).Select<object[], float>(t => (float)t[3]).ToList<float>();
          if (list.Any<float>())
            forcePerBw = list.Average();
        }
        float powerPerBw = 0.0f;
        if (this._motionData != null && this._motionData.Any<object[]>())
        {
          List<float> list = this._motionData.Where<object[]>(t => t.Length >= 5 && (int)t[0] >= prevLanding.TimeStamp && (int)t[0] <= currentLanding.TimeStamp).Select<object[], float>(t => (float)t[4]).ToList<float>();
          if (list.Any<float>())
            powerPerBw = list.Average();
        }
        // Contact length divided by leg length. Example: 0.2 s at 5 gives 1.0, and 1.0/0.954 ≈
        // 1.05.
        double indexLcLl = (double) contactLength / legLength;
        ITestResult result = this.CreateResultObj<ITestResult>();
        result.Start = prevLanding.TimeStamp;
        result.End = currentLanding.TimeStamp;
        result.Side = testSide;
        List<Variable> variableList = new List<Variable>();
        variableList.Add(Variable.StrideAng);
        variableList.Add(Variable.LegStiffness);
        variableList.Add(Variable.VerticalStiffness);
        variableList.Add(Variable.ContactTime);
        variableList.Add(Variable.FlightTime);
        variableList.Add(Variable.AngVelTc);
        variableList.Add(Variable.AngVelTf);
        variableList.Add(Variable.StepLength);
        variableList.Add(Variable.StepFreq);
        variableList.Add(Variable.VerticalOscillation);
        variableList.Add(Variable.Incline);
        variableList.Add(Variable.Velocity);
        variableList.Add(Variable.Distance);
        variableList.Add(Variable.Imbalance);
        variableList.Add(Variable.StrideLength);
        variableList.Add(Variable.ContactLength);
        variableList.Add(Variable.FlightLength);
        variableList.Add(Variable.ForcePerBwAverage);
        variableList.Add(Variable.PowerPerBwAverage);
        variableList.Add(Variable.MaxForce);
        variableList.Add(Variable.IndexLcLl);
        variableList.Add(Variable.StepAng);
        bool anySet = false;
        foreach (Variable input in variableList)
        {
          PropertyInfo resultsProperty = this.GetResultsProperty(result, input);
          if (resultsProperty != null)
          {
            anySet = true;
            switch (input)
            {
              case Variable.StrideAng:
                resultsProperty.SetValue(result, strideAngle);
                continue;
              case Variable.LegStiffness:
                resultsProperty.SetValue(result, legStiffness / 1000.0);
                continue;
              case Variable.VerticalStiffness:
                resultsProperty.SetValue(result, verticalStiffness / 1000.0);
                continue;
              case Variable.ContactTime:
                resultsProperty.SetValue(result, contactTime);
                continue;
              case Variable.FlightTime:
                resultsProperty.SetValue(result, flightTime);
                continue;
              case Variable.AngVelTc:
                // These come from the landing event's knee angle and torque fields, which are 0
                // for contact-grid events.
                resultsProperty.SetValue(result, prevLanding.KneeAngle);
                continue;
              case Variable.AngVelTf:
                resultsProperty.SetValue(result, prevLanding.Torque);
                continue;
              case Variable.StepLength:
                resultsProperty.SetValue(result, stepLength);
                continue;
              case Variable.StepFreq:
                // One over contact plus flight time: 0.2 + 0.12 s gives 3.125 steps per second.
                resultsProperty.SetValue(result, 1 / ((float)contactSec + Math.Abs(flightSec)));
                continue;
              case Variable.VerticalOscillation:
                // Stored times 100, so 0.051 is reported as 5.1.
                resultsProperty.SetValue(result, verticalDisplacement * 100.0);
                continue;
              case Variable.Incline:
                resultsProperty.SetValue(result, _incline);
                continue;
              case Variable.Velocity:
                resultsProperty.SetValue(result, _velocity);
                continue;
              case Variable.Distance:
                if (resultsProperty.PropertyType == typeof (float))
                {
                  float distanceFloat = (float) distance;
                  resultsProperty.SetValue(result, distanceFloat);
                  continue;
                }
                resultsProperty.SetValue(result, distance);
                continue;
              case Variable.Imbalance:
                if (this._resultsCollection.Any<ITestResult>())
                {
                  ITestResult lastOrDefault = this._resultsCollection.LastOrDefault<ITestResult>();
                  double prevStepLength = 0.0;
                  PropertyInfo resultsProperty1 = this.GetResultsProperty(lastOrDefault, Variable.StepLength);
                  if (resultsProperty1 != null)
                    prevStepLength = (double) resultsProperty1.GetValue(lastOrDefault);
                  double numerator;
                  double denominator;
                  if (testSide == TestSide.Left)
                  {
                    numerator = stepLength;
                    denominator = prevStepLength;
                  }
                  else
                  {
                    numerator = prevStepLength;
                    denominator = stepLength;
                  }
                  if (numerator == 0.0 || denominator == 0.0)
                  {
                    resultsProperty.SetValue(result, 0);
                    continue;
                  }
                  resultsProperty.SetValue(result, 100.0 * (1.0 - numerator / denominator));
                  continue;
                }
                resultsProperty.SetValue(result, 0);
                continue;
              // Consumes whichever tracker is Done, left first, and resets it so the next
              // same-side step can open a new stride. Trackers are reset only here. With nothing
              // done, the length is 0 and StrideSide is All.
              case Variable.StrideLength:
                double strideVelocity = 0.0;
                float strideTime = 0.0f;
                TestSide strideSide = TestSide.All;
                if (this._leftStride.Done)
                {
                  strideVelocity = (this._leftStride.VelocityBeforeLanding + this._leftStride.VelocityAfterTakeOff) / 2.0;
                  strideTime = this._leftStride.EndTime - this._leftStride.StartTime;
                  strideSide = TestSide.Left;
                  this._leftStride.Working = false;
                  this._leftStride.Done = false;
                }
                else if (this._rightStride.Done)
                {
                  strideVelocity = (this._rightStride.VelocityBeforeLanding + this._rightStride.VelocityAfterTakeOff) / 2.0;
                  strideTime = this._rightStride.EndTime - this._rightStride.StartTime;
                  strideSide = TestSide.Right;
                  this._rightStride.Working = false;
                  this._rightStride.Done = false;
                }
                // Stride length is milliseconds times the mean of the opening and closing
                // velocities, divided by 1000. Example: 1000–1640 with 5 and 5.4 gives 640 × 5.2 /
                // 1000 ≈ 3.33.
                double strideLength = (double) strideTime * strideVelocity / 1000.0;
                resultsProperty.SetValue(result, strideLength);
                resultsProperty = this.GetResultsProperty(result, Variable.StrideSide);
                if (!(resultsProperty != null))
                  continue;
                resultsProperty.SetValue(result, strideSide);
                continue;
              case Variable.ContactLength:
                resultsProperty.SetValue(result, contactLength);
                continue;
              case Variable.FlightLength:
                resultsProperty.SetValue(result, flightLength);
                continue;
              case Variable.PowerPerBwAverage:
                resultsProperty.SetValue(result, powerPerBw);
                continue;
              case Variable.ForcePerBwAverage:
                resultsProperty.SetValue(result, forcePerBw);
                continue;
              case Variable.MaxForce:
                resultsProperty.SetValue(result, maxForce);
                continue;
              case Variable.IndexLcLl:
                resultsProperty.SetValue(result, indexLcLl);
                continue;
              case Variable.StepAng:
                // Breaks out of the switch so that the statement after it writes the stride angle
                // as the step angle.
                break;
              default:
                continue;
            }
            resultsProperty.SetValue(result, strideAngle);
          }
        }
        if (!anySet)
          return;
        this._resultsCollection.Add(result);
      }
    }

    /// <summary>
    /// Builds the caller's result type through its public parameterless constructor, or returns
    /// null when no type was given.
    /// </summary>
    private T CreateResultObj<T>()
    {
      if (this._returnType != null)
        return (T) this._returnType.GetConstructor(Type.EmptyTypes).Invoke((object[]) null);
      return default (T);
    }

    /// <summary>
    /// Finds the first public property, including inherited attributes, whose
    /// VariableReferenceAttribute names the variable. It returns null for a null result or when
    /// nothing matches, and callers treat that as "variable not supported".
    /// </summary>
    private PropertyInfo GetResultsProperty(
      ITestResult result,
      Variable variable)
    {
      PropertyInfo resultsProperty = null;
      if (result == null)
        return resultsProperty;
      resultsProperty = result.GetType().GetProperties()
        .Select(p => new { p, attrs = p.GetCustomAttributes(typeof (VariableReferenceAttribute), true) })
        .Where(a => a.attrs.Length != 0)
        .Select(a => new { a, attr = a.attrs.FirstOrDefault<object>((Func<object, bool>) (att => ((VariableReferenceAttribute) att).GetVariable() == variable)) })
        .Where(a => a.attr != null)
        .Select(a => a.a.p)
        .FirstOrDefault<PropertyInfo>();
      return resultsProperty;
    }

    /// <summary>
    /// Walks the results from newest to oldest, giving each the side opposite to the one after it.
    /// Example: side Left over three results gives, oldest first, Right, Left, Right. The flag is
    /// set even when the list is empty.
    /// </summary>
    private void CorrectSideInResults(TestSide side)
    {
      if (this._resultsCollection != null && this._resultsCollection.Any<ITestResult>())
      {
        for (int index = this._resultsCollection.Count - 1; index >= 0; --index)
        {
          this._resultsCollection[index].Side = side == TestSide.Left ? TestSide.Right : TestSide.Left;
          side = this._resultsCollection[index].Side;
        }
      }
      this._collectionSideUpdated = true;
    }

    /// <summary>
    /// Sets up state from the test, turns the motion input into five-column rows for the primary
    /// sensor, and dedupes and sorts contact and IMU rows. When the IMU streams stand in for the
    /// contact grid, it builds contact events from them. Then it runs the analysis. It returns null
    /// when the speed-sensor calculation fails, and otherwise the shared result list.
    /// </summary>
    public List<ITestResult> PrepareAndAnalyzeStrideData(
      ITestBase test,
      Type returnType,
      List<object[]> motionData,
      List<object[]> contactGridData,
      List<object[]> imuData,
      float? maxDistance,
      TestSide initialSide = TestSide.Right,
      bool imuAsContactGrid = false,
      int leftImuSampleRate = 0,
      int rightImuSampleRate = 0)
    {
      this._returnType = returnType;
      this._usedWeight = test.UsedWeight;
      this._usedHeight = test.UsedHeight;
      this._cgInUse = !imuAsContactGrid;
      this._condition = test.ProtocolStep.Template.Condition.TestConditionId;
      this._skating = false;
      bool result;
      if (bool.TryParse(test.ProtocolStep.Template.GetProperty("Skating"), out result))
        this._skating = result;
      // The checks run in order: a primary laser unit wins over a Dyna main sensor, which wins
      // over timing gates.
      if (test.ProtocolStep.Template.UnitTypes.Any<Interfaces.Template.ITemplateUnit>(t => t.IsPrimary && t.UnitTypeMseId == Constants.MSE_LAZ_01))
        this._motionSensor = StrideCalc.PrimaryMotionSensor.Lazer;
      else if (test.ProtocolStep.Template.IsDynaMainSensor())
        this._motionSensor = StrideCalc.PrimaryMotionSensor.Dynaspeed;
      else if (test.ProtocolStep.Template.UnitTypes.Any<Interfaces.Template.ITemplateUnit>(t => t.IsPrimary && (t.UnitTypeMseId == Constants.MSE_TPC_01 || t.UnitTypeMseId == Constants.MSE_TPC_02)))
        this._motionSensor = StrideCalc.PrimaryMotionSensor.TimingGates;
      // Uses the most recent biometrics entry that has a weight; an entry without weight is
      // ignored even if newer.
      Interfaces.Common.IBiometrics biometrics = test.Person.Biometrics.OrderBy<Interfaces.Common.IBiometrics, DateTime>(q => q.DateAndTime).Where<Interfaces.Common.IBiometrics>(q => q.Weight.HasValue).LastOrDefault<Interfaces.Common.IBiometrics>();
      if (biometrics != null)
      {
        float? legLength = biometrics.LegLength;
        // Missing or non-positive leg length falls back to 0.53 × height / 100: a height of 180
        // gives 0.954. A stored 95 becomes 0.95.
        if (!legLength.HasValue || (double) legLength.Value <= 0.0)
          this._legLength = (double) (this._usedHeight / 100f) * 0.53;
        else
          this._legLength = legLength.Value / 100f;
      }
      // Any side other than Left or Right, such as Both, starts as Right.
      this._nextStepSide = initialSide != TestSide.Right && initialSide != TestSide.Left ? TestSide.Right : initialSide;
      float[] distanceAry = null;
      int[] timeAry = null;
      float[] velocityAry = null;
      float[] forceAry = null;
      CalcBase calcObject = null;
      List<object[]> motionDataList = new List<object[]>();
      if (motionData != null && motionData.Any<object[]>())
      {
        // Keeps the first row for each timestamp.
        motionData = motionData.DistinctBy<object[], int>(t => (int)t[0]).ToList<object[]>();
        bool calcError = true;
        // Laser data is recalculated unless the test already holds a calculated object. A missing
        // maxDistance defaults to the largest raw distance.
        if (this._motionSensor == StrideCalc.PrimaryMotionSensor.Lazer)
        {
          if (test.CalculatedDataObject == null)
          {
            timeAry = motionData.Select<object[], int>(t => (int)t[0]).ToArray<int>();
            distanceAry = motionData.Select<object[], float>(t => (float)t[1]).ToArray<float>();
            velocityAry = motionData.Select<object[], float>(t => (float)t[2]).ToArray<float>();
            if (!maxDistance.HasValue)
              maxDistance = new float?(distanceAry.Max());
            calcObject = new LaserCalc()
            {
                MaxDistance = maxDistance.Value,
                UseMaxDistance = true
            };
            CalcParameters parameters = new CalcParameters()
            {
              Time = timeAry,
              Distance = distanceAry,
              BodyWeight = this._usedWeight,
              Height = this._usedHeight,
              Condition = this._condition
            };
            calcError = ((LaserCalc) calcObject).CalculateLaserData(parameters);
          }
          else
          {
            calcObject = (LaserCalc)test.CalculatedDataObject;
            calcError = calcObject.CalcError;
          }
          // With a calculation error under a debugger, raw rows after the last negative distance
          // are kept with only three columns. Without a debugger, an error leaves no motion rows.
          if (calcError && Debugger.IsAttached)
          {
            timeAry ??= motionData.Select<object[], int>(t => (int)t[0]).ToArray<int>();
            distanceAry ??= motionData.Select<object[], float>(t => (float)t[1]).ToArray<float>();
            velocityAry ??= motionData.Select<object[], float>(t => (float)t[2]).ToArray<float>();
            int lastIndex = distanceAry.ToList<float>().FindLastIndex(i => (double)i < 0.0);
            motionDataList.AddRange(timeAry.Select<int, object[]>((t, i) => new object[3]
            {
               t,
               distanceAry[i],
               velocityAry[i]
            }).Where<object[]>((r, i) => i > lastIndex));
          }
          else if (!calcError)
          {
            // Rows come from the calculator's arrays, with distance divided by 1000 and filtered
            // velocity, force and power per kg. Force and power start at the sprint start, as
            // LaserSensor reads them, so the rows do too.
            int first = calcObject.TimeStampAry.Length - calcObject.ForcePrKgBwAry.Length;
            for (int index = first; index < calcObject.TimeStampAry.Length; ++index)
              motionDataList.Add(new object[5]
              {
                 calcObject.TimeStampAry[index],
                 (float) ( calcObject.DistanceAry[index] / 1000.0),
                 calcObject.VelocityFilteredAry[index],
                 calcObject.ForcePrKgBwAry[index - first],
                 calcObject.PowerPrKgBwAry[index - first]
              });
          }
        }
        else if (this._motionSensor == StrideCalc.PrimaryMotionSensor.Dynaspeed)
        {
          if (test.CalculatedDataObject == null)
          {
            // Each array is sorted separately by timestamp, so all stay aligned with one another.
            timeAry = motionData.OrderBy<object[], int>(t => (int)t[0]).Select<object[], int>(t => (int)t[0]).ToArray<int>();
            distanceAry = motionData.OrderBy<object[], int>(t => (int)t[0]).Select<object[], float>(t => (float)t[1]).ToArray<float>();
            velocityAry = motionData.OrderBy<object[], int>(t => (int)t[0]).Select<object[], float>(t => (float)t[2]).ToArray<float>();
            forceAry = motionData.OrderBy<object[], int>(t => (int)t[0]).Select<object[], float>(t => (float)t[3]).ToArray<float>();
            calcObject = new DynaSpeedCalc();
            CalcParameters parameters = new CalcParameters()
            {
              Time = timeAry,
              Distance = distanceAry,
              Velocity = velocityAry,
              DynaForce = forceAry,
              BodyWeight = this._usedWeight,
              Height = this._usedHeight,
              Condition = this._condition
            };
            calcError = ((DynaSpeedCalc) calcObject).CalculateSprint(parameters);
          }
          else
          {
            timeAry = motionData.OrderBy<object[], int>(t => (int)t[0]).Select<object[], int>(t => (int)t[0]).ToArray<int>();
            distanceAry = motionData.OrderBy<object[], int>(t => (int)t[0]).Select<object[], float>(t => (float)t[1]).ToArray<float>();
            calcObject = (DynaSpeedCalc)test.CalculatedDataObject;
            calcError = calcObject.CalcError;
          }
          // A failed speed-sensor calculation ends the whole call with null and runs no analysis.
          if (calcError)
            return null;
          // The calculator arrays are indexed by the raw time array, so they must be at least as
          // long as it. The calculator's start distance offset is added to every distance.
          for (int index = 0; index < timeAry.Length; ++index)
            motionDataList.Add(new object[5]
            {
               timeAry[index],
               distanceAry[index] + calcObject.StartDistanceOffset,
               calcObject.VelocityFilteredAry[index],
               calcObject.ForcePrKgBwAry[index],
               calcObject.TotalPowerPrKgBwAry[index]
            });
        }
        else if (this._motionSensor == StrideCalc.PrimaryMotionSensor.TimingGates)
          motionDataList = motionData.ToList<object[]>();
      }
      // Contact events must be unique and ascending because the state machine in AnalyzeStrideData
      // pairs them in order.
      if (contactGridData != null && contactGridData.Any<object[]>())
        contactGridData = contactGridData.DistinctBy<object[], int>(t => (int)t[0]).OrderBy<object[], int>(t => (int)t[0]).ToList<object[]>();
      if (imuData != null && imuData.Any<object[]>())
        imuData = imuData.DistinctBy<object[], int>(t => (int)t[0]).OrderBy<object[], int>(t => (int)t[0]).ToList<object[]>();
      // In this mode the left IMU stream arrives in the contactGridData parameter and the right
      // one in imuData. Each is turned into per-stride timing tuples, and both sets are merged
      // into contact events.
      if (imuAsContactGrid)
      {
        ImuCalc leftImuCalc = new ImuCalc(TestSide.Both, false);
        List<(int, int, int, double, int, int)> leftStrides = new List<(int, int, int, double, int, int)>();
        if (leftImuCalc.CalcSprintStride(contactGridData, leftImuSampleRate, this._skating))
        {
          for (int index = 0; index < leftImuCalc.ContactTimeFlightTime.Count; ++index)
            leftStrides.Add((leftImuCalc.ContactTimeFlightTime[index].contactTime, leftImuCalc.ContactTimeFlightTime[index].flightTime, leftImuCalc.LegExtensionBrakeImpulse[index].Item1, leftImuCalc.LegExtensionBrakeImpulse[index].Item2, leftImuCalc.AngVeltcAngVeltr[index].angVeltc, leftImuCalc.AngVeltcAngVeltr[index].angVeltr));
        }
        ImuCalc rightImuCalc = new ImuCalc(TestSide.Both, false);
        List<(int, int, int, double, int, int)> rightStrides = new List<(int, int, int, double, int, int)>();
        if (rightImuCalc.CalcSprintStride(imuData, rightImuSampleRate, this._skating))
        {
          for (int index = 0; index < rightImuCalc.ContactTimeFlightTime.Count; ++index)
            rightStrides.Add((rightImuCalc.ContactTimeFlightTime[index].contactTime, rightImuCalc.ContactTimeFlightTime[index].flightTime, rightImuCalc.LegExtensionBrakeImpulse[index].Item1, rightImuCalc.LegExtensionBrakeImpulse[index].Item2, rightImuCalc.AngVeltcAngVeltr[index].angVeltc, rightImuCalc.AngVeltcAngVeltr[index].angVeltr));
        }
        // Only while recalculating under a debugger, the left and right stride timings are written
        // side by side to a CSV. The test offset appears on the first row only, and the shorter
        // side is padded with empty cells.
        if (test.TestStatus == TestStatuses.Recalculating && Debugger.IsAttached)
        {
          try
          {
            StreamWriter streamWriter = new StreamWriter("C:\\Temp\\SprintDebugText.csv");
            string header = "Offset;Left Landing;Left Takeoff;Left Impact;Right Landing;Right Takeoff;Right Impact";
            int leftCount = leftStrides.Count;
            int rightCount = rightStrides.Count;
            int rowCount = leftCount >= rightCount ? leftCount : rightCount;
            streamWriter.WriteLine(header);
            for (int index = 0; index < rowCount; ++index)
            {
              string offset = index == 0 ? test.TimestampOffset.ToString() : "";
              if (index > leftCount - 1)
                streamWriter.WriteLine($"{offset};;;;{rightStrides[index].Item1};{rightStrides[index].Item2};{rightStrides[index].Item3}");
              else if (index > rightCount - 1)
                streamWriter.WriteLine($"{offset};{leftStrides[index].Item1};{leftStrides[index].Item2};{leftStrides[index].Item3};;;");
              else
                streamWriter.WriteLine($"{offset};{leftStrides[index].Item1};{leftStrides[index].Item2};{leftStrides[index].Item3};{rightStrides[index].Item1};{rightStrides[index].Item2};{rightStrides[index].Item3}");
            }
            streamWriter.Flush();
            streamWriter.Close();
          }
          catch (Exception ex)
          {
            Console.WriteLine(ex);
          }
        }
        ContactGridCalc contactGridCalc = new ContactGridCalc();
        contactGridData = contactGridCalc.GenerateCgData(leftStrides, rightStrides);
      }
      // Only real contact-grid data is cleaned, using the test condition; events built from IMU
      // data skip this.
      if (!imuAsContactGrid)
        contactGridData = new ContactGridCalc().CleanUpData(contactGridData, this._condition);
      int restartMark = test.StartTimeMark;
      int timestampOffset = test.TimestampOffset;
      int cgStartMark = 0;
      // Takes the start timestamp from a successful ForceVelocitySprint calculation if the test
      // holds one, otherwise 0.
      object obj = test.CalcObjectCollection.FirstOrDefault<object>(a => a is ForceVelocitySprint);
      if (obj != null)
      {
        ForceVelocitySprint velocitySprint = (ForceVelocitySprint) obj;
        if (!velocitySprint.CalcError)
          cgStartMark = velocitySprint.TimeStampAtStart;
      }
      var startTime = (restartMark, timestampOffset, cgStartMark);
      this.AnalyzeStrideData(motionDataList, contactGridData, imuData, startTime);
      // Returns the internal list itself, so later calls and Dispose change what the caller holds.
      return this._resultsCollection;
    }

    /// <summary>
    /// Clears the shared result list, which also empties any list previously returned to a caller.
    /// </summary>
    public void Dispose()
    {
      if (this._resultsCollection == null)
        return;
      this._resultsCollection.Clear();
    }

    /// <summary>
    /// Result type that can be passed as returnType. Only properties tagged with VariableReference
    /// receive values, so variables it lacks, such as contact length or force, are skipped.
    /// </summary>
    public class StrideResultObj : ITestResult, IResultsSource
    {
      public string SideUi => this.Side.ToString();

      public DateTime Taken { get; set; }

      public int Start { get; set; }

      public int End { get; set; }

      public float ExternalLoad { get; set; }

      public float TotalLoad { get; set; }

      /// <summary>
      /// Always null; this result is not tied to a test.
      /// </summary>
      public ITestBase Test => null;

      public bool IsSelected { get; set; }

      /// <summary>
      /// Tagged so GetResultsProperty can find it. Side is assigned directly in CalculateResult,
      /// and StrideSide is set together with StrideLength.
      /// </summary>
      [VariableReference(Variable.Side)]
      public TestSide Side { get; set; }

      [VariableReference(Variable.StrideSide)]
      public TestSide StrideSide { get; set; }

      [VariableReference(Variable.StrideNumber)]
      public int StrideNumber { get; set; }

      [VariableReference(Variable.StrideLength)]
      public double StrideLength { get; set; }

      [VariableReference(Variable.ContactTime)]
      public float ContactTime { get; set; }

      [VariableReference(Variable.FlightTime)]
      public float FlightTime { get; set; }

      [VariableReference(Variable.Velocity)]
      public double Velocity { get; set; }

      [VariableReference(Variable.Incline)]
      public double Incline { get; set; }

      [VariableReference(Variable.LegStiffness)]
      public double LegStiffness { get; set; }

      [VariableReference(Variable.VerticalStiffness)]
      public double VerticalStiffness { get; set; }

      [VariableReference(Variable.StrideAng)]
      public double StrideAngle { get; set; }

      [VariableReference(Variable.VerticalOscillation)]
      public double VerticalOscillation { get; set; }

      [VariableReference(Variable.StepLength)]
      public double StepLength { get; set; }

      [VariableReference(Variable.StepFreq)]
      public double StepFreq { get; set; }

      [VariableReference(Variable.Imbalance)]
      public double Imbalance { get; set; }

      [VariableReference(Variable.Distance)]
      public double Distance { get; set; }

      public Guid LinkId { get; set; }

      public bool SoftSensor { get; set; }

      public float UserWeight { get; set; }

      public bool Selected { get; set; }

      public Guid UniversalId { get; set; }

      /// <summary>
      /// These interface members do nothing for this result type.
      /// </summary>
      public void Update(ITestResult testResult)
      {
      }

      public void ChangeOwner(ITestBase test)
      {
      }

      public void DeleteFromDb()
      {
      }
    }

    /// <summary>
    /// Primary source of motion rows; it decides how raw samples are converted and whether skating
    /// force and power are read.
    /// </summary>
    private enum PrimaryMotionSensor
    {
      Lazer,
      Dynaspeed,
      TimingGates,
    }

    /// <summary>
    /// Names the next event the walk expects: after a landing it waits for a take-off, and after a
    /// take-off for a landing.
    /// </summary>
    private enum States
    {
      None,
      Landing,
      TakeOff,
    }
  }
