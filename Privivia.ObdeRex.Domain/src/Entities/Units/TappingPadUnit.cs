/*
 * Decodes incoming tapping pad packets into status updates, sensor samples and wireless mode
 * changes. It builds the 16-byte configuration payload that selects a target size. It also solves
 * the relation between target width, amplitude and difficulty level. The unit always owns one
 * TappingPadSensor on channel 0, which receives the decoded sample blocks. Calculate is static and
 * shares only the Sizes list with the instance members; it rewrites whichever of its ref arguments
 * the changed and fixed names select.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privivia.ObdeRex.Domain.Entities.Common.Extensions;
using Privivia.ObdeRex.Domain.Entities.Sensors;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    /// <summary>
    /// Represents a tapping pad which is able to measure distances between two taps.
    /// </summary>
    [Serializable]
    public sealed class TappingPadUnit : Ml6
    {
        /// <summary>
        /// These are the widths Calculate snaps to when it derives a width from amplitude and
        /// level; when a value is equally far from two entries, the later, larger one wins, so
        /// 9.375 becomes 12.5.
        /// </summary>
        private static readonly List<float> Sizes = new List<float> {6.25f, 12.5f, 25, 50, 75, 100};

        private readonly byte[] _channelData = new byte[13];

        public TappingPadUnit()
            : base()
        {
            Sensors.Add(new TappingPadSensor(this, 0));
        }

        public TappingPadUnit(Net.MlNet.MlSocket mlSocket)
            : base(mlSocket)
        {
            Sensors.Add(new TappingPadSensor(this, 0));
        }

        public override int RecordingSampleRate => 1000;

        protected override bool ProcessData(byte[] data)
        {
            // Byte 6 of the packet carries the unit status, and CheckStatus runs only when it
            // differs from the cached _status. After that, the first byte of each block picks its
            // kind; ids other than 0x00 and 0x03 are ignored, and the method always returns true.
            if (_status != data[6])
            {
                CheckStatus(data[6]);
            }

            foreach (var block in GetBlocksFromData(data))
            {
                var id = block[0];

                switch (id)
                {
                    case 0x00:
                    {
                        // Each sample block counts BufferSize down, but never below zero, and the
                        // sensor receives the block without its id byte.
                        if (BufferSize > 0)
                        {
                            BufferSize = BufferSize - 1;
                        }

                        Sensors[0].ProcessData(block.SubArray(1, block.Length - 1), 0);
                        break;
                    }
                    case 0x03:
                        // Wireless Mode
                        SetWirelessMode(block, 0);
                        break;
                }
            }

            return true;
        }

        public void Setup(float area)
        {
            var data = new byte[16];

            // An area that matches no branch leaves the target size byte at 0.
            byte cSize = 0;

            // Obdĺžnik
            if (area == 6.25)
            {
                cSize = 1;
            }
            else if (area == 12.5)
            {
                cSize = 2;
            }
            else if (area == 25)
            {
                cSize = 3;
            }
            else if (area == 50)
            {
                cSize = 4;
            }
            else if (area == 75)
            {
                cSize = 5;
            }
            else if (area == 100)
            {
                cSize = 6;
            }

            // 0x00
            data[0] = 0x00;

            // 0x00
            data[1] = 0x00;

            // 0x00
            data[2] = 0x00;

            // 0x05
            data[3] = 0x05;

            // Pulse Time Duration (high byte)
            data[4] = 0x05;

            // Target Size
            data[5] = cSize;

            // Hand 0x00
            data[6] = 0x00;

            // Pulsing On/Off 0x00
            data[7] = 0x00;

            // Pulse Amplitude 0x00
            data[8] = 0x00;

            // Pulse Time Duration 0x00
            data[9] = 0x00;

            // Relax Bits 0x00
            data[10] = 0x00;

            // Disable Finger Detection 0x00
            data[11] = 0x00;

            // Fingers On bits 0x00
            data[12] = 0x00;

            // Relax2 0x00
            data[13] = 0x00;

            // Relax3 0x00
            data[14] = 0x00;

            // Relax4 0x00
            data[15] = 0x00;

            // The payload goes out under command 7.
            Send((int)Command.SetRecording, data);
        }

        public static void Calculate(ref float width, ref float amplitude, ref float level, string changed, string fix)
        {
            switch (changed)
            {
                case "TargetSize":
                {
                    switch (fix)
                    {
                        case "Amplitude":
                            // Level is log2(2A/W) rounded to two decimals: width 12.5 and
                            // amplitude 100 give 200 / 12.5 = 16, so level 4.
                            var p = Math.Log(2 * amplitude / width) / Math.Log(2);
                            level = (float) Math.Round(p, 2);
                            return;
                        case "Level":
                            // This inverts the level formula: width 12.5 and level 4 give 12.5 *
                            // 16 / 2 = 100.
                            amplitude = (float) Math.Round(width * Math.Pow(2, level) / 2, 2);
                            return;
                    }

                    break;
                }
                case "PadAmplitude":
                {
                    switch (fix)
                    {
                        case "Size":
                        {
                            var p = Math.Log(2 * amplitude / width) / Math.Log(2);
                            level = (float) Math.Round(p, 2);
                            break;
                        }
                        case "Level":
                        {
                            // The width implied by amplitude and level is snapped to the nearest
                            // entry of Sizes. The TargetSize branch with fix Level then recomputes
                            // amplitude from that width, so amplitude can change as well. For
                            // example, amplitude 100 and level 3 give 200 / 8 = 25, which is kept,
                            // and amplitude stays 25 * 8 / 2 = 100.
                            var size = (float) (2 * amplitude / Math.Pow(2, level));

                            if (Sizes.Contains(size))
                            {
                                width = size;
                            }
                            else
                            {
                                width = Sizes.Aggregate((x, y) => Math.Abs(x - size) < Math.Abs(y - size) ? x : y);
                            }

                            Calculate(ref width, ref amplitude, ref level, "TargetSize", fix);
                            break;
                        }
                    }

                    return;
                }
                case "LevelOfDifficulty":
                {
                    switch (fix)
                    {
                        case "Size":
                            // Unlike the TargetSize branch, this branch rounds amplitude to a
                            // whole number.
                            amplitude = (float) Math.Round(width * Math.Pow(2, level) / 2, 0);
                            return;

                        case "Amplitude":
                            // This snaps the width as the PadAmplitude branch does, but the
                            // recursive call keeps amplitude and recomputes level instead:
                            // amplitude 100 and level 3 set width to 25, and level stays
                            // log2(200 / 25) = 3.
                            var size = (float) (2 * amplitude / Math.Pow(2, level));

                            if (Sizes.Contains(size))
                            {
                                width = size;
                            }
                            else
                            {
                                width = Sizes.Aggregate((x, y) => Math.Abs(x - size) < Math.Abs(y - size) ? x : y);
                            }

                            Calculate(ref width, ref amplitude, ref level, "TargetSize", fix);
                            return;
                    }

                    break;
                }
            }
        }
    }
}
