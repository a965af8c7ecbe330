/*
 * Wraps a Win32 serial-port handle as a Stream through direct kernel32 calls. Callers set the
 * configuration properties first. Open then creates the handle and applies, in order, queue sizes,
 * the DCB line settings, a COMMCONFIG carrying the same DCB, and the timeouts. Read, Write, Length
 * and the purge methods use that handle until Close releases it. One static lock shared by every
 * instance guards reads, Length and purges, while _portState marks a read or write in progress so
 * CanRead and CanWrite report false during it. Seek, Position, SetLength and Flush throw
 * NotImplementedException.
 */
using System.Runtime.InteropServices;
using System.Threading;

namespace Privivia.ObdeRex.Domain.Entities.System.IO.Ports
{
    public class SerialPort : Stream
    {
        /// <summary>
        /// Static, so reads, Length queries and purges on different ports also wait for each other.
        /// </summary>
        private static readonly object Lock = new object();

        private uint _rxQueue;

        private uint _txQueue;

        private uint _comErrors;

        /// <summary>
        /// Open resets this flag and _rxException; CheckOpen sets it when a stored receive
        /// exception exists.
        /// </summary>
        private bool _rxExceptionReported;

        /// <summary>
        /// A copy of AutoReopen taken at Open and cleared by Close; CheckOpen tries to reopen only
        /// while it is set.
        /// </summary>
        private bool _auto;

        private bool _isOpen;

        private IntPtr _handle;

        private int _portNumber = 1;

        private PortState _portState;

        private Exception _rxException;

        private COMSTAT _comstat;

        /// <summary>
        /// SETDTR and CLRDTR match the function codes that SetDtr and ClrDtr pass to
        /// EscapeCommFunction.
        /// </summary>
        private const uint SETDTR = 5u;

        private const uint CLRDTR = 6u;

        private const uint FILE_ATTRIBUTE_NORMAL = 128u;

        private const uint OPEN_EXISTING = 3u;

        private const uint GENERIC_READ = 2147483648u;

        private const uint GENERIC_WRITE = 1073741824u;

        private const uint ERROR_ACCESS_DENIED = 5u;

        private const int INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// True only while Open has succeeded and GetHandleInformation still accepts the handle, so
        /// a handle that became invalid reads as closed.
        /// </summary>
        public bool IsOpen => _isOpen && CheckOpen();

        private string portName
        {
            get
            {
                // Ports up to 9 use the short "COMn:" form; higher numbers need the
                // device-namespace form, so port 12 opens as \\.\COM12.
                if (_portNumber <= 9)
                {
                    return "COM" + _portNumber + ":";
                }

                return "\\\\.\\COM" + _portNumber;
            }
        }

        public override bool CanRead => _portState == PortState.Idle;

        public override bool CanSeek => false;

        public override bool CanWrite => _portState == PortState.Idle;

        /// <summary>
        /// The number of bytes waiting in the driver's input queue, refreshed by ClearCommError
        /// under the lock; that call also moves pending line errors into _comErrors.
        /// </summary>
        public override long Length
        {
            get
            {
                lock (Lock)
                {
                    ClearCommError(_handle, out _comErrors, out _comstat);
                }

                return _comstat.cbInQue;
            }
        }

        public override long Position
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        /// <summary>
        /// The setter keeps the digits after the first three characters. "COM7" gives 7, a
        /// non-numeric tail sets the number to 0 through TryParse, and a value shorter than three
        /// characters makes Substring throw.
        /// </summary>
        public string PortName
        {
            get => "COM" + _portNumber;
            set => _ = int.TryParse(value.Substring(3, value.Length - 3), out _portNumber);
        }

        public int BaudRate { get; set; }

        public global::System.IO.Ports.Parity Parity { get; set; }

        public int DataBits { get; set; }

        public bool TxFlowCts { get; set; }

        public bool TxFlowDsr { get; set; }

        public HsOutput UseDtr { get; set; }

