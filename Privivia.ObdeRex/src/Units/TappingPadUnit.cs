/*
 * Tapping pad unit that records at 1000 Hz through one TappingPadSensor. ProcessData splits a
 * packet into 13-byte records and sends the data records to the sensor. Setup sends a 16-byte
 * measuring mode packet with command 7 for a chosen pad area. The static Calculate keeps target
 * width, amplitude and difficulty level consistent, where level = log2(2 * amplitude / width).
 */
namespace Privivia.ObdeRex.Units
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Privivia.ObdeRex.Messages.Commands;
    using Privivia.ObdeRex.Sensors;
    using Privivia.Net.MlNet;

    using JetBrains.Annotations;

    using Castle.ActiveRecord;

    /// <summary>
    /// TappingPad Unit class
    /// </summary>
    [Serializable, ActiveRecord(DiscriminatorValue = "10")]
    public sealed class TappingPadUnit : Ml6
    {
        public override int RecordingSampleRate
        {
            get { return 1000; }
        }

        private readonly byte[] _channelData = new byte[13];

        /// <summary>
        /// Empty Tapping Pad Unit constructor
        /// </summary>
        public TappingPadUnit()
        {
            this.Sensors.Add(new TappingPadSensor(this, 0));    // Tapping Pad channel
        }

        /// <summary>
        /// Tapping Pad Unit constructor
        /// </summary>
        /// <param name="mlSocket">MlSocket</param>
        public TappingPadUnit([NotNull] MlSocket mlSocket)
            : base(mlSocket)
        {
            this.Sensors.Add(new TappingPadSensor(this, 0));    // Tapping Pad channel
        }

        /// <summary>
        /// Processing of data received from Tapping Pad
        /// </summary>
        /// <param name="data">Data from Counters</param>
        [NotNull]
        protected override bool ProcessData([NotNull] byte[] data)
        {
            // Byte 7 is the record count and records start at 8, so exactly that many 13-byte
            // records are read. Only type 0 is treated as data here.
            for (var offset = 8; offset < data[7] * 13; offset += 13)
            {
                switch (data[offset])
                {
                    case 0: // DATA
                        Buffer.BlockCopy(data, offset, this._channelData, 0, 13);
                        this.Sensors[0].ProcessData(this._channelData);
                        break;

                    case 3: // WIRELESS
                        this.SetWirelessMode(data, offset);
                        break;
                }
            }
            return true;
        }

        public void Setup(float area)
        {
            var getHbt = new byte[16];
            byte padRes = 0;

            // Exact comparison works because floats hold these values exactly. Any other area
            // leaves padRes at 0.
            if (area == 6.25)
                padRes = 1;
            else if (area == 12.5)
                padRes = 2;
            else if (area == 25)
                padRes = 3;
            else if (area == 50)
                padRes = 4;
            else if (area == 75)
                padRes = 5;
            else if (area == 100)
                padRes = 6;

            getHbt[0] = 0;
            getHbt[1] = 0;
            getHbt[2] = 0;
            getHbt[3] = 5;                              // Setup
            getHbt[4] = 5;                              // measuring mode
            getHbt[5] = padRes;                         // pad area
            getHbt[6] = 0;                              // PCM resolution  0=8-bit  1=9-bit
            getHbt[7] = 0;                              // pad raw data min
            getHbt[8] = 0;                              // pad raw data min
            getHbt[9] = 0;                              // nr of falling AD
            getHbt[10] = 0;                             // nr of falling AD
            getHbt[11] = 0;                             // nr of rising AD
            getHbt[12] = 0;                             // nr of rising AD
            getHbt[13] = 0;                             // pad latency (add 1 ms to T1)
            getHbt[14] = 0;                             // no click 1=no click the device doesn't have a motor
            getHbt[15] = 0;                             // minimum analog change within window
            this.Send(7, getHbt);
        }

        /// <summary>
        /// Recomputes one of the three values after the one named by changed was edited, keeping
        /// the value named by fix. Unknown pairs leave all three unchanged.
        /// </summary>
        public static void Calculate(ref float width, ref float amplitude, ref float level, string changed, string fix)
        {
            switch (changed)
            {
                case "TargetSize":
                    switch (fix)
                    {
                        case "Amplitude":
                            // For example, amplitude 100 and width 12.5 give 2 * 100 / 12.5 = 16,
                            // so level 4.
                            var newlevel = 2 * amplitude / width;
                            var newlog = Math.Log(newlevel) / Math.Log(2);
                            level = (float)Math.Round(newlog, 2);
                            break;
                        case "Level":
                            // Inverse of the level formula, rounded to two decimals. For example,
                            // width 12.5 and level 4 give 100.
                            amplitude = (float)Math.Round((width * Math.Pow(2, level)) / 2, 2);
                            break;
                    }
                    break;
                case "PadAmplitude":
                    switch (fix)
                    {
                        case "Size":
                            var newlevel = 2 * amplitude / width;
                            var newlog = Math.Log(newlevel) / Math.Log(2);
                            level = (float)Math.Round(newlog, 2);
                            break;
                        case "Level":
                            // The width solved from amplitude and level must be one of Sizes.
                            // Otherwise the nearest size is taken, with ties going to the later
                            // entry, and amplitude is recomputed for it. For example, amplitude
                            // 100 and level 3.5 give about 17.68, which snaps to 12.5 and gives
                            // amplitude 70.71.
                            var size = (float)(2 * amplitude / Math.Pow(2, level));
                            if (Sizes.Contains(size))
                            {
                                width = size;
                            }
                            else
                            {
                                width = Sizes.Aggregate((x, y) => Math.Abs(x - size) < Math.Abs(y - size) ? x : y);
                                Calculate(ref width, ref amplitude, ref level, "TargetSize", fix);
                            }
                            break;
                    }
                    break;
                case "LevelOfDifficulty":
                    switch (fix)
                    {
                        case "Size":
                            // Rounded to whole numbers here, unlike the two decimals used in the
                            // TargetSize case.
                            amplitude = (float)Math.Round(((width * Math.Pow(2, level)) / 2), 0);
                            break;
                        case "Amplitude":
                            var size = (float)(2 * amplitude / Math.Pow(2, level));
                            if (Sizes.Contains(size))
                            {
                                width = size;
                            }
                            else
                            {
                                width = Sizes.Aggregate((x, y) => Math.Abs(x - size) < Math.Abs(y - size) ? x : y);
                                // With fix Amplitude the recursion keeps amplitude and recomputes
                                // level. For example, amplitude 100 and level 3.5 snap width to
                                // 12.5 and move level to 4.
                                Calculate(ref width, ref amplitude, ref level, "TargetSize", fix);
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Widths that Calculate may snap to.
        /// </summary>
        private static readonly List<float> Sizes = new List<float> { 6.25f, 12.5f, 25f, 50f, 75f, 100f };
    }
}
