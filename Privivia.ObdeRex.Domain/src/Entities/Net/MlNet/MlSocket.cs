/*
 * Turns a raw byte stream from the muscle-testing hardware into verified packets and routes their
 * command blocks to units, and frames outgoing packets with CRC8 checksums. Read appends incoming
 * bytes to this socket's queue. ParseBytes then syncs on a start-of-header byte, checks the
 * header CRC, the length, the end byte and the data CRC, and
 * hands each packet to one of two ParseBlocks overloads. Live blocks go to the unit keyed by
 * address, jump level, MseId and channel; unknown senders are asked to register or are enrolled
 * from their UnitType row. Bytes from a FileStream are grouped into treatments instead, and
 * TransferTrainingData replays them into the data unit, paced by flags that Handle sets from
 * event-aggregator messages.
 */
namespace Privivia.ObdeRex.Domain.Entities.Net.MlNet
{
    #region Using Directives

    using global::System;
    using global::System.Collections.Concurrent;
    using global::System.Collections.Generic;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Net;
    using global::System.Net.Sockets;
    using global::System.Reflection;
    using global::System.Runtime.CompilerServices;
    using global::System.Text;
    using global::System.Threading;
    using global::System.Threading.Tasks;

    using Caliburn.Micro;

    using Castle.Core.Logging;

    using Privivia.ObdeRex.Domain.Entities.Common;
    using Privivia.ObdeRex.Domain.Entities.Enums;
    using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
    using Privivia.ObdeRex.Domain.Entities.Interception;
    using Privivia.ObdeRex.Domain.Entities.Messages;
    using Privivia.ObdeRex.Domain.Entities.Units;
    using Privivia.ObdeRex.Domain.Interfaces.Messages;
    using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
    using Privivia.ObdeRex.Domain.Interfaces.Repository;
    using Privivia.ObdeRex.Domain.Interfaces.Units;

    using Constants = SocketConstants;
    using DataConverter = SocketConstants;

    using Timer = global::System.Timers.Timer;

    #endregion