        public bool RxGateDsr { get; set; }

        public bool TxWhenRxXoff { get; set; }

        public bool TxFlowX { get; set; }

        public bool RxFlowX { get; set; }

        public HsOutput UseRts { get; set; }

        public StopBits StopBits { get; set; }

        public int RxHighWater { get; set; }

        public int RxLowWater { get; set; }

        public ASCII XonChar { get; set; }

        public ASCII XoffChar { get; set; }

        /// <summary>
        /// Gives the same input-queue count as Length but without taking the lock, and returns 0
        /// when ClearCommError fails.
        /// </summary>
        public uint BufferSize
        {
            get
            {
                if (ClearCommError(_handle, out var _, out var cs))
                {
                    return cs.cbInQue;
                }

                return 0u;
            }
        }

        /// <summary>
        /// The getter asks the driver for its current receive queue size and returns 0 on failure.
        /// The setter only records the size that SetupComm requests at the next Open.
        /// </summary>
        public uint RxQueue
        {
            get
            {
                var cp = default(COMMPROP);
                if (!GetCommProperties(_handle, ref cp))
                {
                    return 0u;
                }

                return (uint)cp.dwCurrentRxQueue;
            }
            set => _rxQueue = value;
        }

        /// <summary>
        /// Uses the same getter/setter split as RxQueue, for the transmit queue.
        /// </summary>
        public uint TxQueue
        {
            get
            {
                var cp = default(COMMPROP);
                if (!GetCommProperties(_handle, ref cp))
                {
                    return 0u;
                }

                return (uint)cp.dwCurrentTxQueue;
            }
            set => _txQueue = value;
        }

        public int SendTimeoutMultiplier { get; set; }

        public int SendTimeoutConstant { get; set; }

        public bool CheckAllSends { get; set; }

        public bool AutoReopen { get; set; }

        /// <summary>
        /// Milliseconds that Open uses as both the inter-byte and the total read timeout, which
        /// bounds how long Read waits.
        /// </summary>
        public int ReceiveInterval { get; set; }

        public int ReceiveTreshold { get; set; }

        [DllImport("KERNEL32", SetLastError = true)]
        private static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("KERNEL32", SetLastError = true)]
        internal static extern bool ReadFile(IntPtr hFile, [Out] byte[] lpBuffer, uint nNumberOfBytesToRead, out uint nNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("KERNEL32", SetLastError = true)]
        internal static extern bool WriteFile(IntPtr fFile, byte[] lpBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("KERNEL32")]
        internal static extern bool EscapeCommFunction(IntPtr hFile, uint dwFunc);

        [DllImport("KERNEL32")]
        internal static extern bool SetupComm(IntPtr hFile, uint dwInQueue, uint dwOutQueue);

        [DllImport("KERNEL32")]
        internal static extern bool GetCommConfig(IntPtr hCommDev, out COMMCONFIG lpCC, ref uint lpdwSize);

        [DllImport("KERNEL32")]
        internal static extern bool SetCommConfig(IntPtr hCommDev, [In] ref COMMCONFIG lpCC, uint dwSize);

        [DllImport("KERNEL32")]
        internal static extern bool GetCommState(IntPtr hFile, [In][Out] ref DCB lpDCB);

        [DllImport("KERNEL32")]
        internal static extern bool SetCommState(IntPtr hFile, [In] ref DCB lpDCB);

        [DllImport("KERNEL32")]
        internal static extern bool SetCommTimeouts(IntPtr hFile, [In] ref COMMTIMEOUTS lpCommTimeouts);

        [DllImport("KERNEL32")]
        internal static extern bool CancelIo(IntPtr hFile);

        [DllImport("KERNEL32")]
        internal static extern bool CloseHandle(IntPtr hObject);

        [DllImport("KERNEL32")]
        internal static extern bool GetHandleInformation(IntPtr hObject, out uint lpdwFlags);

