/*
 * Turns raw force-plate packets into four scaled corner channels and a 25-sample moving average of
 * their total. After a recording, it adds centre-of-pressure columns to the stored rows.
 * ProcessData reads the packet header and splits the payload into samples. For each sample it
 * subtracts the hardware offsets and the soft offsets, scales the result, raises a saved data
 * event and sends a throttled background calc event. ZeroSet starts a one-shot timer; while it
 * runs, ProcessData feeds each channel into a 200-sample average, and the timer handler moves
 * those averages into Offset0–Offset3. SoftSensorZeroSet and Reset set or clear the offsets that
 * ProcessData subtracts, and ExtendCollection rewrites the stored rows in key order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Caliburn.Micro;
using Dew.Math;
using Dew.Signal;
using Dew.Signal.Units;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
  /// <summary>
  /// Entity class describing a Force plate sensor.
  /// </summary>
  [Serializable]
  public class ForcePlateSensor : Sensor
  {
    /// <summary>
    /// In the four-channel format a sample is four 32-bit readings (16 bytes); at 1000 Hz a sample
    /// is a single 4-byte reading.
    /// </summary>
    private const int MeasurementsGroupSize = 16;
    private const int NumberOfMeasurementInGroup = 4;
    private const int SingleMeasurementSize = 4;

    #region Constants

    private const int ZeroTimerInterval = 1100;

    #endregion // Constants

    #region Fields

    private float _offset1000;
    /// <summary>
    /// Staging values for the zero: ProcessData overwrites them with the running per-channel
    /// averages while zeroing, and the timer handler copies them into Offset0–Offset3.
    /// </summary>
    private float _offset0;
    private float _offset1;
    private float _offset2;
    private float _offset3;
    /// <summary>
    /// Per-channel soft zero, each a quarter of the value passed to SoftSensorZeroSet, so the four
    /// subtractions add up to the whole offset.
    /// </summary>
    private float _softSensorOffset0;
    private float _softSensorOffset1;
    private float _softSensorOffset2;
    private float _softSensorOffset3;

    [NonSerialized]
    private MovingAverage _movingAverage0;
    [NonSerialized]
    private MovingAverage _movingAverage1;
    [NonSerialized]
    private MovingAverage _movingAverage2;
    [NonSerialized]
    private MovingAverage _movingAverage3;
    /// <summary>
    /// Smooths the sum of the four scaled channels over 25 samples to give the live MovAvgForce
    /// value.
    /// </summary>
    [NonSerialized]
    private MovingAverage _movingAverage = new MovingAverage(25);

    /// <summary>
    /// One-shot timer that bounds the zero capture; while it is enabled, further ZeroSet calls are
    /// ignored.
    /// </summary>
    [NonSerialized] //do not serialize Timer
    private global::System.Timers.Timer _zeroSetTimer = new global::System.Timers.Timer(ZeroTimerInterval) { AutoReset = false };
    [NonSerialized] 
    private global::System.Timers.Timer _debugTimer = new global::System.Timers.Timer(30000) { AutoReset = false };

    /// <summary>
    /// True between ZeroSet and the timer firing; while set, ProcessData feeds each channel into
    /// its zeroing average.
    /// </summary>
    private bool _settingToZero = false;

    /// <summary>
    /// Timestamp of the last calc event sent, used to space calc events at least 100 timestamp
    /// units apart.
    /// </summary>
    private int _prevTs = 0;

    #endregion // Fields

    #region Properties

    #region Public Properties

    #region Offsets

    /// <summary>
    /// Raw-unit zero for each corner channel, subtracted in ProcessData before scaling by 1/10000.
    /// </summary>
    public float Offset0 { get; set; }
    public float Offset1 { get; set; }
    public float Offset2 { get; set; }
    public float Offset3 { get; set; }

    #endregion // Offsets

    private bool _compressionNegative;
    /// <summary>
    /// When true, ProcessData negates the raw readings before zeroing and scaling; the change event
    /// is raised only when the value actually changes.
    /// </summary>
    public bool CompressionNegative
    {
      get { return _compressionNegative; }
      set
      {
        if (_compressionNegative != value)
        {
          _compressionNegative = value;
          NotifyOnPropertyChanged(nameof(CompressionNegative));
        }
      }
    }

    #endregion // Public Properties
    #endregion // Properties

    #region Construction

    public ForcePlateSensor ( Unit unit, int channel )
      : base(unit, channel)
    {
      IoC.Get<Castle.Core.Logging.ILogger>().Info($"Creating Force plate sensor with creation Id: {CreationId}");

      CompressionNegative = false;

      // Runs once per ZeroSet after 1100 ms. It clears the flag before copying so that the staged
      // averages stop moving, then publishes them as the offsets in use.
      _zeroSetTimer.Elapsed += PublishStagedOffsets;

      _debugTimer.Elapsed += (sender, args) =>
      {
        Offset0 = 0.0f;
        Offset1 = 0.0f;
        Offset2 = 0.0f;
        Offset3 = 0.0f;
      };

      // Units whose serial number starts with this prefix carry a left/right pair: channel 0 is
      // the left side and every other channel the right.
      if (unit.SerialNumber.ToString().StartsWith("1139"))
      {
        //ForcePlateSensor - LeftRight sensor
        Side = channel == 0 ? BodySide.Left : BodySide.Right;
      }
    }

    [OnDeserialized]
    private void RestoreAfterDeserialization ( StreamingContext context )
    {
      _movingAverage = new MovingAverage(25);
      _settingToZero = false;
      _zeroSetTimer = new global::System.Timers.Timer(ZeroTimerInterval) { AutoReset = false };
      _zeroSetTimer.Elapsed += PublishStagedOffsets;
    }

    private void PublishStagedOffsets(object sender, global::System.Timers.ElapsedEventArgs args)
    {
      _settingToZero = false;
      Offset0 = _offset0;
      Offset1 = _offset1;
      Offset2 = _offset2;
      Offset3 = _offset3;
    }

    #endregion // Construction

    #region Methods

    #region Public Methods

      /// <summary>
      /// Set the current measurement as the ZERO one.
      /// </summary>
      public override void ZeroSet ()
      {
        // A capture already in progress is left to finish; a second call neither restarts the
        // timer nor clears the averages.
        if (_zeroSetTimer.Enabled) 
          return;
        
        // Soft offsets are cleared so that after the new zero only the averaged raw level is
        // subtracted. Offset0–Offset3 stay as they are and keep applying until the timer replaces
        // them.
        Reset(new List<SensorResetTypes> { SensorResetTypes.SoftSensorOffset, SensorResetTypes.SoftSensorData });
        int ma_length = 200;

        // Fresh averages drop any history from an earlier capture; each gives the mean of up to
        // the last 200 readings of its channel.
        _movingAverage0 = new MovingAverage(ma_length);
        _movingAverage1 = new MovingAverage(ma_length);
        _movingAverage2 = new MovingAverage(ma_length);
        _movingAverage3 = new MovingAverage(ma_length);

        _settingToZero = true;

        // After the interval, the Elapsed handler set up in the constructor ends the capture and
        // copies the staged averages to Offset0–Offset3.
        _zeroSetTimer.Reset();
      }

        /// <summary>
        /// Process incoming raw data.
        /// </summary>
        /// <param name="data">Raw data to process.</param>
        /// <param name="blockSize"></param>
        public override void ProcessData ( byte[] data, int blockSize = 0 )
        {
            // Byte stride of one sample: 4 at 1000 Hz (one summed reading) and 16 otherwise (four
            // corner readings).
            int measurementSize = Unit.SampleRate == 1000 ? SingleMeasurementSize : MeasurementsGroupSize;
      // Time stamp.
      int ts = BitConverter.ToInt32(data, 0);

      // Sampling interval (10 udolezuje).
      int si = data[4] / 10;

      // Block size d.
      int blockNum = data[5];

      // Full length measurement packet.
      {
        // Byte 5 holds a sample count; multiplying it by the stride turns it into a byte length,
        // so the loop steps by bytes. For example, 3 samples at 16 bytes give offsets 0, 16 and
        // 32.
        blockNum *= measurementSize;
      }

      // The 6-byte header (int32 timestamp, interval byte, count byte) is stripped so that sample
      // offsets start at zero in dataProper.
      var dataProper = new byte[data.Length - 6];

      Buffer.BlockCopy(data, 6, dataProper, 0, data.Length - 6);

      for ( int offset = 0; offset < blockNum; offset += measurementSize )
      {
        int measurement0_final = 0;
        int measurement0;
        int measurement1;
        int measurement2;
        int measurement3;

        // Measurement data (normalna verzia).
        int device_offset = offset;

        if (Unit.SampleRate == 1000)
        {
          // This is the normal operation of the new sensor.
          measurement0_final = BitConverter.ToInt32(dataProper, device_offset);

          if (CompressionNegative)
          {
            measurement0_final *= -1;
          }

          // The 1000 Hz device sends only the plate total, so it is split evenly across the four
          // channels. Integer division drops the remainder: 10 becomes 2 per channel and 8 in
          // total.
          int temp = measurement0_final / 4;
          measurement0 = temp;
          measurement1 = temp;
          measurement2 = temp;
          measurement3 = temp;
        }
        else
        {
          // Four separate measurements in one group.
          measurement0 = BitConverter.ToInt32(dataProper, device_offset);
          // The four corner readings follow one another inside the 16-byte group, in the machine
          // byte order that BitConverter uses.
          measurement1 = BitConverter.ToInt32(dataProper, device_offset + 4);
          measurement2 = BitConverter.ToInt32(dataProper, device_offset + 8);
          measurement3 = BitConverter.ToInt32(dataProper, device_offset + 12);

          if (CompressionNegative)
          {
            measurement0 *= -1;
            measurement1 *= -1;
            measurement2 *= -1;
            measurement3 *= -1;
          }
        }

        // While zeroing, each channel's running average of the sign-corrected raw readings becomes
        // its staged offset, in the same raw units as the subtraction below.
        if (_settingToZero)
        {
          _offset0 = _movingAverage0.UpdateMovingAverage(measurement0);
          _offset1 = _movingAverage1.UpdateMovingAverage(measurement1);
          _offset2 = _movingAverage2.UpdateMovingAverage(measurement2);
          _offset3 = _movingAverage3.UpdateMovingAverage(measurement3);
        }

        float finalMeasurement0, finalMeasurement1, finalMeasurement2, finalMeasurement3;

        // Scaled value = (raw − offset − soft offset) / 10000. For example, raw 523000 with
        // Offset0 23000 and no soft offset gives 50.0.
        if (Unit.TransmitMode != TransmitMode.AutoSendRaw) //Devices that calculates data on its own
        {
          // Handle measurement data.
          finalMeasurement0 = ((measurement0 - Offset0 - _softSensorOffset0) / 10000.0f);
          finalMeasurement1 = ((measurement1 - Offset1 - _softSensorOffset1) / 10000.0f);
          finalMeasurement2 = ((measurement2 - Offset2 - _softSensorOffset2) / 10000.0f);
          finalMeasurement3 = ((measurement3 - Offset3 - _softSensorOffset3) / 10000.0f);
        }
            else //Devices that sends just raw data
            {
                // Raw-transmit devices get the 32-bit words at this sample's offset with no sign
                // flip, offsets or scaling.
              if (Unit.SampleRate == 1000)
              {
                // A 1000 Hz sample holds one total reading, split evenly across the four channels.
                int rawQuarter = BitConverter.ToInt32(dataProper, device_offset) / 4;
                finalMeasurement0 = rawQuarter;
                finalMeasurement1 = rawQuarter;
                finalMeasurement2 = rawQuarter;
                finalMeasurement3 = rawQuarter;
              }
              else
              {
                finalMeasurement0 = BitConverter.ToInt32(dataProper, device_offset);
                finalMeasurement1 = BitConverter.ToInt32(dataProper, device_offset + 4);
                finalMeasurement2 = BitConverter.ToInt32(dataProper, device_offset + 8);
                finalMeasurement3 = BitConverter.ToInt32(dataProper, device_offset + 12);
              }
            }
        // The saved event carries the timestamp followed by the four channel values in read order.
        object[] data1 = { ts, finalMeasurement0, finalMeasurement1, finalMeasurement2, finalMeasurement3 };
        var dataReceivedEventArgs = new DataReceivedEventArgs
        {
          Data = data1,
          Sensor = this,
          ShouldPlot = true,
          ShouldSave = true
        };
        OnDataReceived(dataReceivedEventArgs);

        MovAvgTimestamp = ts;
        // The live total is the 25-sample average of the summed channels. It is stored in
        // MovAvgTimestamp and MovAvgForce for every sample, even when no calc event goes out.
        MovAvgForce = _movingAverage.UpdateMovingAverage(finalMeasurement0 + finalMeasurement1 +
                                                         finalMeasurement2 + finalMeasurement3);

        data1 = new object[] { ts, MovAvgForce };
        dataReceivedEventArgs = new DataReceivedEventArgs
        {
          Data = data1,
          Sensor = this,
          ShouldPlot = true,
          ShouldSave = false
        };

        //Run live force calculations only every xx ms because its calculating MovingAverage filter which is CPU intensive with higher frequencies
        var diff = ts - _prevTs;
        // A calc event is sent when the timestamp has moved at least 100 since the last one, or
        // has not moved forward at all (for example, a restart at 0). With a last value of 1000, a
        // timestamp of 1050 is skipped and 1100 is sent.
        if (diff >= 100 || diff <= 0)
        {
          // The handler runs on the thread pool, so ProcessData does not wait for it before
          // handling the next sample.
          Task.Run(() =>
          {
            OnCalcDataReceived(dataReceivedEventArgs);
          });
          _prevTs = ts;
        }

        // Time stamp.
        ts += si;
      }
    }

    /// <summary>
    /// Reads float corner forces at indices 1–4 of each row (lt, lf, rt, rf). It replaces each row
    /// with ten slots: [0] key, [1–4] corners, [5] total, [6–7] position pair, [8] its distance
    /// from the origin, [9] a copy of the total. Width and length default to 520 by 694.
    /// </summary>
    public override void ExtendCollection ( ref ObjectArrayDictionary2 collection, params KeyValuePair<string, object>[] args )
    {
            int width = 520;
            int length = 694;

      //Check args
      int widthArg = 0;
      int lengthArg = 0;

      var arg = args.FirstOrDefault(a => a.Key == "width");
      if (!arg.IsDefault())
      {
        widthArg = (int) arg.Value;
      }

      arg = args.FirstOrDefault(a => a.Key == "length");
      if (!arg.IsDefault())
      {
        lengthArg = (int) arg.Value;
      }

      // Both overrides must be positive to apply; a missing or non-positive value keeps both
      // defaults, so the two sources are never mixed.
      if (widthArg > 0 && lengthArg > 0)
      {
        //overwrite default width and length values only when args are correct. 
        width = widthArg;
        length = lengthArg;
      }

      //calculate COPs
      float cop_left_x_last = 0.0f;
      float cop_left_y_last = 0.0f;
      float cop_left_r_last = 0.0f;

      // Rows are visited in ascending key order, so the carried-over position always comes from
      // the previous row in that order.
      foreach (var kvp in collection.OrderBy(t => t.Key))
      {
        object[] new_kvp = new object[10];

        float lt = (float) kvp.Value[1];
        float lf = (float) kvp.Value[2];
        float rt = (float) kvp.Value[3];
        float rf = (float) kvp.Value[4];
        float summary = lt + lf + rt + rf;

        // Position is the load-weighted share of the plate: index 6 uses lt+rt against length, and
        // index 7 uses lt+lf against width. For example, lt 300, lf 100, rt 100 and rf 0 give a
        // total of 500, 400×694/500 = 555.2 and 400×520/500 = 416, with a distance of about 693.8.
        float cop_left_y = ((lt + rt) * length / summary);
        float cop_left_x = ((lt + lf) * width / summary);

        float cop_r = (float) Math.Sqrt(cop_left_y * cop_left_y + cop_left_x * cop_left_x);

        new_kvp[0] = kvp.Key;
        new_kvp[1] = lt;
        new_kvp[2] = lf;
        new_kvp[3] = rt;
        new_kvp[4] = rf;
        // When the total is 100 or less, the row keeps the previous stored position instead; this
        // includes a total of zero, where the division yields NaN or infinity. Before the first
        // loaded row, that position is 0, 0, 0.
        new_kvp[5] = summary;
        //when there's no weights on the plate, the legacy script doesn't touch the last value
        if (summary > 100)
        {
          new_kvp[6] = cop_left_y;
          new_kvp[7] = cop_left_x;
          new_kvp[8] = cop_r;
          cop_left_x_last = cop_left_y;
          cop_left_y_last = cop_left_x;
          cop_left_r_last = cop_r;
        }
        else
        {
          new_kvp[6] = cop_left_x_last;
          new_kvp[7] = cop_left_y_last;
          new_kvp[8] = cop_left_r_last;
        }
        collection[kvp.Key] = new_kvp;
      }

      //SavGol filter impulse - use 65 elements
      var taps = new Matrix(0, 0);
      var gammakOut = new Matrix(0, 0);
      int frameLength = 65;
      int order = 9;

      // The Savitzky–Golay frame is 65 points of order 9. Shorter recordings use all rows with
      // order 5, dropping one row when the count is even so the frame stays odd; for example, 40
      // rows give a 39-point frame.
      if (collection.Count < 65)
      {
        frameLength = collection.Count;
        order = 5;
        if (Math.IEEERemainder(collection.Count, 2) == 0)
        {
          //cannot be even number and must be <= 65
          frameLength--;
        }
      }

      SignalUtils.SavGolayImpulse(taps, gammakOut, frameLength, order);

      var forceSum = (Vector) collection.OrderBy(t => t.Key).Select(kvp => (float) kvp.Value[5]).ToArray();
      try
      {
        int idx1 = 0;
        foreach (var kvp in collection.OrderBy(t => t.Key))
        {
          if (kvp.Value.Length <= 0)
          {
            continue;
          }
          
          // Index 9 receives the total from index 5, taken in the same key order as the loop.
          kvp.Value[9] = (float) forceSum[idx1];

          idx1++;
        }
      }
      catch (Exception)
      {
            }

      var num = new Vector(0);
      var den = new Vector(0);
      var filterState = new TIirState();
      var cop_left_x_flt = new Vector(0);
      var cop_left_y_flt = new Vector(0);

      // Low-pass settings: a cutoff of 10 at a 200 sample rate, normalised to the Nyquist
      // frequency as 10 / (200 / 2) = 0.1.
      int DAQ_frequency = 200;
      int f_cutoff = 10;

      //Default settings calc block
      double NormFreq = (f_cutoff) / ((double) DAQ_frequency / 2);

      // Designs a 10th-order Butterworth low-pass into num and den; IirInit then builds the filter
      // state from them.
      IIRFilters.ButterFilter(10, new double[]
        {
          NormFreq
        } , TFilterType.ftLowpass, false, num, den, TIirFrequencyTransform.ftStateSpaceAnalog);
      SignalUtils.IirInit(num, den, ref filterState, false);

      // Column 6 is filtered into cop_left_x_flt in key order, and column 7 into cop_left_y_flt in
      // the same way below.
      var copXTemp = (Vector) collection.OrderBy(t => t.Key).Select(kvp => (float) kvp.Value[6]).ToArray();
      cop_left_x_flt.Copy(copXTemp);
      SignalUtils.IirFilter(copXTemp, cop_left_x_flt, ref filterState);

      var copYTemp = (Vector) collection.OrderBy(t => t.Key).Select(kvp => (float) kvp.Value[7]).ToArray();
      cop_left_y_flt.Copy(copYTemp);

      SignalUtils.IirFilter(copYTemp, cop_left_y_flt, ref filterState);

      // Releases the filter state, which is not used after this point.
      SignalUtils.IirFree(ref filterState);

      // Filtered values are written back only for recordings longer than 400 rows; shorter ones
      // keep their unfiltered position columns. Row 0 reads filtered index 400 and row 199 reads
      // index 201; from row 200 on, each row reads its own index.
      if (collection.Count > 400)
      {
        //The first 200 filtered values are unstable because of the lack of previous values
        //For that we're replacing them with the mirrored filtered values 201 to 400
        int idx = 0;
        foreach (var kvp in collection.OrderBy(t => t.Key))
        {
          float temp_x;
          float temp_y;
          if (idx < 200)
          {
            temp_x = (float) cop_left_x_flt[400 - idx];
            temp_y = (float) cop_left_y_flt[400 - idx];
          }
          else
          {
            temp_x = (float) cop_left_x_flt[idx];
            temp_y = (float) cop_left_y_flt[idx];
          }
          kvp.Value[6] = temp_x;
          kvp.Value[7] = temp_y;
          // The distance is recomputed from the filtered pair so that index 8 stays consistent
          // with indices 6 and 7.
          kvp.Value[8] = (float) Math.Sqrt(temp_x * temp_x + temp_y * temp_y);
          idx++;
        }
      }

      // Marks the collection as carrying the added columns.
      collection.IsExtended = true;
    }

      public override void SoftSensorZeroSet ( float offset )
      {
          SoftSensorOffset = offset;

          // The full offset is kept in SoftSensorOffset, while each channel subtracts a quarter,
          // because the plate total is the sum of all four. For example, 2000 gives 500 per
          // channel, lowering the total by 2000 raw units, or 0.2 after scaling.
          offset /= 4.0f; //algorithm for SSZ differs between normal and Force plate sensors.

          _softSensorOffset0 = offset;
          _softSensorOffset1 = offset;
          _softSensorOffset2 = offset;
          _softSensorOffset3 = offset;
      }

    public override void Reset ( IList<SensorResetTypes> resetTypes )
    {
      // Duplicate types are dropped, and All applies every group. SoftSensorOffset clears the
      // per-channel values that ProcessData subtracts, while SoftSensorData clears only the
      // SoftSensorOffset property.
      foreach ( var type in resetTypes.Distinct() )
      {
        if ( type == SensorResetTypes.All || type == SensorResetTypes.SensorOffset )
        {
          Offset0 = 0.0f;
          Offset1 = 0.0f;
          Offset2 = 0.0f;
          Offset3 = 0.0f;
        }
            
        if ( type == SensorResetTypes.All || type == SensorResetTypes.SoftSensorOffset )
        {
          _softSensorOffset0 = 0.0f;
          _softSensorOffset1 = 0.0f;
          _softSensorOffset2 = 0.0f;
          _softSensorOffset3 = 0.0f;
        }

        if ( type == SensorResetTypes.All || type == SensorResetTypes.SoftSensorData )
        {
          SoftSensorOffset = 0.0f;
        }
      }
    }
    #endregion // Public Methods

    

    #endregion // Methods
  }
}
