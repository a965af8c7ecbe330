/*
 * Drives a finger strength unit whose single FingerStrengthSensor receives every data block, and
 * handles its four-disc calibration. Interpret intercepts command 185, rebuilds CalibrationData
 * and CurrentPointer from the payload and sets CalibrationDataUpdated; other commands go to the
 * base. Calibrate sends four calibration records with Send. It then waits up to two seconds for
 * Calibrated to become true, so setting Calibrated elsewhere ends that wait early.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;
using Privivia.ObdeRex.Domain.Entities.Sensors;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;

namespace Privivia.ObdeRex.Domain.Entities.Units;

/// <summary>
/// Represents the Embedded Finger Strength sensor.
/// </summary>
[Serializable]
public class FingerStrengthUnit : Ml6
{
    #region Constructors
    public FingerStrengthUnit()
        : base()
    {
        Sensors.Add(new FingerStrengthSensor(this, 0));
    }

    public FingerStrengthUnit(MlSocket mlSocket) : base(mlSocket)
    {
        SampleRate = 200;
        Sensors.Add(new FingerStrengthSensor(this, 0));
    }
    #endregion Constructors

    /// <summary>
    /// Process the data received from the MlSocket
    /// </summary>
    /// <param name="data"></param>
    protected override bool ProcessData(byte[] data)
    {
        // The rate comes from header byte 6, as in the encoder unit; 50 gives 200.
        if (data[6] != 0)
            SampleRate = 10000 / data[6];

        var blocks = GetBlocksFromData(data);
        foreach (var block in blocks)
        {
            Sensors[0].ProcessData(block);
        }
        return true;
    }
    protected internal override async Task<bool> Interpret(int command, byte[] data, bool raw)
    {
        if (command == Constants.CMD_REP_CALIB)
        {
            // Both lists are replaced on every 185 reply, so results never accumulate across
            // replies.
            CalibrationData = [];
            CurrentPointer = [];
            var c = -1;

            for (var i = 1; i < 5; i++)
            {
                //Force data[0]:D/Y
                //Movement data[109]:D/Y
                char whatDisc;
                switch (i)
                {
                    case 1:
                        whatDisc = 'A';
                        break;
                    case 2:
                        whatDisc = 'B';
                        break;
                    case 3:
                        whatDisc = 'C';
                        break;
                    case 4:
                        whatDisc = 'D';
                        break;
                    default:
                        whatDisc = ' ';
                        break;
                }

                // c++ yields c and then increments it, so the sections end at 112, 223, 334 and
                // 445 and begin 109 bytes earlier, at 3, 114, 225 and 336. Each disc takes 111
                // bytes: one pointer byte followed by 11 ten-byte points. The payload therefore
                // needs at least 446 bytes.
                int position = (109 * i) + 3 + (i + c++);
                int start = position - 109;
                // The byte just before each section is that disc's current pointer, for example
                // data[2] for disc A.
                var currentForceD = data[start - 1];
                byte point = 0;

                CurrentPointer.Add((whatDisc, currentForceD));

                // x runs through start, start+10 and on up to start+100, giving points 0 to 10;
                // the last read ends exactly at position.
                for (var x = start; x <= position; x += 10)
                {

                    // Each point holds an int32 at x divided by 10000, a uint16 sensor value at
                    // x+4, and a 32-bit word at x+6 read both whole and as two uint16 halves.
                    var par = BitConverter.ToInt32(data, x) / 10000f;
                    var sensorValue = BitConverter.ToUInt16(data, x + 4);
                    var rawValue = BitConverter.ToUInt32(data, x + 6);
                    var lowValue = BitConverter.ToUInt16(data, x + 6);
                    var highValue = BitConverter.ToUInt16(data, x + 8);

                    // The date is the reference date plus the high half in days plus the low half
                    // in minutes; for example high 100 and low 90 give 100 days and 1.5 hours
                    // later.
                    uint daysSince2000 = highValue;
                    uint timeInMinutes = lowValue;
                    DateTime calibrationDate = new DateTime(2000, 1, 1);
                    calibrationDate = calibrationDate.AddDays(daysSince2000);
                    calibrationDate = calibrationDate.AddMinutes(timeInMinutes);

                    var t = (whatDisc, par, sensorValue, rawValue, calibrationDate);

                    // Points are grouped by index across discs, so after the loops CalibrationData
                    // holds 11 entries of four tuples each, one per disc A to D. The list is
                    // shared by reference, so adding through the copied tuple updates the stored
                    // entry.
                    var pointData = CalibrationData.FirstOrDefault(cd => cd.Item1 == point);
                    if (pointData.IsDefault())
                    {
                        pointData = (point, new() { t });
                        CalibrationData.Add(pointData);
                    }
                    else
                        pointData.Item2.Add(t);

                    point++;
                }
            }

            CalibrationDataUpdated = true;
            return true;
        }

        return await base.Interpret(command, data, raw);
    }

    protected internal override bool Register(byte[] data)
    {
        // Register and RegisterAddOn both return the base result after the same FindOrAdd call.
        var baseResult = base.Register(data);

        Unit.FindOrAdd(this, "Calibration", true); //Workaround......
        return baseResult;
    }

    protected internal override bool RegisterAddOn()
    {
        var baseResult = base.RegisterAddOn();

        Unit.FindOrAdd(this, "Calibration", true); //Workaround......
        return baseResult;
    }

    public async Task Calibrate(ushort[] offsets, float[] gains)
    {
        // Four 11-byte records, one per disc: byte 0 is zero, gain times 10000 as int32 in 1-4,
        // offset in 5-6, minutes since midnight in 7-8 and days since the reference date in 9-10.
        // Record i starts at i*11, so disc 2 starts at 22, and both arrays need at least four
        // entries.
        var cal = new byte[44];
        var now = (short)Math.Floor(DateTime.Now.Subtract(new DateTime(2000, 1, 1)).TotalDays);
        var time = (short)Math.Floor(DateTime.Now.Subtract(DateTime.Today).TotalMinutes);

        for (var i = 0; i < 4; i++)
        {
            var o = i * 11;
            cal[i * 11] = 0;

            var g = (int)(gains[i] * 10000);
            var s = offsets[i];

            Array.Copy(BitConverter.GetBytes(g), 0, cal, 1 + o, 4);

            Array.Copy(BitConverter.GetBytes(s), 0, cal, 5 + o, 2);

            Array.Copy(BitConverter.GetBytes(time), 0, cal, 7 + o, 2);

            Array.Copy(BitConverter.GetBytes(now), 0, cal, 9 + o, 2);
        }

        // Cleared before Send, so the wait below ends only on a confirmation that arrives after
        // this send.
        Calibrated = false;
        Send((int)Command.Calibrate, cal);

        Caliburn.Micro.IoC.Get<Castle.Core.Logging.ILogger>().InfoFormat("FSB calibration data sent!");
        await Task.Run(async () =>
        {
            // The one-shot timer disables itself after 2000 ms, which ends the 50 ms polling loop;
            // the method returns normally either way, so callers must check Calibrated.
            var cancelCal = new global::System.Timers.Timer(2000)
            {
                AutoReset = false
            };
            cancelCal.Start();
            while (!Calibrated && cancelCal.Enabled)
                await Task.Delay(50);
        });
    }
}