    /// <summary>
    ///   Command socket that will interpret the electric stream
    ///   from the obderex and convert it to data packages.
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1502:ElementMustNotBeOverlyComplex", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1500:BracesForMultiLineStatementsMustNotShareLine", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MLSOCKET ----> Units collection cleared", Justification = "Writes to log file. Reviewed. Suppression is OK here.")]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1300:ElementMustBeginWithUpperCaseLetter", MessageId = "Method", Justification = "Reviewed. Suppression is OK here.")]
    [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "MLSOCKET ----> Sync timeout started ", Justification = "Writes to log file. Reviewed. Suppression is OK here.")]
    [Serializable]
    [Obfuscation(Feature = "preserve-name-binding")]
    public class MlSocket : IMlSocket, IHandle<MessageForMlSocket>
    {
        #region Events

        /// <summary>
        ///   Fires when an exception is thrown during communication.
        /// </summary>
        [field: NonSerialized]
        public event ExceptionEventHandler ExceptionThrown;

        /// <summary>
        /// Fires when a unit is connected
        /// </summary>
        [field: NonSerialized]
        public event UnitConnectedEventHandler UnitConnected;

        #endregion

        #region public non-static fields

        #region Properties

        /// <summary>
        ///   The IP end point where the service for the command socket is located.
        /// </summary>
        public IPEndPoint IPEndPoint { get; set; }

        /// <summary>
        ///   Gets the units that are connected.
        /// </summary>
        public ConcurrentDictionary<uint, IUnit> Units { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether outgoing bytes to the mainboards
        /// should be written to the log file.
        /// </summary>
        public bool LogOutgoingPackets { get; set; }

        /// <summary>
        /// Gets the port name for the communication, blank if no communicator
        /// </summary>
        public string Port
        {
            get
            {
                // An empty string, never null, signals that no communicator was given.
                return Communicator != null ? Convert.ToString(Communicator.Port) : String.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the Communicator
        /// </summary>
        private ICommunicator Communicator { get; set; }

        /// <summary>
        /// Gets the data unit.
        /// </summary>
        /// <value>The data unit.</value>
        public IUnit DataUnit
        {
            get
            {
                // Stays null until SetDataUnit runs, and TransferTrainingData skips every replayed
                // block while it is null.
                return this._dataUnit;
            }
        }

        /// <summary>
        /// Gets Or sets the start log queue status.
        /// </summary>
        public bool StartLogQueueStatus { get; set; }

        /// <summary>
        /// Gets a value indicating whether every unit is synced.
        /// </summary>
        public bool AllSynced => this.CheckSync(this.Units.Values);

        /// <summary>
        /// Gets the time the last packet was parsed.
        /// </summary>
        public DateTime LastDataParsingTime { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="MlSocket" /> class.
        /// </summary>
        public MlSocket(ICommunicator communicator, bool additional = false)
            : this(new IPEndPoint(Dns.GetHostEntry("localhost").AddressList[0], 6320), communicator, additional)
        {
            // This runs after the two-argument constructor has finished. Only sockets built
            // through this overload subscribe to the event aggregator and get the sync-timeout
            // handler; the other constructor leaves both unwired.
            this._eventAggregator.SubscribeOnPublishedThread(this);
            this._readingCounter = 0;
            // The timer fires once, 15000 ms after it is started, because AutoReset is false. It
            // clears every unit only if SyncTimerReseted armed the flag and SystemSysncedHandler
            // has not disarmed it since.
            this._syncTimeoutTimer.Elapsed += (sender, args) =>
                {
                    if (!this._canClearUnitsCollection)
                    {
                        return;
                    }

                    IoC.Get<LoggingInterceptor>().Logger.InfoFormat("MLSOCKET ----> Units collection cleared");
                    this.Units.Clear();
                };
        }

        /// <summary>
        /// The _event aggregator.
        /// </summary>
        [field: NonSerialized]
        private readonly IEventAggregator _eventAggregator = IoC.Get<IEventAggregator>();

        /// <summary>
        /// The _sync timeout timer.
        /// </summary>
        [field: NonSerialized]
        private Timer _syncTimeoutTimer = new Timer(15000) { AutoReset = false };

        /// <summary>
        /// The _enroll enabled.
        /// </summary>
        private bool _enrollEnabled = true;

        /// <summary>
        ///   Initializes a new instance of the <see cref="MlSocket" /> class.
        /// </summary>
        /// <param name="ipEndPoint"> The IP end point where the service for the command socket is located. </param>
        public MlSocket(IPEndPoint ipEndPoint, ICommunicator communicator, bool additional)
        {
            // The two-argument constructor sets only these three members. The one-argument
            // overload passes the first address DNS returns for "localhost" with port 6320.
            this.Units = new ConcurrentDictionary<uint, IUnit>();
            this.IPEndPoint = ipEndPoint;
            this.Communicator = communicator;
            this._additional = additional;
        }

        #endregion
        #endregion

        #region public methods
        /// <summary>
        /// The close.
        /// </summary>
        public void Close()
        {
            // Stops the communicator before clearing units. The byte queue and parser state are
            // left as they are.
            this.Communicator.Stop();
            this.Units.Clear();

            // After unsubscribing, no more MessageForMlSocket messages arrive, so the enrolment
            // and transfer flags set through Handle stop changing.
            this._eventAggregator.Unsubscribe(this);
        }

        /// <summary>
        /// The set data unit.
        /// </summary>
        /// <param name="unit">
        /// The new data unit
        /// </param>
        /// <param name="mseId">
        /// The unit type mse id.
        /// </param>
        public void SetDataUnit(IUnit unit, byte mseId)
        {
            // Looks up the UnitType row whose MseId equals mseId, assigns it to the unit, stores
            // the unit as the data unit and saves it through ActiveRecord. TransferTrainingData
            // later compares the first byte of each replayed block with this type's MseId.
            var unitType = IoC.Get<IAppDataManager>().GetUnitType(mseId, unit.UnitType?.MainboardId ?? 0);
            unit.UnitType = unitType;

            this._dataUnit = unit;
            IoC.Get<IAppDataManager>().Persist(unit);
        }
        #endregion

        #region Handle
        /// <summary>
        /// Handles a message
        /// </summary>
        /// <param name="message">The message to process</param>
        public Task HandleAsync(MessageForMlSocket message, CancellationToken cancellationToken)
        {
            // UpdateEnrollments expects Parameters to be an object array whose first item is a
            // bool; any other shape throws an InvalidCastException here. TreatmentTransferStart
            // and TreatmentTransferReset set and clear the flag that TransferTrainingData polls
            // between treatments. Other actions are ignored.
            switch (message.Action)
            {
                case MessageActions.EnrollAbility:
                    var enabled = (bool)message.Parameters[0];
                    this._enrollEnabled = enabled;
                    break;
                case MessageActions.ClearQueue:
                    this.ClearQueue();
                    break;
                case MessageActions.TreatmentTransferStart:
                    this._startTransfer = true;
                    break;
                case MessageActions.TreatmentTransferReset:
                    this._startTransfer = false;
                    break;
            }

            return Task.CompletedTask;
        }
        #endregion

        #region public methods

        /// <summary>
        /// The enable enroll.
        /// </summary>
        public void EnableEnroll()
        {
            // The enrolment flag gates both the registration requests sent for unknown units and
            // the Enrol call in ParseBlocks.
            this._enrollEnabled = true;
        }

        /// <summary>
        /// The disable enroll.
        /// </summary>
        public void DisableEnroll()
        {
            // While enrolment is disabled, blocks from unknown units are dropped, but units
            // already in Units still interpret theirs.
            this._enrollEnabled = false;
        }

        /// <summary>
        /// The Sync timer reset.
        /// </summary>
        public void SyncTimerReseted()
        {
            // The countdown starts only when the timer is idle, so repeated calls during one
            // countdown neither restart it nor extend it.
            if (!this._syncTimeoutTimer.Enabled)
            {
                IoC.Get<LoggingInterceptor>().Logger.InfoFormat("MLSOCKET ----> Sync timeout started ");
                this._syncTimeoutTimer.Stop();
                this._syncTimeoutTimer.Start();

                // Once armed, an expiry clears Units unless SystemSysncedHandler runs first.
                this._canClearUnitsCollection = true;
            }
        }

        // Disarms the pending clear without stopping the timer; the timer still elapses, but its
        // handler returns early.
        public void SystemSysncedHandler()
        {
            this._canClearUnitsCollection = false;
            IoC.Get<LoggingInterceptor>().Logger.InfoFormat("MLSOCKET ----> Sync timeout timer deactivated");
        }

        /// <summary>
        /// The enroll request.
        /// </summary>
        /// <param name="address">
        /// The address.
        /// </param>
        /// <param name="jumpLevel">
        /// The jump level.
        /// </param>
        /// <param name="port">
        ///  The port.
        /// </param>
        public void EnrollRequest(byte address, byte jumpLevel, byte port)
        {
            // Builds the same registration request that ParseBlocks sends for unknown units: a
            // BlockMLCF block for MseId 253 with an 11-byte setup payload. Write frames it as 5
            // block bytes plus 11 payload bytes, so the length field is 24 and 26 bytes go out.
            var registrationParameters = new byte[] { Constants.CommandSetup, 0, 0, Constants.CommandBlockUnitType, 0, 0, 0, 0, 0, 0, 0 };
            // jumpLevel and port are combined by addition, so they must occupy separate bit ranges
            // of the byte; the cast wraps any sum above 255.
            var packet = new DataPacket { Address = address, JumpLevel = (byte)(jumpLevel + port) };

            var data = new DataBlock((int)Command.SetRecording) { Data = registrationParameters, MseId = Shared.Constants.MSE_BASIC };

            packet.DataBlocks.Add(data);

            this.Write(packet);
        }
        /// <summary>
        /// True when every unit but the bootloaders is synced.
        /// </summary>
        public bool CheckSync(IEnumerable<IUnit> unitCollection)
        {
            return unitCollection.Where(u => !u.IsBootloader).All(u => u.IsSynced);
        }

        /// <summary>
        /// Asks the unit at the given place to register.
        /// </summary>
        public void UpdateEnrollTable((bool enroll, byte jumpLevel, byte port, byte lastAddress) unitData)
        {
            if (unitData.enroll)
            {
                this.EnrollRequest(unitData.lastAddress, unitData.jumpLevel, unitData.port);
            }
        }

        /// <summary>
        /// Drops the unparsed bytes and the units of a stopped link.
        /// </summary>
        public void ResetList()
        {
            this.ClearQueue();
            this.Units.Clear();
        }

        /// <summary>
        /// The unit acknowledged its registration.
        /// </summary>
        public void FinishRegistration(IUnit unit)
        {
            unit.ChangeEnrollTimerAction(EnrollTimerAction.Stop);
            ((Unit)unit).EnrollAccepted = true;
        }

        /// <summary>
        /// The unit did not acknowledge its registration in time: it is dropped.
        /// </summary>
        public void TerminateRegistration(IUnit unit)
        {
            if (!((Unit)unit).EnrollAccepted)
            {
                this.Units.TryRemove(unit.Key, out var _);
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// When data is received from a unit
        /// </summary>
        /// <param name="stream">
        /// The stream.
        /// </param>
        public void Read(Stream stream)
        {
            // The flag is checked outside the lock, so a call that arrives while another call is
            // still reading or parsing returns at once without reading.
            if (this._reading) // Do Not Queue the Same Item more than once
            {
                return;
            }

            // Any FileStream switches the socket into import mode. Nothing in this class clears
            // _dataImport again, so later calls also take the import path.
            if (stream is FileStream)
            {
                this._dataImport = true;
            }

            // ReadLock serializes the reads of this socket, which land in its byte queue.
            lock (ReadLock)
            {
                this._reading = true;
                try
                {
                    if (!this._dataImport)
                    {
                        // Each pass sizes a buffer to the stream's current Length, reads into it
                        // and appends the bytes read to the queue. The loop ends once Length
                        // reports zero, and a zero-byte read appends nothing before looping again.
                        long count = stream.Length;
                        while (count > 0)
                        {
                            var buffer = new byte[count];

                            int readCount = stream.Read(buffer, 0, (int)count);
                            count = stream.Length;
                            if (readCount == 0)
                            {
                                continue;
                            }

                            // Logging the reading counter
                            if (this.StartLogQueueStatus)
                            {
                                IoC.Get<ILogger>().InfoFormat("----------> Reading counter {0}", this._readingCounter);
                            }

                            Queue.AddRange(buffer.Take(readCount));
                            this._readingCounter++;
                        }
                    }
                    else
                    {
                        // Reads the file until the requested byte count is consumed or Read
                        // returns 0 at end of stream, appending the bytes read to the shared queue.
                        int numBytesToRead = (int)stream.Length;

                        int numBytesRead = 0;
                        var readBuffer = new byte[numBytesToRead];
                        while (numBytesToRead > 0)
                        {
                            int i = stream.Read(readBuffer, numBytesRead, numBytesToRead);

                            Queue.AddRange(readBuffer.Skip(numBytesRead).Take(i));

                            // Reach end of file?
                            if (i == 0) //// 0 is EOS
                            {
                                break;
                            }

                            numBytesRead += i;
                            numBytesToRead -= i;
                        }
                    }

                    // Import parsing runs on a pool task so a large file does not hold up the
                    // caller, while serial data is parsed synchronously under ReadLock after each
                    // read. The task takes ReadLock too, so no read or clear changes the queue
                    // under it. The _parsing flag keeps a second ParseBytes call from running
                    // while the task works.
                    if (this._dataImport)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            lock (ReadLock)
                            {
                                this.ParseBytes();
                            }
                        });
                    }
                    else
                    {                        
                        // Logging that the queue is parsed although it is empty
                        if (Queue.Count == 0 && this.StartLogQueueStatus)
                        {
                            IoC.Get<ILogger>().InfoFormat("----------> Reading > Parsing anyway");
                        }

                        this.ParseBytes(); // Parse the complete stream after each read
                    }
                }
                finally
                {
                    // Cleared in finally so that an exception from the stream or the parser cannot
                    // leave later reads rejected.
                    this._reading = false;
                }
            }
        }

        /// <summary>
        /// Reads the bytes waiting in a network stream, one at a time as the communicators do.
        /// </summary>
        public void Read(NetworkStream stream)
        {
            var bytes = new List<byte>();
            while (stream.DataAvailable)
            {
                bytes.Add((byte)stream.ReadByte());
            }

            this.Read(bytes.ToArray());
        }

        /// <summary>
        /// Reads the bytes the communicator has put into its hub buffer.
        /// </summary>
        public void Read(bool fromHub)
        {
            // A read in progress makes the timer's next call return before the hub is drained,
            // so no drained byte is dropped.
            if (fromHub && !this._reading)
            {
                this.Read(GlobalDataExchangeHub.ReadAllData(this.Communicator.DataBufferId) ?? Array.Empty<byte>());
            }
        }

        /// <summary>
        /// Appends bytes already read to the queue and parses it, like a read of the stream.
        /// </summary>
        private void Read(byte[] bytes)
        {
            lock (ReadLock)
            {
                this._reading = true;
                try
                {
                    Queue.AddRange(bytes);
                    this._readingCounter++;
                    this.ParseBytes();
                }
                finally
                {
                    this._reading = false;
                }
            }
        }

        /// <summary>
        /// Writes a packet to the obderex system
        /// </summary>
        /// <param name="dataPacket">
        /// The data packet.
        /// </param>
        public void Write(IDataPacket dataPacket)
        {
            // The header bytes before the CRC are start-of-header, source address, jump level and
            // destination address, followed by a two-byte length.
            var bufferHeaderLvl = new byte[6];
            bufferHeaderLvl[0] = Constants.StartOfHeader;
            bufferHeaderLvl[1] = Constants.HeaderSourceAddress;
            bufferHeaderLvl[2] = dataPacket.JumpLevel;
            bufferHeaderLvl[3] = dataPacket.Address;

            byte[] data;

            var list = new List<byte>();
            foreach (var dataBlock in dataPacket.DataBlocks)
            {
                // Each block is command, two-byte length, MseId, channel, then the payload. The
                // length counts the payload plus the MseId and channel bytes, matching how
                // ParseBlocks copies dataLength bytes starting at the MseId. Example: an 11-byte
                // payload gives a 16-byte block whose length field is 13.
                data = BitConverter.GetBytes((short)(dataBlock.Data.Length + 2));
                var dataBlockLvl = new byte[dataBlock.Data.Length + 5];
                dataBlockLvl[0] = (byte)dataBlock.Command;
                dataBlockLvl[3] = dataBlock.MseId;
                dataBlockLvl[4] = dataBlock.Channel;

                Array.Copy(data, 0, dataBlockLvl, 1, 2);
                Array.Copy(dataBlock.Data, 0, dataBlockLvl, 5, dataBlock.Data.Length);
                list.AddRange(dataBlockLvl);
            }

            // The length excludes start-of-header and source address, because the receiver strips
            // those two bytes while syncing. The 4 header bytes, header CRC, blocks, sequence,
            // data CRC and end byte add up to blocks + 8. BitConverter writes in machine byte
            // order, low byte first on little-endian hardware.
            data = BitConverter.GetBytes((short)(list.Count + 8));
            bufferHeaderLvl[4] = data[0];
            bufferHeaderLvl[5] = data[1];

            // CRC for header
            var notEscaped = new byte[list.Count + 6];
            // notEscaped holds the span from jump level through sequence that the data CRC covers.
            // notEscapedSmall is the full outgoing frame, four bytes longer (blocks + 10).
            var notEscapedSmall = new byte[list.Count + 10];
            Array.Copy(bufferHeaderLvl, 2, notEscaped, 0, 4);
            Array.Copy(bufferHeaderLvl, 0, notEscapedSmall, 0, 6);
            // The header CRC goes right after the six header bytes and is itself inside the span
            // the data CRC covers. ParseBytes checks it over the four bytes that follow
            // start-of-header and address.
            notEscaped[4] = CRC8.Instance.Checksum(2, bufferHeaderLvl);
            notEscapedSmall[6] = notEscaped[4];

            Array.Copy(list.ToArray(), 0, notEscaped, 5, list.Count);
            Array.Copy(list.ToArray(), 0, notEscapedSmall, 7, list.Count);
            notEscaped[list.Count + 5] = dataPacket.Sequence;
            notEscapedSmall[list.Count + 7] = dataPacket.Sequence;            

            // CRC for data
            notEscapedSmall[list.Count + 8] = CRC8.Instance.Checksum(notEscaped);
            // The end byte comes last; ParseBytes rejects any packet whose final byte is not this
            // value.
            notEscapedSmall[list.Count + 9] = Constants.EndOfText;

            // The debug log of outgoing bytes is written only when LogOutgoingPackets is set.
            if (this.LogOutgoingPackets)
            {
                var sb = new StringBuilder();
                foreach (var b in notEscapedSmall)
                {
                    sb.AppendFormat("{0},", b);
                }

                Logger.Debug(sb.ToString().TrimEnd(','));
            }

            // Sends the complete frame and hands the socket itself to the communicator along with
            // it.
            this.Communicator.Send(notEscapedSmall, this);
            // Logs every sent frame as comma-separated decimals, whether or not LogOutgoingPackets
            // is set.
            IoC.Get<LoggingInterceptor>().Logger.Info(string.Join(", ", notEscapedSmall));
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Breaks the specified data bytes into blocks for interpretation.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Will be dealt with later.")]
        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1502:ElementMustNotBeOverlyComplex", Justification = "Will be dealt with later.")]
        private void ParseBytes()
        {
            // The _parsing flag keeps ParseBytes of this socket from running twice at once. A call
            // made during a parse, or with an empty queue, only logs (if StartLogQueueStatus is
            // set) and returns, leaving the bytes for the next call.
            if (_parsing || Queue.Count == 0)
            {
                if (this.StartLogQueueStatus)
                {
                    if (_parsing)
                    {
                        IoC.Get<ILogger>().InfoFormat("----------> Parsing > Still parsing");
                    }
                    else
                    {
                        IoC.Get<ILogger>().InfoFormat("----------> Parsing > Queue is empty");
                    }
                }

                return;
            }

            if (this.StartLogQueueStatus)
            {
                IoC.Get<ILogger>().InfoFormat("----------> Parsing > Reading counter {0}, queue length {1}", this._readingCounter, Queue.Count);
            }

            // Every return below clears _parsing first; leaving one out would block all later
            // parsing.
            _parsing = true;

            if (this._dataImport)
            {
                // In import mode the queued byte count is published in a ChangeStatusMessage
                // before the first packet.
                IMessage statusMessage = new GenericMessage(MessageActions.ChangeStatusMessage, new object[] { 1, Queue.Count, 50 });
                this._eventAggregator.PublishOnUIThreadAsync(statusMessage);                
            }            

            // Parsing goes on only while more than BytesBeforeParsing bytes are queued; whatever
            // remains is kept for the next call.
            while (Queue.Count > SocketConstants.BytesBeforeParsing)
            {
                ExceptionEventHandler eventHandler = this.ExceptionThrown;

                // _synced is a field and survives returns. Once start-of-header and destination
                // address have been dropped, a later call resumes at the header instead of
                // searching again.
                while (!_synced)
                {
                    // cutting off bytes until it finds a SOH byte
                    int sohIndex = Queue.FindIndex(b => b == Constants.StartOfHeader);
                    int queueCount = Queue.Count;

                    // With no start-of-header byte anywhere, the whole queue is discarded and
                    // logged with code 200.
                    if (sohIndex == -1)
                    {
                        // Let all bytes go if there are no SOH byte
                        Queue.RemoveRange(0, queueCount);
                        Logger.Error(string.Format("200: Had to let {0} byte(s) go", queueCount));
                        _parsing = false;
                        return;
                    }

                    // A start-of-header in the last position is kept, because the byte that
                    // follows it may still arrive.
                    if (sohIndex == Queue.Count - 1)
                    {
                        // SOH is last byte
                        _parsing = false;
                        return;
                    }

                    // Only a start-of-header followed by the destination address counts. Both
                    // bytes are removed so that Queue[0] becomes the jump-level byte. Otherwise
                    // everything through the stray start byte is dropped, logged with code 201,
                    // and the search repeats. Example: a queue of [7, SOH, 9, SOH, dest, ...]
                    // loses three bytes, then syncs and loses two more.
                    if (Queue[sohIndex + 1] == Constants.HeaderDestinationAddress)
                    {
                        _synced = true;
                        Queue.RemoveRange(0, sohIndex + 2);
                    }
                    else
                    {
                        Queue.RemoveRange(0, sohIndex + 1);
                        Logger.Error(string.Format("201: Had to let {0} byte(s) go", sohIndex + 1));
                    }
                }

                // The four header bytes plus the header CRC must be present. Sync stays set, so
                // the next call continues here.
                if (Queue.Count < 5)
                {
                    _parsing = false;
                    return;
                }

                var header = Queue.GetRange(0, 4).ToArray();
                byte crcByte = Queue[4];

                // On a bad header CRC no bytes are removed. Clearing _synced makes the sync loop
                // search again from the current queue front, so a start byte inside the bad header
                // can become the next packet start.
                if (CRC8.Instance.Checksum(header) != crcByte)
                {
                    _errors++;

                    if (eventHandler != null)
                    {
                        eventHandler(new InvalidDataException("CRC error in header"), _errors);
                    }

                    _synced = false;
                    continue;
                }

                // Only the bits selected by JumpLevelMask are compared. A packet for another
                // address is skipped by searching for sync again, without counting an error.
                var address = (byte)(header[0] & Constants.JumpLevelMask);
                byte jumpLevel = header[1];

                switch (address)
                {
                    case Constants.BroadcastAddress:
                    case Constants.DefaultAddress:

                        // ok, we can wait with interpreting until we have enough bytes
                        break;
                    default:
                        _synced = false;
                        continue;
                }

                // The length comes from header bytes 2 and 3 and counts from the header's first
                // byte through the end byte, so the whole packet lies in Queue[0] to
                // Queue[packetLength - 1].
                ushort packetLength = BitConverter.ToUInt16(header, 2);

                // A packet holds at least the header, the header CRC, the sequence, the data CRC and the EOT byte
                if (packetLength < 8)
                {
                    // A length under 8 cannot hold the header, header CRC, sequence, data CRC and
                    // end byte. The error is counted and reported, and sync is searched again.
                    _errors++;

                    if (eventHandler != null)
                    {
                        eventHandler(new InvalidDataException("Invalid packet length"), _errors);
                    }

                    _synced = false;
                    continue;
                }

                // Skip this if there is no chance that the whole packet is in the queue
                if (Queue.Count < packetLength)
                {
                    // Returns with sync still set, so the packet is parsed once the rest of it
                    // arrives.
                    _parsing = false;
                    return;
                }

                // The packet is copied out before it is removed, so the checks below work on their
                // own array.
                byte[] dataBytes = Queue.GetRange(0, packetLength).ToArray();
                
                try
                {
                    Queue.RemoveRange(0, packetLength);
                }
                catch (Exception)
                {
                    _parsing = false;
                }                

                // Index packetLength - 1 is valid because the length is at least 8. The log below
                // shows the last three bytes and, when present, the next two queued bytes, to show
                // where framing was lost.
                if (dataBytes[packetLength - 1] != Constants.EndOfText)
                {
                    _errors++;

                    if (eventHandler != null)
                    {
                        eventHandler(new InvalidDataException("Missing EOT byte"), _errors);
                    }

                    IoC.Get<ILogger>().InfoFormat("----------> Parsing > Last three bytes {0}, {1}, {2}", dataBytes[packetLength - 3], dataBytes[packetLength - 2], dataBytes[packetLength - 1]);
                    if (Queue.Count >= 2)
                    {
                        IoC.Get<ILogger>().InfoFormat("----------> Parsing > And the next two bytes {0}, {1}", Queue[0], Queue[1]);
                    }
                    
                    _synced = false;
                    continue;
                }

                // The data CRC covers everything except its own byte and the end byte, from jump
                // level through sequence, the same span Write checksums.
                var packet = new byte[packetLength - 2];
                Buffer.BlockCopy(dataBytes, 0, packet, 0, dataBytes.Length - 2);

                if (CRC8.Instance.Checksum(packet) != dataBytes[dataBytes.Length - 2])
                {
                    _errors++;

                    if (eventHandler != null)
                    {
                        eventHandler(new InvalidDataException("CRC error in packet"), _errors);
                    }

                    _synced = false;
                    continue;
                }

                // Live data passes header byte 1 as the first argument and the unmasked header
                // byte 0 as the second; ParseBlocks builds the unit key from these two, with the
                // second as the low byte. Import data goes to the overload that groups blocks into
                // treatments.
                this.LastDataParsingTime = DateTime.Now;
                if (!this._dataImport)
                {
                    this.ParseBlocks(jumpLevel, header[0], dataBytes);
                }
                else
                {
                    this.ParseBlocks(dataBytes);
                }

                // Each packet must begin with its own start-of-header and destination address, so
                // sync is dropped after every packet, valid or not.
                _synced = false;
            }

            _parsing = false;

            // After an import parse the replay starts on a separate task, because it blocks in
            // sleep loops waiting for the transfer flag.
            if (this._dataImport)
            {
                Task.Factory.StartNew(this.TransferTrainingData);
            }
        }

        /// <summary>
        /// The parse blocks.
        /// </summary>
        /// <param name="address">
        /// The data sender's unique key.
        /// </param>
        /// <param name="jumpLevel">
        /// The data sender's position in the hardware.
        /// </param>
        /// <param name="dataBytes">
        /// The data block data
        /// </param>
        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "Will be dealt with later.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Will be dealt with later.")]
        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1502:ElementMustNotBeOverlyComplex", Justification = "Will be dealt with later.")]
        private void ParseBlocks(int address, byte jumpLevel, byte[] dataBytes)
        {
            // Blocks start at offset 5, after the four header bytes and the header CRC. The loop
            // stops once fewer than nine bytes remain, which leaves room for the trailing
            // sequence, data CRC and end byte.
            int pos = 5;
            while (pos < dataBytes.Length - 8)
            {
                // The length is read before the try so that the finally can advance past the block
                // even when a continue or an exception leaves early. The data array holds
                // dataLength bytes starting at the MseId, so data[0] is the MseId and data[1] the
                // channel.
                ushort dataLength = BitConverter.ToUInt16(dataBytes, pos + 1);
                try
                {
                    try
                    {
                        var command = dataBytes[pos];

                        var data = new byte[dataLength];
                        // Bit 7 of the channel byte marks raw data. It is masked out of the key,
                        // so raw and calculated blocks from one channel reach the same unit.
                        bool isRaw = ((dataBytes[pos + 4] & 128) == 128) ? true : false;
                        Buffer.BlockCopy(dataBytes, pos + 3, data, 0, dataLength);

                        // jumplevel is here used to calculate the key (mainboard port)
                        uint key = (uint)(jumpLevel + (address << 8)) + ((uint)dataBytes[pos + 3] << 16) + (((uint)dataBytes[pos + 4] & 0x7F) << 24);

                        // The key packs four bytes: jumpLevel lowest, then address, then MseId,
                        // then channel without bit 7. Example: jumpLevel 0x12, address 0x01, MseId
                        // 0x20 and channel 0x83 give 0x03200112.
                        bool processed = this.Units.TryGetValue(key, out var unit);

                        // Remove the unit if the mainboard is restarting
                        if (processed && command == Shared.Constants.CMD_REP_STATUS && (data[2] & 0x01) == 0x01)
                        {
                            // Command 133 with bit 0 of the first payload byte set is treated as a
                            // mainboard restart. The old unit is dropped, so the enrolment test
                            // below creates it again in this same pass.
                            processed = false;
                            this.Units.TryRemove(key, out unit);
                            unit = null;
                        }

                        // check for incomping MCOF and MCO3 packages that are not in the units collection.
                        if (!processed && (command == Shared.Constants.CMD_REP_INFOSTATUS || command == Shared.Constants.CMD_REP_DSUSTATUS))
                        {
                            // With enrolment disabled the block is skipped; continue still runs
                            // the finally, which moves pos to the next block.
                            if (!this._enrollEnabled)
                            {
                                continue;
                            }

                            // Sends back the same registration payload as EnrollRequest, using the
                            // zone and port bits of the jumpLevel parameter combined by addition.
                            var registrationParameters = new byte[] { Constants.CommandSetup, 0, 0, Constants.CommandBlockUnitType, 0, 0, 0, 0, 0, 0, 0 };
                            int zone = (jumpLevel & DataConverter.CommandZone_Mask);
                            int port = (jumpLevel & DataConverter.CommandPort_Mask);
                            var packet = new DataPacket { Address = (byte)address, JumpLevel = (byte)(zone + port) };

                            var dataBlock = new DataBlock((int)Command.SetRecording) { Data = registrationParameters, MseId = Shared.Constants.MSE_BASIC };

                            packet.DataBlocks.Add(dataBlock);

                            this.Write(packet);
                            continue;
                        }

                        // Enrol units that are not in the units collection.
                        if ((!processed && command == Shared.Constants.CMD_REP_STATUS && (data[2] & 0x01) == 0x01) || (!processed && command == Shared.Constants.CMD_REP_STATUS && (jumpLevel & DataConverter.CommandPort_Mask) == 9) || (!processed && command == Shared.Constants.CMD_REP_STATUS && data[14] == 0))
                        {
                            // Command 133 from an unknown key enrols when the restart bit is set,
                            // when the port bits equal 9, or when payload byte 14 is zero (a
                            // bootloader in Enrol). If the first two tests fail and the block is
                            // shorter than 15 bytes, reading data[14] throws and the catch reports
                            // it.
                            if (this._enrollEnabled)
                            {
                                this.Enrol(dataBytes[pos + 3], dataBytes[pos + 4], key, jumpLevel, data);
                            }
                        }

                        // unit still holds the lookup result, so a unit enrolled from this block
                        // does not interpret it and receives only later blocks.
                        if (unit != null)
                        {
                            ((Unit)unit).Interpret(command, data, isRaw);
                        }
                    }
                    catch (Exception exp)
                    {
                        // An error within one block is reported with the current error count, and
                        // parsing continues with the next block.
                        ExceptionEventHandler eventHandler = this.ExceptionThrown;
                        if (eventHandler != null)
                        {
                            eventHandler(exp, _errors);
                        }
                    }
                }
                finally
                {
                    // Advances by the fixed part of a block plus its length. A length that
                    // overruns the packet makes the copy throw, and the loop still moves on to the
                    // computed offset.
                    pos = pos + Constants.FixedCommandBlockLength + dataLength;
                }
            }
        }

        /// <summary>
        /// The parse blocks.
        /// </summary>
        /// <param name="dataBytes">
        /// The data block data
        /// </param>
        [SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "Will be dealt with later.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Will be dealt with later.")]
        [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1502:ElementMustNotBeOverlyComplex", Justification = "Will be dealt with later.")]
        private void ParseBlocks(byte[] dataBytes)
        {
            // Import mode keeps _treatmentList, _parsedDataList and the flags across calls,
            // because one treatment can span many packets. TransferTrainingData resets them after
            // the replay.
            if (this._treatmentList == null)
            {
                this._treatmentList = new List<List<ParsedData>>();
            }

            int pos = 5;
            // Walks the blocks like the live overload, but uses only BlockTrainingData blocks and
            // collects them from every sender without a key lookup.
            while (pos < dataBytes.Length - 8)
            {
                ushort dataLength = BitConverter.ToUInt16(dataBytes, pos + 1);
                try
                {
                    try
                    {
                        var command = dataBytes[pos];

                        var data = new byte[dataLength];
                        bool isRaw = ((dataBytes[pos + 4] & 128) == 128) ? true : false;

                        Buffer.BlockCopy(dataBytes, pos + 3, data, 0, dataLength);
                        if (command == (byte)DataTransferCommand.BlockTrainingData)
                        {
                            // Scans fixed-size sub-commands starting at TrainingDataStart and
                            // stops before index data[7] times DataCommandByteLength.
                            for (int i = ThirdPartyConstants.TrainingDataStart; i < data[7] * ThirdPartyConstants.DataCommandByteLength; i += ThirdPartyConstants.DataCommandByteLength)
                            {
                                byte blockCommand = data[i];

                                // Training data inside
                                if (blockCommand == (byte)DataTransferCommand.CommandDATAtransmission && data[i + 9] == ThirdPartyConstants.StartOfDataTransfer)
                                {
                                    // A start marker opens a treatment. The first one ever creates
                                    // the list and allows adding, while a start marker met when an
                                    // empty list exists allows adding again. The four bytes after the
                                    // command give the start time as an Int32, and break ends the
                                    // scan at the first marker.
                                    if (this._parsedDataList == null)
                                    {
                                        this._parsedDataList = new List<ParsedData>();
                                        this._canAdd = true;
                                    }
                                    else if (!this._parsedDataList.Any())
                                    {
                                        this._canAdd = true;
                                    }

                                    this._treatmentStartDate = BitConverter.ToInt32(data, i + 1);
                                    this._hasDate = true;
                                    break;
                                }

                                // End of data transfer
                                if (blockCommand == (byte)DataTransferCommand.CommandDATAtransmission && data[i + 9] == ThirdPartyConstants.EndOfDataTransfer && this._parsedDataList != null)
                                {
                                    // The end marker's block closes the current treatment: the
                                    // block is appended, the list moves to _treatmentList and a
                                    // fresh list begins.
                                    this._parsedDataList.Add(new ParsedData { Command = command, Data = data, Raw = isRaw });
                                    this._treatmentList.Add(this._parsedDataList);
                                    this._parsedDataList = new List<ParsedData>();
                                    this._treatmentAdded = true;
                                }
                            }

                            // Should we add parsedDataList to treatmentList
                            if (this._canAdd && !this._treatmentAdded)
                            {
                                // Blocks are appended while adding is allowed, including the block
                                // holding the start marker. The start time is attached only to the
                                // first block stored after a start marker; other blocks get 0.
                                this._parsedDataList.Add(new ParsedData { Command = command, Data = data, Raw = isRaw, StartDate = this._hasDate ? this._treatmentStartDate : 0 });
                                this._hasDate = false;
                            }

                            // Reset the flags
                            if (this._treatmentAdded)
                            {
                                // After a treatment closes, adding is allowed again for the next
                                // one. This runs after the append check, so the closing block is
                                // not stored twice.
                                this._treatmentAdded = false;
                                this._canAdd = true;
                            }
                        }
                    }
                    catch (Exception exp)
                    {
                        ExceptionEventHandler eventHandler = this.ExceptionThrown;
                        if (eventHandler != null)
                        {
                            eventHandler(exp, _errors);
                        }
                    }
                }
                finally
                {
                    pos = pos + Constants.FixedCommandBlockLength + dataLength;
                }
            }

            // Add the remaining data to the treatment list
            if (Queue.Count < 5 && this._parsedDataList != null && this._parsedDataList.Any() && this._canAdd && !this._treatmentAdded)
            {
                // When fewer than five bytes remain queued, an open treatment that never saw an
                // end marker is committed. _canAdd is cleared so later blocks do not grow a list
                // that is already in _treatmentList.
                this._canAdd = false;
                this._treatmentList.Add(this._parsedDataList);
            }            

            // Status bar information
            IMessage statusMessage = new GenericMessage(MessageActions.ChangeStatusMessage, new object[] { 2, Queue.Count });
            // A status update follows every import packet and carries the remaining queue length.
            this._eventAggregator.PublishOnUIThreadAsync(statusMessage);
        }

        /// <summary>
        /// The enrol.
        /// </summary>
        /// <param name="mseId">
        /// The mse id.
        /// </param>
        /// <param name="channel">
        /// The channel.
        /// </param>
        /// <param name="unitKey">
        /// The unit key.
        /// </param>
        /// <param name="jumpLevel">
        /// The jump level.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        [SuppressMessage("Microsoft.Performance", "CA1853:UnnecessaryExceptionHandlingAntiPattern", Justification = "Reviewed. Suppression is OK here.")]
        private void Enrol(byte mseId, byte channel, uint unitKey, byte jumpLevel, byte[] data)
        {
            // Every failure, from an unknown type to a missing constructor, is caught below and
            // reported through ExceptionThrown instead of reaching ParseBlocks.
            try
            {
                // data[3] holds the mainboard id, and data[14] is zero for a bootloader.
                // Bootloaders are looked up with mainboard id 0, so each MseId needs a UnitType
                // row with MainboardId 0 to enrol in that state.
                var mainboardId = data[3];
                var isBootLoader = data[14] == 0;

                if (isBootLoader)
                {
                    mainboardId = 0;
                }

                var unitType = IoC.Get<IAppDataManager>().GetUnitType(mseId, mainboardId);

                if (unitType == null)
                {
                    throw new IOException("Unit with MSE ID " + mseId + " and mainboard ID " + mainboardId + " is an unknown unit type");
                }

                // Type.GetType resolves a name without an assembly qualifier only in the calling
                // assembly and mscorlib, so FullName must be assembly-qualified for unit classes
                // defined elsewhere.
                var type = Type.GetType(unitType.FullName);

                if (type == null)
                {
                    throw new NullReferenceException("Could not find an object type for " + unitType.FullName);
                }

                // Bootloader units need a constructor taking MlSocket and UnitType; other units
                // need one taking only MlSocket.
                ConstructorInfo ctor = null;
                if (isBootLoader)
                {
                    ctor = type.GetConstructor(new[] { typeof(IMlSocket), typeof(IUnitType) });
                }
                else
                {
                    ctor = type.GetConstructor(new[] { typeof(MlSocket) }) ?? type.GetConstructor(new[] { typeof(IMlSocket) });
                }

                if (ctor == null)
                {
                    throw new NullReferenceException("Could not create an instance of " + unitType.FullName + ", correct parameterized constructor is missing");
                }

                Unit unit = null;
                if (isBootLoader)
                {
                    unit = ctor.Invoke(new object[] { this, unitType }) as Unit;
                }
                else
                {
                    unit = ctor.Invoke(new object[] { this }) as Unit;
                }

                if (unit == null)
                {
                    throw new NullReferenceException("Could not create an instance of " + unitType.FullName);
                }

                // jumplevel is here used to calculate the key (mainboard port)
                unit.Port = (byte)(jumpLevel & DataConverter.CommandPort_Mask);
                // The jumpLevel argument splits into port bits and zone bits. The channel byte
                // gives the channel in bits 0 to 6 and the wireless flag in bit 7, and bit 3 of
                // the first payload byte sets DoubleRfHost.
                unit.JumpLevel = (byte)(jumpLevel & DataConverter.CommandZone_Mask);
                unit.Channel = (byte)(channel & 127);
                unit.IsWireless = Convert.ToBoolean(channel & 0x80);
                unit.Connected = true;
                unit.UnitType = unitType;
                unit.Key = unitKey;
                unit.DoubleRfHost = ((data[2] & 0x08) == 0x08);

                if (isBootLoader)
                {
                    // A bootloader is named, identified by its key and given a FirmwareVersion
                    // property of 0, created when missing, instead of running Register.
                    unit.Name = "Bootloader";
                    unit.UnitId = (int)unitKey;
                    ushort version = 0x00;
                    var fvProp = unit.Properties.FirstOrDefault(p => p.Name == "FirmwareVersion");
                    if (fvProp == null)
                    {
                        fvProp = new UnitProperty { Name = "FirmwareVersion", Unit = unit };
                        unit.AddProperty(fvProp);
                    }

                    fvProp.Value = version;
                }
                else
                {
                    // A false result from Register drops the unit without adding it or raising
                    // UnitConnected.
                    if (!unit.Register(data))
                    {
                        // Disabled like in WinCom
                        return;
                    }
                }                

                // Port 9 is wild card that represent all the ports
                var existingPort = this.Units.SingleOrDefault(t => t.Value.Port == unit.Port && 
                t.Value.UnitType.UnitTypeId != unit.UnitType.UnitTypeId && t.Value.UnitType.MseId == Shared.Constants.MSE_BASIC && 
                unit.UnitType.MseId == Shared.Constants.MSE_BASIC && unit.Port != 0 && unit.Port != 9);

                // Checks if an existing unit has the same port (jumplevel) as the new one that connects
                // If yes - remove it and replace with the new one
                if (existingPort.Value == null)
                {
                    // The port query above matches only MseId 253 units on the same port with a
                    // different UnitTypeId, never for ports 0 or 9. SingleOrDefault throws when
                    // several units match, and the catch reports it. With no port match, units are
                    // matched by UnitId instead.
                    var matchedUnitsByUnitId = this.Units.Where(t => t.Value.UnitId == unit.UnitId).ToList();

                    // When several entries share the UnitId, the ones flagged Offline are removed
                    // first, so the SingleOrDefault below faces fewer candidates.
                    if (matchedUnitsByUnitId.Count() > 1)
                    {
                        // PServices firmware is Offline after Pservices is Stopped maintan the inclination. Then remove Offline.
                        foreach (var u in matchedUnitsByUnitId.Where(t => t.Value.Status.HasFlag(UnitStatus.Offline)).Select(t => t.Value))
                        {
                            this.Units.TryRemove(u.Key, out var _);
                        }
                    }

                    // If so remove it and add the new one (will happen when pServices firmware restarts).
                    existingPort = this.Units.SingleOrDefault(t => t.Value.UnitId == unit.UnitId);
                    // A unit known under another key is moved to the new key. The old entry is
                    // removed, the old object gets the new key, and the new unit is stored under
                    // that key, so existingPort now names the new unit.
                    if (existingPort.Value != null && existingPort.Key != unitKey)
                    {
                        this.Units.TryRemove(existingPort.Key, out var _);
                        existingPort.Value.Key = unitKey;

                        this.Units.TryAdd(unitKey, unit);
                        existingPort = new KeyValuePair<uint, IUnit>(unitKey, unit);
                    }
                }

                var existingUnitWasRemoved = true;
                var existingUnitIsDataUnit = true;
                if (existingPort.Value != null)
                {
                    // A matched unit is removed unless it is an online MseId 253 unit. When the
                    // unit was just moved to the new key, this removes that new entry, and the
                    // TryAdd below stores the new unit again.
                    if (existingPort.Value.UnitType.MseId != Shared.Constants.MSE_BASIC || (existingPort.Value.UnitType.MseId == Shared.Constants.MSE_BASIC && !existingPort.Value.Status.HasFlag(UnitStatus.Online)))
                    {
                        existingUnitWasRemoved = this.Units.TryRemove(existingPort.Key, out var _);
                    }
                }

                // An online MseId 253 unit keeps its entry and the new unit is not stored.
                // unitAdded is still set below, so UnitConnected fires with the new unit.
                if (existingPort.Value != null && existingPort.Value.UnitType.MseId == Shared.Constants.MSE_BASIC && existingPort.Value.Status.HasFlag(UnitStatus.Online))
                {
                    existingUnitIsDataUnit = false;
                }

                bool unitAdded;
                if (existingUnitIsDataUnit)
                {
                    // TryAdd returns false when the key is already taken; then no event is raised
                    // and no data is requested.
                    unitAdded = this.Units.TryAdd(unitKey, unit);
                }
                else
                {
                    unitAdded = true;
                }
                
                if (unitAdded)
                {
                    unit.ChangeEnrollTimerAction(EnrollTimerAction.Start);
                    var eventHandler = this.UnitConnected;
                    if (eventHandler != null)
                    {
                        eventHandler(unit);
                    }

                    // Wired units are asked to auto-send calculated data right after connecting;
                    // wireless units get no request here.
                    if (!unit.IsWireless)
                    {
                        unit.RequestData(TransmitMode.AutoSend, WirelessMode.Skip, TransferRate.None, Recording.Off, DataPackageMode.Standard, RequestedDataType.CalcData, FileActionCommand.UseStandardFileName);
                    }
                }
            }
            catch (Exception exp)
            {
                // Reports with the current error count; enrolment errors do not increase it.
                ExceptionEventHandler eventHandler = this.ExceptionThrown;
                if (eventHandler != null)
                {
                    eventHandler(exp, _errors);
                }
            }
        }

        // Clears the queue, which drops this socket's unparsed bytes; it runs on the ClearQueue
        // message.
        private void ClearQueue()
        {
            lock (ReadLock)
            {
                Queue.Clear();
            }
        }

        // Replays the grouped treatments into the data unit one at a time through a handshake over
        // the event aggregator. It announces each treatment, waits for the start flag, feeds the
        // blocks, announces the reset and waits for the flag to drop before the next treatment.
        private void TransferTrainingData()
        {
            IMessage mesage;
            // With no grouped treatments, only the status is cleared.
            if (this._treatmentList == null || this._treatmentList.Count == 0)
            {
                mesage = new GenericMessage(MessageActions.ClearStatusMessage, null);
                this._eventAggregator.PublishOnUIThreadAsync(mesage);
                return;
            }

            var dataCount = this._treatmentList.Count;
            var treatmentNumber = 1;
            // Announces how many treatments will be replayed.
            mesage = new GenericMessage(MessageActions.ChangeStatusMessage, new object[] { 3, dataCount, 100 });
            this._eventAggregator.PublishOnUIThreadAsync(mesage);
            foreach (var treatment in this._treatmentList)
            {
                // Every list in _treatmentList holds at least one block, because a list is
                // committed only after an end-marker block was appended or when Any() is true, so
                // index 0 exists.
                int timeStamp = treatment[0].StartDate;
                mesage = new GenericMessage(MessageActions.TreatmentTransferStart, new object[] { timeStamp });
                this._eventAggregator.PublishOnUIThreadAsync(mesage);

                // Waits for user input
                do
                {
                    // Polls every 300 ms with no timeout, so the task blocks until Handle receives
                    // TreatmentTransferStart.
                    Thread.Sleep(300);
                }
                while (!this._startTransfer);

                foreach (var parsedData in treatment)
                {
                    var command = parsedData.Command;
                    var data = parsedData.Data;
                    var raw = parsedData.Raw;
                    // Only blocks whose first byte, the MseId, matches the data unit's type are
                    // interpreted. The rest are skipped silently, and so is everything when no
                    // data unit was set.
                    byte targetMseId = data[0];
                    if (this._dataUnit != null && this._dataUnit.UnitType.MseId == targetMseId)
                    {
                        ((Unit)this._dataUnit).Interpret(command, data, raw);
                    }
                }

                // reset and wait for more data
                mesage = new GenericMessage(MessageActions.TreatmentTransferReset, null);
                // Publishes the reset, then a status message carrying the number of the finished
                // treatment.
                this._eventAggregator.PublishOnUIThreadAsync(mesage);

                // Status bar information - hooked to EnergyMeterWorker
                mesage = new GenericMessage(MessageActions.ChangeStatusMessage, new object[] { 2, treatmentNumber });
                this._eventAggregator.PublishOnUIThreadAsync(mesage);

                // Waits for user input
                do
                {
                    // Waits, again without a timeout, until TreatmentTransferReset clears the
                    // flag, so the next treatment starts only after that acknowledgement.
                    Thread.Sleep(300);
                }
                while (this._startTransfer);

                treatmentNumber++;
            }

            mesage = new GenericMessage(MessageActions.ClearStatusMessage, null);
            this._eventAggregator.PublishOnUIThreadAsync(mesage);

            // Making a new in case the user wants to add another file
            this._treatmentList = null;
            // Resets the state so a later file starts a new set of treatments; _dataImport stays
            // set.
            this._parsedDataList = null;
            this._canAdd = false;
            this._treatmentAdded = false;
        }
        #endregion

        #region private fields
        /// <summary>
        /// The queue.
        /// </summary>
        private readonly List<byte> Queue = new List<byte>();

        /// <summary>
        /// The read lock.
        /// </summary>
        private readonly object ReadLock = new object();

        /// <summary>
        /// The wright lock.
        /// </summary>
        private static readonly object WrightLock = new object();

        /// <summary>
        /// The logger.
        /// </summary>
        [field: NonSerialized]
        private static readonly ILogger Logger = IoC.Get<LoggingInterceptor>().Logger;

        /// <summary>
        /// The _parsing.
        /// </summary>
        private bool _parsing = false;

        /// <summary>
        /// The _synced.
        /// </summary>
        private bool _synced = false;

        /// <summary>
        /// The _errors.
        /// </summary>
        private int _errors = 0;

        /// <summary>
        /// The _treatment list.
        /// </summary>
        private List<List<ParsedData>> _treatmentList;

        /// <summary>
        /// The _parsed data list.
        /// </summary>
        private List<ParsedData> _parsedDataList;

        /// <summary>
        /// The _data import.
        /// </summary>
        private bool _dataImport = false;

        /// <summary>
        /// The _start transfer.
        /// </summary>
        private bool _startTransfer = false;

        /// <summary>
        /// The _can add.
        /// </summary>
        private bool _canAdd = false;

        /// <summary>
        /// The _treatment added.
        /// </summary>
        private bool _treatmentAdded = false;

        /// <summary>
        /// The _can clear units collection.
        /// </summary>
        private bool _canClearUnitsCollection = false;

        /// <summary>
        /// The _reading.
        /// </summary>
        private bool _reading;

        /// <summary>
        /// The _reading counter.
        /// </summary>
        private int _readingCounter;

        /// <summary>
        /// The _data unit.
        /// </summary>
        private IUnit _dataUnit;

        /// <summary>
        /// The _additional.
        /// </summary>
        private bool _additional;

        /// <summary>
        /// The _treatment start date.
        /// </summary>
        private int _treatmentStartDate;

        /// <summary>
        /// The _has date.
        /// </summary>
        private bool _hasDate;

        #endregion
    }
}