        [DllImport("KERNEL32")]
        internal static extern bool ClearCommError(IntPtr hFile, out uint lpErrors, out COMSTAT cs);

        [DllImport("KERNEL32", SetLastError = true)]
        internal static extern bool PurgeComm(IntPtr hFile, uint dwFlags);

        [DllImport("KERNEL32")]
        internal static extern bool GetCommProperties(IntPtr hFile, ref COMMPROP lpCommProp);

        /// <summary>
        /// Defaults are COM1 at 230400 baud, 8 data bits, one stop bit, DC1/DC3 flow characters,
        /// RxHighWater 2048 and RxLowWater 512, and a 10 ms read timeout. Parity, queue sizes and
        /// write timeouts keep their zero defaults.
        /// </summary>
        public SerialPort()
        {
            PortName = "COM1";
            BaudRate = 230400;
            UseDtr = HsOutput.None;
            TxWhenRxXoff = true;
            DataBits = 8;
            StopBits = Ports.StopBits.One;
            RxHighWater = 2048;
            RxLowWater = 512;
            XonChar = ASCII.DC1;
            XoffChar = ASCII.DC3;
            CheckAllSends = true;
            ReceiveInterval = 10;
            ReceiveTreshold = 500;
        }

        /// <summary>
        /// Returns false without throwing when already open, or when CreateFile fails with
        /// ERROR_ACCESS_DENIED; any other CreateFile failure throws IOException with the Win32
        /// code. After that, each failed configuration call throws only if GetLastWin32Error is
        /// nonzero.
        /// </summary>
        public unsafe bool Open()
        {
            DCB lpDCB = default(DCB);
            COMMTIMEOUTS lpCommTimeouts = default(COMMTIMEOUTS);
            COMMCONFIG lpCC = default(COMMCONFIG);
            if (_isOpen)
            {
                return false;
            }

            // Share mode 0 asks for exclusive access. 3u and 128u equal OPEN_EXISTING and
            // FILE_ATTRIBUTE_NORMAL, so a port that does not exist fails here instead of being
            // created.
            _handle = CreateFile(portName, GENERIC_READ | GENERIC_WRITE, 0u, IntPtr.Zero, 3u, 128u, IntPtr.Zero);
            if (_handle == new IntPtr(-1))
            {
                var lastWin32Error = Marshal.GetLastWin32Error();
                if (lastWin32Error == 5L)
                {
                    return false;
                }

                throw new IOException("Port Open Failure " + lastWin32Error);
            }

            _isOpen = true;
            // Queue sizes come from the RxQueue and TxQueue setters and are zero unless set.
            if (!SetupComm(_handle, _rxQueue, _txQueue))
            {
                throw new IOException("Bad queue settings");
            }

            // Parity checking is enabled in the packed flags whenever Parity is anything other
            // than None; the same DCB then carries the baud rate, framing and XON/XOFF settings.
            lpDCB.Init(Parity != global::System.IO.Ports.Parity.None, TxFlowCts, TxFlowDsr, (int)UseDtr, RxGateDsr, TxWhenRxXoff, TxFlowX, RxFlowX, (int)UseRts);
            lpDCB.BaudRate = BaudRate;
            lpDCB.ByteSize = (byte)DataBits;
            lpDCB.Parity = (byte)Parity;
            lpDCB.StopBits = (byte)StopBits;
            lpDCB.XoffChar = (byte)XoffChar;
            lpDCB.XonChar = (byte)XonChar;
            // RxHighWater goes into XoffLim and RxLowWater into XonLim, both narrowed to short.
            lpDCB.XoffLim = (short)RxHighWater;
            lpDCB.XonLim = (short)RxLowWater;
            if (!SetCommState(_handle, ref lpDCB))
            {
                var lastWin32Error2 = Marshal.GetLastWin32Error();
                if (lastWin32Error2 != 0)
                {
                    throw new IOException("Bad com settings", lastWin32Error2);
                }
            }

            // sizeof on this struct is why Open is unsafe; embedding the same DCB makes the config
            // call apply the same line settings.
            lpCC.dwSize = (uint)sizeof(COMMCONFIG);
            lpCC.dwProviderSubType = 1u;
            lpCC.wVersion = 1;
            lpCC.dcb = lpDCB;
            if (!SetCommConfig(_handle, ref lpCC, (uint)sizeof(COMMCONFIG)))
            {
                var lastWin32Error3 = Marshal.GetLastWin32Error();
                if (lastWin32Error3 != 0)
                {
                    throw new IOException("Bad config settings", lastWin32Error3);
                }
            }

            // ReadTotalTimeoutMultiplier stays 0, so the total read timeout is just
            // ReceiveInterval; with the default of 10, a read returns within about 10 ms with
            // whatever bytes arrived.
            lpCommTimeouts.ReadIntervalTimeout = ReceiveInterval;
            lpCommTimeouts.ReadTotalTimeoutConstant = ReceiveInterval;
            lpCommTimeouts.WriteTotalTimeoutConstant = SendTimeoutConstant;
            lpCommTimeouts.WriteTotalTimeoutMultiplier = SendTimeoutMultiplier;
            if (!SetCommTimeouts(_handle, ref lpCommTimeouts))
            {
                var lastWin32Error4 = Marshal.GetLastWin32Error();
                if (lastWin32Error4 != 0)
                {
                    throw new IOException("Bad timeout settings", lastWin32Error4);
                }
            }

            _rxExceptionReported = false;
            _rxException = null;
            // AutoReopen is captured here, so changing it while the port is open has no effect
            // until the next Open.
            _auto = AutoReopen;
            // DTR is raised only for HsOutput.Online, and Close lowers it again under the same
            // condition.
            if (UseDtr == HsOutput.Online)
            {
                SetDtr();
            }

            return _isOpen;
        }

