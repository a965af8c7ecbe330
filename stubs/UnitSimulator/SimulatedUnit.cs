// Stand-in for one measuring unit: what it reports about itself and the state the host changes.
namespace UnitSimulator
{
    public sealed class SimulatedUnit
    {
        public string Name { get; set; }
        public byte MseId { get; set; }
        public byte Mainboard { get; set; }

        /// <summary>Port on the Dsu (1-9); 0 marks the Dsu itself, reached at jump level 0x20.</summary>
        public byte Port { get; set; }
        public byte Address { get; set; } = 1;
        public byte Channel { get; set; }
        public ushort Firmware { get; set; } = 212;
        public uint Serial { get; set; }
        public short BatteryMillivolts { get; set; } = 7400;
        public bool Charging { get; set; }

        public bool Enrolled { get; internal set; }
        public bool Streaming { get; internal set; }
        public byte UpdateCounter { get; internal set; }

        /// <summary>A silent unit reads but never answers.</summary>
        public bool Silent { get; set; }

        public bool IsDsu => Port == 0;
        public byte HostJumpLevel => IsDsu ? (byte)0x20 : Port;
        public byte ReplyJumpLevel => (byte)(0x80 | HostJumpLevel);
    }
}
