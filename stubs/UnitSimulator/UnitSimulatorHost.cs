// Stand-in for a Dsu and the units on its ports: listens on 127.0.0.1 and answers the host's MlNet commands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnitSimulator
{
    public sealed class UnitSimulatorHost : IDisposable
    {
        private const byte Ack = 1, KeepAlive = 3, StatusRequest = 5, Action = 7, DsuStatus = 8;
        private const byte StatusReply = 0x85, DsuStatusReply = 0x88, UnitsStatusReply = 0x8A, DataReply = 0xB7;

        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly object _writeLock = new object();
        private NetworkStream _stream;
        private byte _sequence;
        private int _timestamp;
        private int _sample;

        public List<SimulatedUnit> Units { get; } = new List<SimulatedUnit>();

        /// <summary>Commands received, as (jump level, command, MseId, payload).</summary>
        public List<(byte JumpLevel, byte Command, byte MseId, byte[] Payload)> Received { get; } = new();

        /// <summary>Payload of a data record of a streaming unit, by sample number.</summary>
        public Func<SimulatedUnit, int, byte[]> DataRecord { get; set; } = (unit, sample) => new byte[] { 0, 0, 0, 0, 50, 1, 0, 0, 0, 0, (byte)sample, (byte)(sample >> 8) };

        public int DataIntervalMs { get; set; } = 20;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public bool Connected => _stream != null;

        public UnitSimulatorHost Start()
        {
            _listener.Start();
            Task.Run(AcceptAsync);
            Task.Run(StreamAsync);
            return this;
        }

        public SimulatedUnit AddDsu(ushort firmware = 212)
        {
            var dsu = new SimulatedUnit { Name = "Dsu", MseId = 0xFD, Mainboard = 4, Port = 0, Firmware = firmware, Serial = 40001 };
            Units.Add(dsu);
            return dsu;
        }

        public SimulatedUnit AddUnit(string name, byte mseId, byte mainboard, byte port, ushort firmware = 212)
        {
            var unit = new SimulatedUnit { Name = name, MseId = mseId, Mainboard = mainboard, Port = port, Firmware = firmware, Serial = (uint)(10000 + port) };
            Units.Add(unit);
            return unit;
        }

        /// <summary>Sends a status frame whose data CRC is wrong.</summary>
        public void SendCorruptFrame()
        {
            var unit = Units.First();
            var frame = MlFrame.Build(unit.ReplyJumpLevel, unit.Address, _sequence++, StatusBlock(unit));
            frame[^2] ^= 0xFF;
            Write(frame);
        }

        private async Task AcceptAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync(_stop.Token);
                }
                catch (Exception)
                {
                    return;
                }

                Units.ForEach(u => u.Enrolled = false);
                _stream = client.GetStream();
                var buffer = new List<byte>();
                var read = new byte[4096];
                try
                {
                    int count;
                    while ((count = await _stream.ReadAsync(read, 0, read.Length, _stop.Token)) > 0)
                    {
                        buffer.AddRange(read.Take(count));
                        foreach (var frame in MlFrame.Take(buffer).ToList())
                        {
                            foreach (var block in frame.Blocks)
                            {
                                Answer(frame.JumpLevel, block);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                _stream = null;
                client.Dispose();
            }
        }

        private void Answer(byte jumpLevel, MlBlock block)
        {
            lock (Received)
            {
                Received.Add((jumpLevel, block.Command, block.MseId, block.Payload));
            }

            var unit = Units.FirstOrDefault(u => u.HostJumpLevel == jumpLevel && !u.Silent);
            if (unit == null)
            {
                return;
            }

            var payload = block.Payload;
            switch (block.Command)
            {
                case StatusRequest when payload.Length > 0 && (payload[0] == 1 || payload[0] == 2):
                    // The host acknowledges a registration; a Dsu then reports the units on its ports.
                    unit.Enrolled = true;
                    Send(unit, AckBlock(unit, StatusRequest));
                    if (unit.IsDsu)
                    {
                        foreach (var portUnit in Units.Where(u => !u.IsDsu && !u.Silent))
                        {
                            Send(portUnit, RecordBlock(portUnit));
                        }
                    }

                    break;
                case StatusRequest:
                    Send(unit, StatusBlock(unit));
                    break;
                case Action when payload.Length > 3 && payload[0] == 1 && payload[3] == 5:
                    // Registration request: report again, asking for an acknowledgement.
                    unit.Enrolled = false;
                    Send(unit, StatusBlock(unit));
                    break;
                case Action when payload.Length > 3:
                    if (payload[3] == 0)
                    {
                        unit.Streaming = false;
                    }
                    else if (payload[3] < 5)
                    {
                        unit.Streaming = true;
                    }

                    Send(unit, AckBlock(unit, Action));
                    break;
                case DsuStatus:
                    Send(unit, AckBlock(unit, DsuStatus));
                    if (payload.Length > 0 && payload[0] == 1)
                    {
                        _timestamp = Environment.TickCount;
                        foreach (var portUnit in Units.Where(u => !u.IsDsu && u.Enrolled && !u.Silent))
                        {
                            portUnit.UpdateCounter++;
                            Send(portUnit, RecordBlock(portUnit));
                        }
                    }

                    if (payload.Length > 1 && payload[1] == 1)
                    {
                        Send(unit, DsuStatusBlock(unit));
                    }

                    break;
                default:
                    Send(unit, AckBlock(unit, block.Command));
                    break;
            }
        }

        private async Task StreamAsync()
        {
            while (!_stop.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(DataIntervalMs, _stop.Token);
                }
                catch (Exception)
                {
                    return;
                }

                foreach (var unit in Units.Where(u => u.Streaming && !u.Silent && !u.IsDsu).ToList())
                {
                    var block = new MlBlock { Command = DataReply, MseId = unit.MseId, Channel = unit.Channel, Payload = DataRecord(unit, _sample++) };
                    Send(unit, block);
                }
            }
        }

        private MlBlock AckBlock(SimulatedUnit unit, byte command)
        {
            return new MlBlock { Command = Ack, MseId = unit.MseId, Channel = unit.Channel, Payload = new byte[] { command, 0 } };
        }

        /// <summary>
        /// Status: flags (bit 0 asks to be acknowledged until enrolled), mainboard, address,
        /// firmware at 5, programming at 12, serial at 14 and chip identity from 20.
        /// </summary>
        private MlBlock StatusBlock(SimulatedUnit unit)
        {
            var payload = new byte[31];
            payload[0] = (byte)(unit.Enrolled ? 0 : 1);
            payload[1] = unit.Mainboard;
            payload[2] = unit.Address;
            BitConverter.GetBytes(unit.Firmware).CopyTo(payload, 5);
            payload[12] = 1;
            BitConverter.GetBytes(unit.Serial).CopyTo(payload, 14);
            BitConverter.GetBytes(unit.Serial).CopyTo(payload, 20);
            payload[26] = unit.MseId;
            return new MlBlock { Command = StatusReply, MseId = unit.MseId, Channel = unit.Channel, Payload = payload };
        }

        /// <summary>Dsu status: battery in mV, flags at 13 (1 charging), timestamp at 14.</summary>
        private MlBlock DsuStatusBlock(SimulatedUnit unit)
        {
            var payload = new byte[18];
            BitConverter.GetBytes(unit.BatteryMillivolts).CopyTo(payload, 0);
            payload[13] = (byte)(unit.Charging ? 1 : 0);
            BitConverter.GetBytes(Environment.TickCount - _timestamp).CopyTo(payload, 14);
            return new MlBlock { Command = DsuStatusReply, MseId = unit.MseId, Channel = unit.Channel, Payload = payload };
        }

        /// <summary>Status record: battery in 1/100 V, temperature, status bytes, update counter, RF ok.</summary>
        private MlBlock RecordBlock(SimulatedUnit unit)
        {
            var payload = new byte[8];
            BitConverter.GetBytes((ushort)(unit.BatteryMillivolts / 10)).CopyTo(payload, 0);
            payload[2] = 25;
            payload[3] = 0x80;
            payload[6] = unit.UpdateCounter;
            payload[7] = 1;
            return new MlBlock { Command = UnitsStatusReply, MseId = unit.MseId, Channel = unit.Channel, Payload = payload };
        }

        private void Send(SimulatedUnit unit, MlBlock block)
        {
            Write(MlFrame.Build(unit.ReplyJumpLevel, unit.Address, _sequence++, block));
        }

        private void Write(byte[] frame)
        {
            lock (_writeLock)
            {
                try
                {
                    _stream?.Write(frame, 0, frame.Length);
                }
                catch (Exception)
                {
                }
            }
        }

        public void Dispose()
        {
            _stop.Cancel();
            _listener.Stop();
            _stream?.Dispose();
        }
    }
}
