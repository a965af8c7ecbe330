/*
 * Turns raw single-channel force packets into scaled readings. For each sample it raises a saved
 * data event and a background moving-average event, then it hands the whole batch to the
 * communication channel. ZeroSet starts a one-shot timer; while it runs, ProcessData averages the
 * raw readings, and the timer handler publishes that average as Offset. SoftSensorZeroSet adds a
 * second offset, and Reset restores the polarity flag and clears the stored offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;
using static Privivia.ObdeRex.Domain.Entities.Shared.CommonStructures;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Services.Calc;

namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
  /// <summary>
  /// Entity class describing a Force sensor.
  /// </summary>
  [Serializable]
  public class ForceSensor : Sensor
  {
    #region Fields

    /// <summary>
    /// Each sample in the payload is one 32-bit reading, so sample n starts at byte 4·n after the
    /// header.
    /// </summary>
    private const int ForceSingleDataLength = 4;

    [NonSerialized]
    private MovingAverage _movingAverage0;
    [NonSerialized]
    private MovingAverage _movingAverage = new MovingAverage(25);

    [NonSerialized]
    private global::System.Timers.Timer _zeroSetTimer = new global::System.Timers.Timer(1100) { AutoReset = false };

    private int _sampleCount;
    private float _offset;
    private float _softSensorOffset;
    /// <summary>
    /// Set by ZeroSet and cleared by the timer handler; while it is set, ProcessData stages the
    /// running average of the raw readings in _offset.
    /// </summary>
    private bool _settingToZero = false;
    private bool _compressionNegative;

    /// <summary>
    /// The sensors_mse_id
    /// </summary>
    private const int SensorMseId = 14;

    #endregion // Fields

    #region Properties

    /// <summary>
    /// Gets or sets the current value that is used as the <c>ZERO</c>.
    /// </summary>
    /// <value> The offset value. </value>
    public float Offset { get; private set; }

    /// <summary>
    /// Whether the data format should be flipped - i.e. whether the measured values are multiplied by -1. Used because the new sensors send data sometimes in the negative version while the old one always send positive data.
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

    public bool DefaultMultiplier { get; set; }
    #endregion // Properties
    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="ForceSensor"/> class.
    /// </summary>
    /// <param name="unit">The unit.</param>
    /// <param name="channel">The channel number, 0-based index.</param>
    public ForceSensor ( Unit unit, int channel )
      : base(unit, channel)
    {
      // Defaults to true, which in ProcessData keeps the scaled value's sign; false flips it.
      CompressionNegative = true;
      // Ends the capture and publishes the staged average as Offset, in raw units.
      _zeroSetTimer.Elapsed += ( sender, args ) =>
      {
        _settingToZero = false;
        Offset = _offset;
      };
    }

    #endregion // Construction

    #region Methods

    #region Public Methods

    /// <summary>
    /// Set the current measurement as the ZERO one.
    /// </summary>
    public override void ZeroSet ()
    {
        // A capture in progress is not restarted.
        if (_zeroSetTimer.Enabled)
            return;

        // At 50 Hz, or a rate of 0, the zero is the average of the last 50 readings over a 4100 ms
        // capture. Any other rate averages the last 200 readings over 1100 ms; at 1000 Hz, about
        // 1100 readings arrive and the zero is the mean of the final 200.
        if (Unit.SampleRate == 0)
        {
            _movingAverage0 = new MovingAverage(50);
        }
        else if(Unit.SampleRate == 50) 
        {
            _movingAverage0 = new MovingAverage(50);
        }
        else
        {
            _movingAverage0 = new MovingAverage(200);
        }

        _zeroSetTimer.Interval = Unit.SampleRate == 0 || Unit.SampleRate == 50 ? 4100 : 1100;
        _settingToZero = true;
        _zeroSetTimer.Reset();
    }

    /// <summary>
    /// Sets the soft sensor zero.
    /// </summary>
    /// <param name="offset">The offset.</param>
    public override void SoftSensorZeroSet(float offset)
    {
        // The whole offset is subtracted from the single channel, in raw units, before scaling.
        _softSensorOffset = offset;
    }

    /// <summary>
    /// Process incoming raw data.
    /// </summary>
    /// <param name="data">Raw data to process.</param>
    /// <param name="blockSize"></param>
    public override void ProcessData ( byte[] data, int blockSize = 0 )
    {
      // Collects this packet's data events for the batch sent at the end.
      var eventsArgs = new List<DataReceivedEventArgs>();

      // Time stamp.
      int ts = BitConverter.ToInt32(data, 0);

      // Sampling interval (10 udolezuje).
      int si = data[4] / 10;

      // Block size d.
      byte blockNum = data[5];
      // Byte 5 is the number of 4-byte samples; the 6-byte header is stripped so that sample
      // offsets start at zero.
      var dataProper = new byte[data.Length - 6];

      Buffer.BlockCopy(data, 6, dataProper, 0, data.Length - 6);
      for ( int offset = 0; offset < blockNum; offset++ )
      {
        // Measurement data.
        try
        {
          _sampleCount++;
          // Byte position of this sample inside the payload; for example, sample 3 starts at byte
          // 12.
          int device_offset = offset * ForceSingleDataLength;
          int measurement = BitConverter.ToInt32(dataProper, device_offset);
          if ( _settingToZero )
          {
            _offset = _movingAverage0.UpdateMovingAverage(measurement);
          }

          float finalMeasurement;

          if ( Unit.TransmitMode != TransmitMode.AutoSendRaw ) //Devices that calculates data on its own
          {
            // Handle measurement data.
            finalMeasurement = ( measurement - Offset - _softSensorOffset ) / 10000f;
            // Scaling is (raw − Offset − soft offset) / 10000. For example, raw 520000 with Offset
            // 20000 gives 50, or −50 when CompressionNegative is false. The sign is applied after
            // scaling and offsets, not to the raw reading.
            if ( !CompressionNegative )
            {
              finalMeasurement *= -1;
            }
          }
          else //Devices that sends just raw data
          {
            // Raw-transmit devices get the reading unchanged.
            finalMeasurement = measurement;
          }

          object[] data1 = { ts, finalMeasurement };
          var dataReceivedEventArgs = new DataReceivedEventArgs
          {
            Data = data1,
            Sensor = this,
            ShouldPlot = true,
            ShouldSave = true
          };

          OnDataReceived(dataReceivedEventArgs);
          eventsArgs.Add(dataReceivedEventArgs);

          // The 25-sample average is raised on the thread pool for every sample, with no spacing
          // between events.
          var movAvgForce = _movingAverage.UpdateMovingAverage(finalMeasurement);

          data1 = new object[] { ts, movAvgForce };
          dataReceivedEventArgs = new DataReceivedEventArgs
          {
            Data = data1,
            Sensor = this,
            ShouldPlot = true,
            ShouldSave = false
          };

          //Run live mov avg calculations
          Task.Run(() =>
          {
            OnCalcDataReceived(dataReceivedEventArgs);
          });
        }
        catch (Exception e)
        {
          // A failing sample is logged and skipped, and the loop continues; for example,
          // BitConverter throws when the payload is shorter than the count claims.
          IoC.Get<Castle.Core.Logging.ILogger>().Warn(e.Message);
        }
        finally
        {
          // The timestamp advances even for a failed sample, so later samples keep their times.
          ts += si;
        }

      }

      //Send batch to writing
      if (_comChannel != null && eventsArgs.Any())
      {
        // The batch goes out only when a channel exists and at least one sample succeeded.
        var resultData = new RoutingDataContainer
        {
          RawDataList = eventsArgs.ToList()
        };
        _comChannel.Writer.WriteAsync(resultData);
      }
    }

    /// <summary>
    /// Reset sensor
    /// </summary>
    public override void Reset (IList<SensorResetTypes> resetTypes )
    {
      // Each type acts on its own: All restores CompressionNegative to true and clears the offsets
      // and the soft offset; SensorData only restores the polarity; SensorOffset clears the
      // offsets; SoftSensorOffset clears the soft offset.
      foreach ( var type in resetTypes.Distinct() )
      {
        if ( type == SensorResetTypes.All )
        {
          CompressionNegative = true;
          _offset = 0.0f;
          Offset = 0.0f;
          _softSensorOffset = 0.0f;
        }

        if ( type == SensorResetTypes.SensorData )
        {
          CompressionNegative = true;
        }
            
        if ( type == SensorResetTypes.SensorOffset )
        {
          _offset = 0.0f;
          Offset = 0.0f;
        }
            
        if ( type == SensorResetTypes.SoftSensorOffset )
        {
          _softSensorOffset = 0.0f;

        }
      }
    }

    #endregion // Public Methods

    #endregion // Methods

  }
}
