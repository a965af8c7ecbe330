/*
 * Represents one measuring unit: it keeps the unit's settings and live state, raises change
 * notifications for binding, stores selected fields through ActiveRecord, and builds command
 * packets that it writes to the unit's MlSocket. Outgoing commands go through Send or the
 * RequestData, Probe and GoToBootloader builders. Each one wraps a DataBlock in a DataPacket
 * addressed by jump level, address and sequence. Incoming frames arrive through AddNewData and are
 * queued under a lock shared by every Unit. Background tasks then take them one at a time and call
 * Interpret, which routes acknowledgements to Acknowledge and info replies to ParseProductionData.
 * A requested transmit mode is stored on every unit sharing a port and address, and it only
 * becomes the active TransmitMode when the start-data acknowledgement arrives.
 */
#pragma warning disable 169
#pragma warning disable 108

namespace Privivia.Net.MlNet
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Threading.Tasks;
	using Caliburn.Micro;
	using Castle.ActiveRecord;
	using Castle.Core.Logging;
	using NHibernate.Criterion;
	using Privivia.Interception;
	
	
	/// <summary>
	/// Maps the class as the root of a single-table hierarchy in table Unit: the integer MseId
	/// column tells subclasses apart, and rows of this base type carry 0. Only members with
	/// ActiveRecord attributes are stored; plain properties such as Sensors or Status live only in
	/// memory.
	/// </summary>
	[ActiveRecord("Unit", DiscriminatorColumn="MseId", DiscriminatorType="integer", DiscriminatorValue="0")]
	[System.SerializableAttribute()]
	public class Unit : System.ComponentModel.INotifyPropertyChanged, System.IDisposable
	{
		/// <summary>
		/// Runs once per AddNewData call through the NewDataRecieved event, so each queued frame
		/// gets its own thread-pool task that removes one item from the FIFO and interprets it. The
		/// lock orders the removals, but the Interpret calls of separate tasks can run at the same
		/// time.
		/// </summary>
		private void OnNewDataRecieved()
		{
		    Task.Factory.StartNew(() =>
		                              {
		                                  Tuple<byte, byte[], bool> dataBuffer;
		                                  lock (queueLock)
		                                  {
		                                      dataBuffer = DataBuffer.Dequeue();
		                                  }
		                                  if (dataBuffer != null) Interpret(dataBuffer.Item1, dataBuffer.Item2, dataBuffer.Item3);
		                              });
		}
		
		protected delegate void ResetTimestampDelegate();
		public delegate void SyncEventHandler(bool sync);


		private float? _battery;
		private byte? _temperature;
		private int _timestamp;
		internal byte _status;
		private WirelessMode _wirelessMode;

		/// <summary>
		/// Holds the mode asked for by RequestData until the acknowledgement of
		/// MCS_START_COMB_DATA51 copies it into TransmitMode.
		/// </summary>
		protected TransmitMode _requestedTransmitMode;
		protected TransmitMode _transmitMode;
		private DataPacket _lastCommand;
		/// <summary>
		/// A value of -1 means not synced; the Synced setter resets it to -1 when sync is lost.
		/// </summary>
		protected int _updateCounter;
		private byte? _devStat1;
		private byte? _devStat2;
		private byte? _devStatus;
		private byte _mode1;
                
		public UnitStatus _unitStatus;
		private IList<Sensor> _sensors;

		private delegate void NewDataEventHandler();

		private uint? _bufferSize;
		private DateTime _lastSeen;
		[NonSerialized]
		protected readonly IEventAggregator EventAggregator = IoC.Get<IEventAggregator>();
		private bool _synced;

	    /// <summary>
	    /// Static, so one lock guards the DataBuffer queues of every Unit instance, not only this
	    /// one's.
	    /// </summary>
	    private static object queueLock = new object();

        [field: NonSerialized]
		public virtual event PropertyChangedEventHandler PropertyChanged;

		[field: NonSerialized]
		private event NewDataEventHandler NewDataRecieved;

		/// <summary>
		/// Frames waiting to be interpreted, as (command, payload, raw flag); AddNewData fills it
		/// and OnNewDataRecieved empties it.
		/// </summary>
		public Queue<Tuple<byte, byte[], bool>> DataBuffer { get; set; }
		public uint DevicePairingAddress { get; set; }

		public bool CanSync { get; set; }
		/// <summary>
		/// When set above zero, Interpret returns true at once for any command other than Hold and
		/// acknowledgements.
		/// </summary>
		protected int? Hold { get; set; }

		public bool LoggData { get; set; }
		public int SensorsUsedInTest { get; set; }
		
		
		/// <summary>
		/// Prepares the empty collections and the receive queue and wires NewDataRecieved to the
		/// queue consumer, so AddNewData works right away; _updateCounter starts at -1, meaning not
		/// yet synced.
		/// </summary>
		protected Unit()
		{
			DataBuffer = new Queue<Tuple<byte, byte[], bool>>();
			NewDataRecieved += OnNewDataRecieved;
			BufferSize = 0;
			_updateCounter = -1;
			CanSync = true;
			Status = new UnitStatus();
			Properties = new List<UnitProperty>();
			Sensors = new List<Sensor>();
			InUse = false;
			SensorsUsedInTest = 2;

			// to avoid the flag "STOPPED" (that is set at startup)
			Status.ClearFlags();
			// Forwards any change inside this first UnitStatus object as a change of the Status
			// property, so bindings on Status refresh; a UnitStatus assigned later through the
			// setter is not subscribed here.
			Status.PropertyChanged += (s, e) =>
			{
				if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Status"));
			};
		}

		/// <summary>
		/// Every packet this unit sends goes through this socket; the cable type starts as Double.
		/// </summary>
		protected Unit(MlSocket mlSocket) : this()
		{
			MlSocket = mlSocket;
			CableType = CableType.Double;
		}

		/// <summary>
		/// Stored in the SerialNumber column as an int; the public uint SerialNumber converts to
		/// and from it.
		/// </summary>
		[Property("SerialNumber")]
		private int _serialNumber { get; set; }

		/// <summary>
		/// Key generated by NHibernate's sequence hi/lo generator on the first save.
		/// </summary>
		[PrimaryKey(PrimaryKeyType.SeqHiLo), System.Reflection.Obfuscation]
		public virtual int UnitId { get; set; }

		[BelongsTo]
		public UnitType UnitType { get; internal set; }

		/// <summary>
		/// Live jump level from MLDevices/Linklite
		/// </summary>
		public virtual byte JumpLevel { get; set; }

		/// <summary>
		/// Channel can be 0-127. When a MLP is connected to a mobile device
		/// through BlueTooth or WiFi, Channel can be used to identify the
		/// MLP's. A value of zero means that no Channel (MLP) is organised
		/// in the reply.
		/// </summary>
		[Property]
		public virtual byte Channel { get; set; }
		
		public virtual byte? Temperature
		{
			get { return _temperature; }
			set
			{
				_temperature = value;

				NotifyPropertyChanged("Temperature");
			}
		}

		public virtual float? Battery
		{
			get { return _battery; }
			set
			{
				_battery = value;

				NotifyPropertyChanged("Battery");
			}
		}

		public virtual byte? DevStatus
		{
			get { return _devStatus; }
			set
			{
				_devStatus = value;

				NotifyPropertyChanged("DevStatus");
			}
		}

		public virtual byte? DevStat1
		{
			get { return _devStat1; }
			set
			{
				_devStat1 = value;

				NotifyPropertyChanged("DevStat1");
			}
		}

		public virtual byte? DevStat2
		{
			get { return _devStat2; }
			set
			{
				_devStat2 = value;

				NotifyPropertyChanged("DevStat2");
			}
		}

		public virtual byte Mode1
		{
			get { return _mode1; }
			set
			{
				_mode1 = value;
				NotifyPropertyChanged("Mode1");
			}
		}

		public bool IsWireless { get; set; }

		public uint Key { get; set; }

		[Property]
		public virtual byte Address { get; set; }
        
		//ObdeRex serial number for this unit
		public uint SerialNumber
		{
			// The casts keep the bit pattern under the default unchecked context, so 3000000000 is
			// stored as -1294967296 and read back as 3000000000.
			get { return (uint) _serialNumber; }
			set { _serialNumber = (int) value; }
		}
		
		public byte Port { get; set; }

		[Property]
		public string Name { get; set; }
		
        public uint? BufferSize
		{
			get { return _bufferSize; }
			set { _bufferSize = value; }
		}

		/// <summary>
		/// With AllDeleteOrphan, saving the unit saves its properties, and properties removed from
		/// this list are deleted; Find replaces this list on a matched unit.
		/// </summary>
		[HasMany(Cascade = ManyRelationCascadeEnum.AllDeleteOrphan)]
		public IList<UnitProperty> Properties { get; set; }

		public IList<Sensor> Sensors
		{
			get { return _sensors; }
			protected set
			{
				_sensors = value;
				NotifyPropertyChanged("Sensors");
			}
		}

		public bool Connected { get; set; }
		public bool Calibrated { get; set; }

		/// <summary>
		/// Timestamp from MLP
		/// </summary>
		public virtual int Timestamp
		{
			get { return _timestamp; }
			set
			{
				_timestamp = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("Timestamp"));
			}
		}

		public UnitStatus Status
		{
			get { return _unitStatus; }
			set
			{
				_unitStatus = value;
				NotifyPropertyChanged("Status");
			}
		}

		/// <summary>
		/// Current sampling rate (Hz)
		/// </summary>
		public int SampleRate { get; set; }

		public virtual int RecordingSampleRate { get; set; }

		/// <summary>
		/// Sampling rate (Hz) for GUI
		/// </summary>
		public int PlotRate { get; set; }

		/// <summary>
		/// Sequence number of last command
		/// </summary>
		public int Sequence { get; set; }


		public DateTime LastSeen
		{
			get { return _lastSeen; }
			set
			{
				_lastSeen = value;
				NotifyPropertyChanged("LastSeen");
			}
		}

		public TransmitMode TransmitMode
		{
			get { return _transmitMode; }
			protected set
			{
				_transmitMode = value;
				NotifyPropertyChanged("TransmitMode");
			}
		}

		public WirelessMode WirelessMode
		{
			get { return _wirelessMode; }
			protected set
			{
				_wirelessMode = value;
				NotifyPropertyChanged("WirelessMode");
			}
		}

		/// <summary>
		/// Active value set in the device
		/// </summary>
		public TransferRate TransferRate { get; protected set; }

		/// <summary>
		/// Active value set in the device
		/// </summary>
		public Recording Recording { get; protected set; }

		public Calibrating Calibrating { get; protected set; }

		[Property("DefaultTransferRate"), System.Reflection.Obfuscation]
		private TransferRate _defaultTransferRate { get; set; }

		public TransferRate DefaultTransferRate
		{
			get { return _defaultTransferRate; }
			set
			{
				_defaultTransferRate = value;
				NotifyPropertyChanged("DefaultTransferRate");
			}
		}

		[Property("DefaultRecording"), System.Reflection.Obfuscation]
		private Recording _defaultRecording { get; set; }

		public Recording DefaultRecording
		{
			get { return _defaultRecording; }
			set
			{
				_defaultRecording = value;
				NotifyPropertyChanged("DefaultRecording");
			}
		}

		/// <summary>
		/// A unit belongs to a socket. This prevent twice reitem in a DPlus-ecosystem where MLEGO-units might use
		/// the same MLDevices but not on the same PriviviaPlusComponents.
		/// </summary>
		public MlSocket MlSocket { get; private set; }

		public int Programming { get; set; }
		public bool StatusReceived { get; set; }

		/// <summary>
		/// The unit have SerialNumber set (e.g. flag that production data is received
		/// </summary>
		public bool SerialNumberReceived { get; set; }
		public bool CableConnected { get; set; }
		public bool CableLegal { get; set; }

		public CableType CableType { get; set; }

		public bool Synced
		{
			get { return _synced; }
			set
			{
				IoC.Get<LoggingInterceptor>().Logger.InfoFormat("{0} sync status changed from {1} to {2}", Name,
				                                                _synced, value);
				_synced = value;
				// Losing sync resets the update counter to -1; gaining it turns CanSync off, so a
				// synced unit is not synced again until something sets CanSync back to true.
				if (value == false) _updateCounter = -1;
				else CanSync = false;
				NotifyPropertyChanged("Synced");
			}
		}

		public int UpdateCounter
		{
			get { return _updateCounter; }
			set
			{
				IoC.Get<LoggingInterceptor>().Logger.InfoFormat("{0} sync Update Counter changed from {1} to {2}", Name,
				                                                _updateCounter, value);
				_updateCounter = value;
				// A counter of -1 means not synced, so syncing is blocked as well.
				if (value == -1) CanSync = false;
			}
		}

		public bool InUse { get; set; }
		public bool DoubleRfHost { get; set; }
		public bool ShouldChangeCom { get; set; }
		
		public void Save()
		{
			// Writes the unit, and through the cascade its Properties, and flushes the session at
			// once.
			ActiveRecordMediator.SaveAndFlush(this);
		}

		#region Firmware
		public void GoToBootloader()
		{
			// The single byte goes through Send, so the packet carries this unit's jump level,
			// address, channel and MseId.
			var bytes = new byte[] {165};
			Send((byte) Command.MCA_GOTO_BOOTLOADER, bytes);
			IoC.Get<ILogger>().Info("Goto BOOTLOADER command sendt.");
		}

		/// <summary>
		/// Serves a unit that has no Unit object: the packet always goes to jump level 0, address 1
		/// and channel 0 with the given MseId and payload {0, 165}. Because sequence is a local
		/// that starts at 0, every call sends sequence 1.
		/// </summary>
		public static void GoToBootloader(MlSocket mlSocket, byte mseId)
		{
			var command = (byte) Command.MCA_GOTO_BOOTLOADER;
			var data = new byte[] {0, 165};
			var jumpLevel = (byte)0; 
			var address = (byte)1; 
			int sequence = 0;
			var channel = (byte)0;

			var packet = new DataPacket
			             	{
			             		JumpLevel = jumpLevel,
			             		Address = address,
			             		Sequence = (byte) ++sequence
			             	};

			var block = new DataBlock(command)
			            	{
			            		Data = data,
			            		Channel = channel,
			            		MseId = mseId,
			            		Timestamp = DateTime.Now
			            	};

			packet.DataBlocks.Add(block);
			
			mlSocket.Write(packet);
		}

		public void ExitBootloader()
		{
			Send((byte) Command.MCA_EXIT_BOOTLOADER);
		}

		#endregion

		public virtual void RequestStatus()
		{
			// Cleared before sending so callers can watch StatusReceived for the reply; the two
			// zero bytes are the request payload.
			StatusReceived = false;
			var bytes = new byte[2];
			Send((byte) Command.MCA_REQUEST_STATUS, bytes);
		}

		public virtual void RequestData(TransmitMode transmitMode, WirelessMode wirelessMode, TransferRate transmissionRate, Recording recording, 
			DataPackageMode packageMode = DataPackageMode.Standard, RequestedDataType dataType = RequestedDataType.CalcData, 
            FileActionCommand fileActionCommand = FileActionCommand.UseStandardFileName, int toTimestamp = 0, int toTimestamp1 = 0, byte seekMode = 0)
		{
			// Subclasses adjust their settings first; in this base only the transmit mode goes
			// into the payload, while wirelessMode, transmissionRate and recording reach only
			// BeforeRequestData.
			BeforeRequestData(transmitMode, wirelessMode, transmissionRate, recording);

			var bytes = new byte[11];
			for (var t = 0; t < bytes.Length; t++)
				bytes[t] = 0;

			bytes[3] = (byte)transmitMode;

            // The jump level is the byte sum of JumpLevel and Port. Sequence is incremented first
            // and only its low 8 bits are sent, so a Sequence of 255 becomes 256 and goes out as
            // 0.
            var packet = new DataPacket
			{
				JumpLevel = (byte)(JumpLevel + Port),
				Address = Address,
				Sequence = (byte) ++Sequence
			};
            var block = new DataBlock((byte) Command.DPL_COMMAND_WI_REQUEST_STATUS)
			{
				Data = bytes,
				Channel = Channel,
				MseId = 253, // Applies to all MPUs (MSB on)
				Timestamp = DateTime.Now
			};

			packet.DataBlocks.Add(block);
			MlSocket.Write(packet);
            // Every unit on this socket that shares Port and Address records the requested mode;
            // it becomes TransmitMode only when Acknowledge sees MCS_START_COMB_DATA51 succeed.
            foreach (var t in from t in MlSocket.Units
                              where t.Value.Port == Port
                              where t.Value.Address == Address
                              select t.Value)
            {
                t._requestedTransmitMode = transmitMode;
            }
		}

		public virtual void RequestData(bool sdCard)
		{
			var data = new byte[1];
			// The single payload byte is 2 when sdCard is true and 0 otherwise.
			data[0] = sdCard ? (byte) 2 : (byte) 0;
			Send((byte) Command.MCS_START_STOP_COMB_DATA53, data);
		}

		public virtual void RequestData(MpuCommands command, MpuActions action, object[] data)
		{
		}

		public virtual void TurnOff()
		{
		}

		public virtual void Reboot()
		{
		}

		public virtual void RequestBufferSize()
		{
		}

		public virtual void Reset()
		{
		}

		public virtual void RegisterOffset(bool reset = false)
		{
		}


		/// <summary>
		/// Sends one packet per port: wired units, and wireless units flagged Online, are grouped
		/// by Port, and each unit adds its own block. Each unit overwrites the packet's JumpLevel
		/// and Address, so the last unit of a group decides where the packet goes.
		/// </summary>
		public static void RequestData(IEnumerable<Unit> units, TransmitMode transmitMode, WirelessMode wirelessMode,
		                               TransferRate transmissionRate, Recording recording)
		{
			MlSocket mlSocket = null;
			foreach (var jumpGroup in units.Where(t => !t.IsWireless || (t.IsWireless && t.Status.HasFlag(UnitStatus.Online))).GroupBy(t => t.Port))
			{
				var packet = new DataPacket();
				foreach (var u in jumpGroup)
				{
					u.BeforeRequestData(transmitMode, wirelessMode, transmissionRate, recording);

					packet.JumpLevel = (byte)(u.JumpLevel + u.Port);//u.Port 4 bits and JumpLevel 4 bits
					packet.Address = u.Address;

					var data = new byte[11];
					for (var t = 0; t < data.Length; t++)
						data[t] = 0;

					// Only wireless units put mode, rate and recording into bytes 3, 4, 5 and 7;
					// wired units send all zeros.
					if (u.IsWireless)
					{
						data[3] = (byte)transmitMode;
						data[4] = (byte)wirelessMode;
						data[5] = (byte)transmissionRate;
						data[7] = (byte)recording;
					}
					var block = new DataBlock((byte) Command.DPL_COMMAND_WI_REQUEST_STATUS)
					            	{
					            		Channel = u.Channel,
					            		Data = data,
					            		MseId = 253,
					            		Timestamp = DateTime.Now
					            	};

					packet.DataBlocks.Add(block);
					mlSocket = u.MlSocket;
				    u._requestedTransmitMode = transmitMode;

                    var copy = u;
                    foreach (var t in from t in mlSocket.Units
                                      where t.Value.Port == copy.Port
                                      where t.Value.Address == copy.Address
                                      select t.Value)
                    {
                        t._requestedTransmitMode = transmitMode;
                    }
				}
				// The socket comes from the group's last unit, and the packet is written once,
				// after all blocks of that port are added.
				if (mlSocket != null)
					mlSocket.Write(packet);
			}
		}

		/// <summary>
		/// Sweeps for units: first one request with jump level 0x20 and payload {0, 0x01}, then ten
		/// more that reuse the same packet with a zero payload, jump levels 0 to 9 and a rising
		/// sequence, 50 ms apart. The call therefore blocks for about half a second.
		/// </summary>
		public static void Probe(MlSocket mlSocket)
		{
			var packet = new DataPacket
			{
				Address = 0,
				JumpLevel = 0x20,
                Sequence = 0
			};
			var block = new DataBlock((byte) Command.MCA_REQUEST_STATUS)
			            	{
			            		Data = new byte[2] {0, 0x01},
			            		MseId = 253 // Applies to all MPUs (MSB on)
			            	};
			packet.DataBlocks.Add(block);
			mlSocket.Write(packet);

			for (byte i = 0; i < 10; i++)
			{
				System.Threading.Thread.Sleep(50);
				packet.DataBlocks[0].Command = (byte) Command.MCA_REQUEST_STATUS;
				packet.DataBlocks[0].Data = new byte[2];
				packet.JumpLevel = i;
				packet.Sequence++;
				mlSocket.Write(packet);
			}
		}

		/// <summary>
		/// Sends a single status request to all MPUs, with address 0 and the port, cast to one
		/// byte, as the jump level.
		/// </summary>
		public static void Probe(MlSocket mlSocket, int port)
		{
			var packet = new DataPacket
							{
								Address = 0,
								JumpLevel = (byte)port,
								Sequence = 0
							};
			var block = new DataBlock((byte) Command.MCA_REQUEST_STATUS)
							{
								Data = new byte[2],
								MseId = 253 // Applies to all MPUs (MSB on)
							};
			packet.DataBlocks.Add(block);
			mlSocket.Write(packet);
		}

		public void RequestRawData(bool rawData)
		{
			// Six-byte payload whose last byte is 30 when raw data is wanted and 31 otherwise.
			var b = new byte[] {0, 0, 0, 0, 5, rawData ? (byte) 30 : (byte) 31};
			Send((byte) Command.MCS_STOP_SP_DATA, b);
		}

		public virtual void Calibrate(short[] offsets, int[] gains)
		{
		}

		public void StartStopCalibration(Calibrating calibrate)
		{
			// Records the state only; nothing is sent.
			Calibrating = calibrate;
		}

		public void TimestampReseted()
		{
			// Drops sync, which through the Synced setter also sets the update counter back to -1.
			Synced = false;
		}

		public virtual void Dispose()
		{
		}

		public virtual void SetDefaultSettings()
		{
		}

		/// <summary>
		/// Sealed, so subclasses keep the default text of the type name.
		/// </summary>
		public sealed override string ToString()
		{
			return base.ToString();
		}

		public virtual bool NeedFirmwareUpdate(ushort firmwareVersion)
		{
			return false;
		}

		/// <summary>
		/// Producer side: it enqueues under the shared lock, then raises the event outside the lock
		/// so the consumer task can take it. Each call starts exactly one consumer task, which
		/// matches one Dequeue to each Enqueue.
		/// </summary>
		public void AddNewData(byte command, byte[] data, bool raw)
		{
			lock (queueLock)
			{
				DataBuffer.Enqueue(new Tuple<byte, byte[], bool>(command, data, raw));
			}
			if (NewDataRecieved != null) NewDataRecieved();
		}

		/// <summary>
		/// Acknowledgements and production info are handled here, and an invalid command throws.
		/// For any other command the result is true only when Hold is positive and differs from the
		/// command, otherwise false.
		/// </summary>
		internal virtual async Task<bool> Interpret(int command, byte[] data, bool raw)
		{
			var ackOk = true;
			switch ((Command) command)
			{
				case Command.MCA_ACKNOWLEDGE:
					return Acknowledge(data);

				case Command.DPL_COMMAND_INVALID:
					throw new Exception(string.Format("Command {0} is an unknown command for {1}", command, Name));

				case (Command) Command.MCA_GET_INFO_MULTIPLE:
					return ParseProductionData(data);

				default:
					if (Hold != null && Hold > 0 && command != Hold && command != (int) Command.MCA_ACKNOWLEDGE)
						return ackOk;
					break;
			}
			return false;
		}

		/// <summary>
		/// Ignores data and looks up a stored unit with no property filter.
		/// </summary>
		internal virtual Unit Find(UnitType unitType, byte[] data)
		{
			return Find(unitType, new List<UnitProperty>());
		}

		internal virtual bool Register(byte[] data)
		{
			// Any registration attempt marks the unit as seen now; the base always returns false.
			LastSeen = DateTime.Now;
			return false;
		}

		/// <summary>
		/// Loads stored units with the same Channel and the given type, then keeps those whose
		/// properties agree with the given list. A stored property whose name appears in the list
		/// must Compare equal; names found on only one side are ignored. The Where(property =&gt;
		/// ok) clause stops checking once a mismatch clears ok. With several matches the last one
		/// wins and its Properties list is replaced by the given list; with none, the result is
		/// null.
		/// </summary>
		protected Unit Find(UnitType unitType, List<UnitProperty> properties)
		{
			var criteria = DetachedCriteria.For<Unit>();
			criteria.Add(Restrictions.Eq("Channel", Channel));
			criteria.Add(Restrictions.Eq("UnitType", unitType));

			var units = ActiveRecordMediator<Unit>.FindAll(criteria);
			Unit unit = null;
			foreach (var u in units)
			{
				var ok = true;
				foreach (var property in
                        u.Properties.Where(property => ok).SelectMany(property => from p in properties
 where ok where property.Name == p.Name where Compare(property.Value, p.Value) == false select p, (property, p) => property))
				{
					ok = false;
				}
				if (ok)
				{
					unit = u;
					unit.Properties = properties;
				}
			}
			return unit;
		}

		protected internal virtual void Send(int command, byte[] data = null)
		{
			// A null payload becomes an empty one, so the DataBlock always gets an array.
			if (data == null) data = new byte[] {};
			var packet = new DataPacket
			             	{
			             		JumpLevel = (byte) (JumpLevel + Port),
			             		Address = Address,
			             		Sequence = (byte) ++Sequence
			             	};

			// MseId comes from the unit's type, so UnitType must be set before Send.
			var block = new DataBlock(command)
			            	{
			            		Data = data,
			            		Channel = Channel,
			            		MseId = (byte) UnitType.MseId,
			            		Timestamp = DateTime.Now
			            	};

            packet.DataBlocks.Add(block);
            
            
            MlSocket.Write(packet);
			
			
			_lastCommand = packet;
		}

		/// <summary>
		/// data[2] is the acknowledged command and data[3] the status, so the frame needs at least
		/// four bytes. Status 0 is success and may update state depending on the command; failure
		/// and busy notices return true, and the other statuses throw.
		/// </summary>
		protected virtual bool Acknowledge(IList<byte> data)
		{
			var command = data[2];
			var status = (Common.Acknowladge) data[3];
			switch (status)
			{
				case 0:
					switch (command)
					{
						case (byte) Command.MCS_START_COMB_DATA51:
							// Applies this unit's requested mode to itself and to every socket
							// unit with the same Port and Address, and clears their Busy flags.
							TransmitMode = _requestedTransmitMode;
							var unit = MlSocket.Units.Where(t => t.Value.Port == Port).Where(t => t.Value.Address == Address).Select(t => t.Value);
							foreach (var u in unit)
							{
								u.TransmitMode = _requestedTransmitMode;
								u.Status.ClearFlag(UnitStatus.Busy);
							}
							break;
						
						case (byte) Command.MCA_REQUEST_CALIBRATION_STD:
							Calibrated = true;
							break;

						case (byte) Command.BI_REQUEST_LEFT_IN:
							// A successful BI_REQUEST_LEFT_IN marks the unit synced, which also
							// turns CanSync off.
							Synced = true;
							break;

						case (byte) Command.MCA_GOTO_BOOTLOADER:
							IoC.Get<ILogger>().Info("GOTO BOOTLOADER -----------> OK");
							break;

						case 5:
							break;

						case 6:
							break;
					}
					return true;

				case Common.Acknowladge.ExecuteFailure:
					if (command == (byte) Command.MCA_GOTO_BOOTLOADER)
					{
						IoC.Get<ILogger>().Info("Compare Fault on Goto Bootloader command");
					}
					return true;

				case Common.Acknowladge.Timeout:
					throw new TimeoutException(string.Format("Timeout waiting for acknowledge for command {0} for {1}", command, Name));

				case Common.Acknowladge.OutOfRange:
					throw new Exception(string.Format("Value out of range. Command {0}, unit {1}", command, Name));

				case Common.Acknowladge.ValueNotAvailable:
					throw new Exception(string.Format("Value not available. Command {0}, unit {1}", command, Name));

				case Common.Acknowladge.UnavailableFunction:
					throw new Exception(string.Format("Function not available. Command {0}, unit {1}", command, Name));

				case Common.Acknowladge.IndexOutOfRange:
					throw new Exception(string.Format("Index out of range. Command {0}, unit {1}", command, Name));

				case Common.Acknowladge.DeviceOutOfRange:
					throw new Exception(string.Format("MSE out of range. Command {0}, unit {1}", command, Name));

				case Common.Acknowladge.GeneralFault:
					throw new Exception(string.Format("General fault. Command {0}, unit {1}", command, Name));

				case Common.Acknowladge.UnknownCommand:
					throw new Exception(string.Format("Unknown command. Command {0}, unit {1}", command, Name));

				case Common.Acknowladge.Busy:
					IoC.Get<ILogger>().Info("Acknowladge ---> DelayedStatus");
					return true;

				case Common.Acknowladge.Delayed:
					// Ignore command, exception unit is busy
					Status.ClearFlag(UnitStatus.Busy);
					Status.SetFlag(UnitStatus.Delayed);
					return true;

				default:
					throw new Exception(string.Format("Error {0} trying to acknowledge command {1} for {2}", status, command, Name));
			}
		}

		protected virtual void BeforeRequestData(TransmitMode transmitMode, WirelessMode wirelessMode, TransferRate transmissionRate, Recording recording)
		{
		}

		protected virtual void CheckStatus(byte status)
		{
		}

		protected virtual bool ParseProductionData(byte[] data)
		{
			// data[2] selects the production item and its value starts at data[3]. For item 1,
			// BitConverter reads the four bytes at indexes 3 to 6 in the machine's byte order;
			// unknown items return false.
			switch (data[2])
			{
				case 1: // Serial number
					SerialNumber = BitConverter.ToUInt32(data, 3);
					SerialNumberReceived = true;
					break;

				case 11:
					Mode1 = data[3];
					break;
				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// Equal only when both values are bytes, both ushorts or both strings with the same
		/// content; mixed or other types count as different, so an int 3 does not match a byte 3.
		/// </summary>
		private static bool Compare(object val1, object val2)
		{
			if (val1 is byte && val2 is byte) return ((byte) val1) == ((byte) val2);
			if (val1 is ushort && val2 is ushort) return ((ushort) val1) == ((ushort) val2);
			if (val1 is string && val2 is string) return ((string) val1) == ((string) val2);
			return false;
		}

		/// <summary>
		/// Shared notifier used by most setters; it raises nothing when no handler is attached.
		/// </summary>
		protected virtual void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
