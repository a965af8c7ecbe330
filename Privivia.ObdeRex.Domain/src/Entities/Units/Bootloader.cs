/*
 * Models a unit running its bootloader, with commands to erase and program flash and to write or
 * read production records, plus a once-a-second timer that requests status until stopped. Each
 * command clears its progress flag before sending, and Acknowledge sets it on an OK reply, so
 * callers poll Erased, Flashed, Paired and ReqProdDataAck. Production records go to Ml6 first, and
 * a UnitParameters record supplies the device pairing address.
 */
using System;
using System.Collections.Generic;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Logic.MlMessages;

namespace Privivia.ObdeRex.Domain.Entities.Units;

[Serializable]
public sealed class Bootloader : Ml6, IBootloader
{
  public bool Erased { get; private set; }
  public bool Flashed { get; private set; }
  public bool Paired { get; private set; }
  public bool ReqProdDataAck { get; private set; }
    #region Generic properties
        public byte MainBoardId { get; internal set; }
        /// <summary>
        /// When true, LastSeen always reports the current time, so the unit never appears stale.
        /// </summary>
        public bool StayOnline { get; set; }

        private bool _stopRequestingStatus;
        public bool StopRequestingStatus
        {
            get => _stopRequestingStatus;
            set
            {
                // Only a change is acted on; turning the flag on also sets EnrollAccepted, and
                // turning it off leaves EnrollAccepted as it is.
                if (_stopRequestingStatus == value) return;

                _stopRequestingStatus = value;
                if (value)
                {
                    //that way polling stops everytime bootloader waits for LocalWince communication
                    //to have delay on port close
                    EnrollAccepted = true;
                }
            }
        }

        public bool DevicePairingAddressReceived { get; set; }

        private DateTime _lastSeen;
        public override DateTime LastSeen
        {
            get
            {
                if (StayOnline) return DateTime.Now;
                return _lastSeen;
            }
            set => _lastSeen = value;
        }

        /// <summary>
        /// Not serialized, so on a deserialized Bootloader this field is null.
        /// </summary>
        [NonSerialized] private global::System.Timers.Timer _internalTimer;

        #endregion

        #region Misc Constructors

  

    public Bootloader(IMlSocket mlSocket, IUnitType unitType) : base (mlSocket)
    {
      this.UnitType = unitType;
      // Set through the property, which does nothing here because the backing field already starts
      // false.
      this.StopRequestingStatus = false;

      _internalTimer = new global::System.Timers.Timer
      {
          Interval = 1000,
          AutoReset = true
      };

      // Runs on a thread-pool thread every second. It stops once the socket has no unit
      // collection, polls while StopRequestingStatus is false, and otherwise turns off auto-reset
      // and stops.
      _internalTimer.Elapsed += (sender, args) =>
      {
          if (this.MlSocket.Units == null)
          {
              _internalTimer.Stop();
              return;
          }
          if (!this.StopRequestingStatus)
          {
              RequestStatus();
          }
          else
          {
              _internalTimer.AutoReset = false;
              _internalTimer.Stop();
          }
      };
      // Gives LastSeen a starting value at construction time.
      this.LastSeen = DateTime.Now;
    }
        
        #endregion

        #region Commands

        public void EraseFlash()
        {
          Erased = false;
          Send((int)WritableMlCommands.ErasePage);
        }

        public void ProgramFlash(byte[] data)
        {
          Flashed = false;
          Send((int)WritableMlCommands.ProgramPage, data);
        }

        public void SendProductionData(byte[] data)
        {
          Paired = false;
          Send((int)BootloaderMlCommands.WriteProductionRecord, data);
        }

        public void RequestProductionData(ProductionBlockIdentifier productionBlockIdentifier)
        {
          ReqProdDataAck = false;
          Send((int)BootloaderMlCommands.ReadProductionRecord, [(byte)productionBlockIdentifier]);
        }

        public void StartPoolingStatus()
        {
          // A running timer is left alone, so repeated calls do not restart the cycle.
          if (_internalTimer.Enabled) return;
          
            this.StopRequestingStatus = false;
            _internalTimer.AutoReset = true;
            _internalTimer.Start();
        }
        public void StopPoolingStatus()
        {
          // Setting the flag first makes a tick that has not yet checked it stop instead of
          // sending another request.
          this.StopRequestingStatus = true;
          _internalTimer.Stop();
        }
        protected override bool Acknowledge(IList<byte> data)
        {
          var mlCommand = data[MlMessageWriter.DataStart];
          // The ack byte follows the command byte. A DataPacket OK is accepted without setting a
          // flag; a timeout or wrong-command reply throws with the command number and unit name,
          // and other cases go to Ml6.
          switch (data[MlMessageWriter.DataStart + 1])
          {
            case MlMessageWriter.MlAcknowledgeOk:
              switch (mlCommand)
              {
                  case (int)BootloaderMlCommands.DataPacket:
                      break;
                case (int)WritableMlCommands.ErasePage:
                  Erased = true;
                  break;
                case (int)WritableMlCommands.ProgramPage:
                  Flashed = true;
                  break;
                case (int)BootloaderMlCommands.WriteProductionRecord:
                  Paired = true;
                  break;
                case (int)BootloaderMlCommands.ReadProductionRecord:
                  ReqProdDataAck = true;
                  break;
                default:
                  return base.Acknowledge(data);
              }
              break;
            case MlMessageWriter.MlAcknowledgeTimeout:
              throw new TimeoutException($"Timeout waiting for acknowledge for command {mlCommand} for {this.Name}");
            case MlMessageWriter.MlAcknowledgeWrongCommand:
              throw new Exception($"Command {mlCommand} is an unknown command for {this.Name}");
            default:
              return base.Acknowledge(data);
          }

          return true;
        }

        #endregion

    protected override bool ParseProductionData(byte[] data)
    {
      if (base.ParseProductionData(data)) return true;
      // Reached only when Ml6 did not handle the record. UnitParameters yields the pairing address
      // from four bytes read in machine byte order, and any other record type is still reported as
      // handled.
      if (data[MlMessageWriter.RecordTypeIndex] == (byte)ProductionBlockIdentifier.UnitParameters)
      {
        this.DevicePairingAddress = BitConverter.ToUInt32(data, MlMessageWriter.RecrodDataStartIndex);
        DevicePairingAddressReceived = true;
      }

      return true;
    }
}
