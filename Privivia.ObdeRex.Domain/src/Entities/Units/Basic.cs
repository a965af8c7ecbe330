/*
 * Models a base station unit that extends Ml6 with WINC wireless chip programming, child tracking
 * and status relays. Each WINC command clears a progress flag before sending, and Acknowledge sets
 * the flag when the unit replies OK, so callers can poll PacketFlashed and WincErased between
 * steps. Setting DevStat1 publishes an RSSI message, and setting Mode1 copies the value to the
 * matching IrMatUnit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Messages;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Privivia.ObdeRex.Domain.Logic.MlMessages;
using Caliburn.Micro;

namespace Privivia.ObdeRex.Domain.Entities.Units;

[Serializable]
public class Basic : Ml6
{
    public bool PacketFlashed { get; private set; }
    public bool WincErased { get; private set; }
    /// <summary>
    /// Both constructors start it empty rather than null, and ResetUnitSettings empties it again.
    /// </summary>
    public List<uint> Children { get; internal set; }

    private int? _bDevStat1;
    public override int? DevStat1
    {
        get => _bDevStat1;
        set
        {
            this._bDevStat1 = value;
            this.NotifyOnPropertyChanged("DevStat1");

            // Any exception from building or publishing the message is swallowed, so the stored
            // value and the change notification still stand.
            try
            {
                MessageRssiLevel rssiLevel = new MessageRssiLevel(MessageActions.RssiLevel, [this, _bDevStat1]);
                this.EventAggregator.PublishOnUIThreadAsync(rssiLevel);
            }
            catch (Exception)
            {
            }

        }
    }

    private byte _bMode1;
    public override byte Mode1
    {
        get => _bMode1;
        set
        {
            this._bMode1 = value;
            this.NotifyOnPropertyChanged("Mode1");
            if (this.MlSocket == null) return;
            // Finds the non-Basic unit with the same mainboard ID on the same port. For example,
            // Mode1 = 3 on port 2 sets Range = 3 on that unit. With no match, the default entry's
            // Value is null and nothing is set.
            var unit = (IrMatUnit)this.MlSocket.Units.FirstOrDefault(u => u.Value is not Basic && u.Value.UnitType.MainboardId == this.UnitType.MainboardId && u.Value.Port == Port).Value;
            if (unit != null)
            {
                unit.Range = _bMode1;
            }
        }
    }

    /// <summary>
    /// Set only by WincProgrammingFailed and cleared by EraseWinc, so ProgramWifi OK replies in
    /// between are taken as a failure report.
    /// </summary>
    private bool _wincError;

    public Basic()
    {
      Children = new List<uint>();
    }
    public Basic(IMlSocket mlSocket) : base(mlSocket)
    {
        Children = [];
        EventAggregator = IoC.Get<IEventAggregator>();
    }

    public void ChangeStatus(int newStatus)
    {
        // Only units with the WINC mainboard ID react; 0 clears all status flags, 1 sets Online,
        // and other values do nothing.
        if (this.UnitType.MainboardId != MlMessageWriter.MlUnitTypeConstants.MainboardIdWincUnit) return;
        switch (newStatus)
        {
            case 0: //offline
                this.Status.ClearFlags();
                break;
            case 1: //online
                this.Status.SetFlag(UnitStatus.Online);
                break;
        }
    }

    public override void Reboot()
    {
        Send((int)WritableMlCommands.Reboot);
    }

    public void EraseWinc()
    {
        WincErased = false;
        _wincError = false;
        // ProgramWifi subcommand bytes are 0x01 for erase, 0x02 for finish and 0x03 for failure.
        Send((int)WincMlCommands.ProgramWifi, [0x01]);
    }

    public void FinishProgramingWinc()
    {
        WincErased = false;
        Send((int)WincMlCommands.ProgramWifi, [0x02]);
    }

    public void ProgramWinc(byte[] data)
    {
        PacketFlashed = false;
        Send((int)WincMlCommands.SendPacket, data);
    }

    public void WincProgrammingFailed()
    {
        WincErased = false;
        _wincError = true;
        Send((int)WincMlCommands.ProgramWifi, [0x03]);
    }

    public override void ResetUnitSettings()
    {
        Children?.Clear();
        base.ResetUnitSettings();
    }

    protected override bool Acknowledge(IList<byte> data)
    {
      var mlCommand = data[MlMessageWriter.DataStart];
      
      // The byte after the command is the ack code; only OK replies to the two WINC commands are
      // handled here, and everything else goes to Ml6.
      switch (data[MlMessageWriter.DataStart + 1])
      {
        case MlMessageWriter.MlAcknowledgeOk:
          switch ((WincMlCommands)mlCommand)
          {
            case WincMlCommands.ProgramWifi: // WINC status
              if (_wincError)
              {
                this.WifiPresent = false;
                this.WincError = true;
              }
              else
              {
                // Set on any OK to ProgramWifi, including the finish subcommand, not only on
                // erase.
                WincErased = true;
              }

              break;
            case WincMlCommands.SendPacket: //upload packet to WINC chip
              PacketFlashed = true;
              break;
            default:
              return base.Acknowledge(data);
          }
          break;
        default:
          return base.Acknowledge(data);
      }
      
      return true;
    }

    }