        public void DiscardInBuffer()
        {
            lock (Lock)
            {
                // Error code 6 from PurgeComm is ignored here, whereas DiscardOutBuffer throws on
                // any failure.
                if (!PurgeComm(_handle, 10u))
                {
                    if (Marshal.GetLastWin32Error() != 6)
                    {
                        throw new IOException("Cannot discard incoming buffer, error " + Marshal.GetLastWin32Error());
                    }
                }
            }
        }

        public void DiscardOutBuffer()
        {
            lock (Lock)
            {
                if (!PurgeComm(_handle, 5u))
                {
                    throw new IOException("Cannot discard outgoing buffer, error " + Marshal.GetLastWin32Error());
                }
            }
        }

        public override void Flush()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Data always lands at the start of buffer, because a positive offset throws
        /// NotImplementedException. A zero count or a closed port returns 0 without touching the
        /// handle.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer", "ArgumentNull_Buffer");
            }

            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset", "ArgumentOutOfRange_NeedNonNegNumRequired");
            }

            if (offset > 0)
            {
                throw new NotImplementedException();
            }

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count", "ArgumentOutOfRange_NeedNonNegNumRequired");
            }

            if (buffer.Length - offset < count)
            {
                throw new ArgumentException("Argument_InvalidOffLen");
            }

            var num = 0;
            if (count == 0)
            {
                return 0;
            }

            if (!IsOpen)
            {
                return 0;
            }

            lock (Lock)
            {
                // _portState stays Reading for the duration and is reset in finally, so CanRead
                // and CanWrite return true again even when ReadFile fails.
                _portState = PortState.Reading;
                try
                {
                    if (!ReadFile(_handle, buffer, (uint)count, out var nNumberOfBytesRead, IntPtr.Zero))
                    {
                        throw new IOException("Error while reading from serial port: " + Marshal.GetLastWin32Error());
                    }

                    // The count can be smaller than requested, down to 0, when the read timeout
                    // expires first.
                    num = (int)nNumberOfBytesRead;
                }
                finally
                {
                    _portState = PortState.Idle;
                }
            }

            return num;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Does nothing when not open. Otherwise it lowers DTR if Open raised it, stops
        /// auto-reopen, cancels pending I/O and closes the handle before clearing _isOpen.
        /// </summary>
        public override void Close()
        {
            if (_isOpen)
            {
                if (UseDtr == HsOutput.Online)
                {
                    ClrDtr();
                }

                _auto = false;
                _rxException = null;
                CancelIo(_handle);
                CloseHandle(_handle);
                _isOpen = false;
            }
        }

        /// <summary>
        /// Unlike Read, this runs without the lock; it sets _portState to Writing, then
        /// ClearCommError refreshes _comstat and _comErrors.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            _portState = PortState.Writing;
            ClearCommError(_handle, out _comErrors, out _comstat);
            // If the port's name is no longer listed by the system, the write is dropped silently
            // and the method returns.
            if (!GetPortNames().Contains(PortName))
            {
                _portState = PortState.Idle;
                return;
            }

            // A nonzero offset copies count bytes from that offset into a new array; with offset 0
            // the whole buffer is passed and WriteFile sends its first count bytes.
            var num = WriteFile(_handle, offset == 0 ? buffer : buffer.AsSpan(offset, count).ToArray(), (uint)count, out var lpNumberOfBytesWritten, IntPtr.Zero);
            // Every write waits 20 ms after WriteFile returns, whether or not it succeeded.
            Thread.Sleep(20);
            if (!num)
            {
                var lastWin32Error = Marshal.GetLastWin32Error();
                throw new IOException("Error while writing to serial port (ERROR_FILE_NOT_FOUND)", lastWin32Error);
            }

            // A partial write, for example 3 of 8 bytes, throws with both counts in the message.
            if ((int)lpNumberOfBytesWritten != count)
            {
                throw new IOException("Could only write " + lpNumberOfBytesWritten + " of " + count + " bytes");
            }

            _portState = PortState.Idle;
        }

        public static string[] GetPortNames()
        {
            // Delegates to System.IO.Ports for the port names known to the system; Write compares
            // PortName against this list.
            return global::System.IO.Ports.SerialPort.GetPortNames();
        }

        public void SetDtr()
        {
            // Uses the SETDTR code; a failure throws only when a nonzero Win32 error is available.
            if (!EscapeCommFunction(_handle, 5u))
            {
                var lastWin32Error = Marshal.GetLastWin32Error();
                if (lastWin32Error != 0)
                {
                    throw new IOException("Error while clearing DTR (" + lastWin32Error + ")", lastWin32Error);
                }
            }
        }

        public void ClrDtr()
        {
            // Uses the CLRDTR code, with the same error handling as SetDtr.
            if (!EscapeCommFunction(_handle, 6u))
            {
                var lastWin32Error = Marshal.GetLastWin32Error();
                if (lastWin32Error != 0)
                {
                    throw new IOException("Error while clearing DTR (" + lastWin32Error + ")", lastWin32Error);
                }
            }
        }

        /// <summary>
        /// If the port is open, reports whether GetHandleInformation still accepts the handle. If
        /// it is not open, attempts Open when auto-reopen was enabled. Also marks a stored receive
        /// exception as reported.
        /// </summary>
        private bool CheckOpen()
        {
            if (_rxException != null && !_rxExceptionReported)
            {
                _rxExceptionReported = true;
            }

            if (_isOpen)
            {
                if (!GetHandleInformation(_handle, out _))
                {
                    return false;
                }

                return true;
            }

            if (_auto && Open())
            {
                return true;
            }

            return false;
        }

        internal struct DCB
        {
            internal int DCBlength;

            internal int BaudRate;

            internal int PackedValues;

            internal short wReserved;

            internal short XonLim;

            internal short XoffLim;

            internal byte ByteSize;

            internal byte Parity;

            internal byte StopBits;

            internal byte XonChar;

            internal byte XoffChar;

            internal byte ErrorChar;

            internal byte EofChar;

            internal byte EvtChar;

            internal short wReserved1;

            /// <summary>
            /// Builds PackedValues from a fixed base, then sets one bit per boolean option (parity
            /// 2, CTS 4, DSR out 8, DSR in 64, continue-on-XOFF 128, XON/XOFF out 256 and in 512),
            /// plus two-bit fields for DTR at bit 4 and RTS at bit 12. For dtr = 1 and rts = 2, the
            /// fields add 1 &lt;&lt; 4 = 16 and 2 &lt;&lt; 12 = 8192.
            /// </summary>
            internal void Init(bool parity, bool outCTS, bool outDSR, int dtr, bool inDSR, bool txc, bool xOut, bool xIn, int rts)
            {
                // 28 is the byte size of this struct's fields: three ints (12), three shorts (6),
                // eight bytes (8) and a final short (2).
                DCBlength = 28;
                PackedValues = 32769;
                if (parity)
                {
                    PackedValues |= 2;
                }

                if (outCTS)
                {
                    PackedValues |= 4;
                }

                if (outDSR)
                {
                    PackedValues |= 8;
                }

                PackedValues |= (dtr & 3) << 4;
                if (inDSR)
                {
                    PackedValues |= 64;
                }

                if (txc)
                {
                    PackedValues |= 128;
                }

                if (xOut)
                {
                    PackedValues |= 256;
                }

                if (xIn)
                {
                    PackedValues |= 512;
                }

                PackedValues |= (rts & 3) << 12;
            }
        }

        /// <summary>
        /// Follows the Win32 COMMCONFIG layout with the DCB embedded; Open fills the size, version,
        /// provider subtype and dcb and leaves the provider fields zero.
        /// </summary>
        internal struct COMMCONFIG
        {
            internal uint dwSize;

            internal ushort wVersion;

            internal ushort wReserved;

            internal DCB dcb;

            internal uint dwProviderSubType;

            internal uint dwProviderOffsert;

            internal uint dwProviderSize;

            internal byte wcProviderData;
        }

        /// <summary>
        /// RxQueue and TxQueue read this back through GetCommProperties, which fills in the current
        /// queue sizes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct COMMPROP
        {
            internal short wPacketLength;

            internal short wPacketVersion;

            internal int dwServiceMask;

            internal int dwReserved1;

            internal int dwMaxTxQueue;

            internal int dwMaxRxQueue;

            internal int dwMaxBaud;

            internal int dwProvSubType;

            internal int dwProvCapabilities;

            internal int dwSettableParams;

            internal int dwSettableBaud;

            internal short wSettableData;

            internal short wSettableStopParity;

            internal int dwCurrentTxQueue;

            internal int dwCurrentRxQueue;

            internal int dwProvSpec1;

            internal int dwProvSpec2;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1)]
            internal string wcProvChar;
        }

        /// <summary>
        /// Open sets only the read interval, the read total constant and both write fields;
        /// ReadTotalTimeoutMultiplier stays zero.
        /// </summary>
        internal struct COMMTIMEOUTS
        {
            internal int ReadIntervalTimeout;

            internal int ReadTotalTimeoutMultiplier;

            internal int ReadTotalTimeoutConstant;

            internal int WriteTotalTimeoutMultiplier;

            internal int WriteTotalTimeoutConstant;
        }

        /// <summary>
        /// Filled by ClearCommError; cbInQue feeds Length and BufferSize, and the constants are
        /// masks for Flags.
        /// </summary>
        internal struct COMSTAT
        {
            internal const uint fCtsHold = 1u;

            internal const uint fDsrHold = 2u;

            internal const uint fRlsdHold = 4u;

            internal const uint fXoffHold = 8u;

            internal const uint fXoffSent = 16u;

            internal const uint fEof = 32u;

            internal const uint fTxim = 64u;

            internal uint Flags;

            internal uint cbInQue;

            internal uint cbOutQue;
        }
    }
}
