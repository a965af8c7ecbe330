/*
 * Contract for a connection socket that keeps the network units reached through it, reads and
 * deserialises incoming packets from a stream or a hub, writes outgoing packets, and manages
 * enrolment, registration and clock sync of those units. Units sit in a concurrent dictionary
 * keyed by uint, so several threads can read and update it without outside locks. One unit can be
 * chosen as the data unit for online data by MseId. Exceptions and newly connected units are
 * reported through events, not return values.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Interfaces.Net.MlNet
{
    /// <summary>
    /// Units is get-only, so callers cannot swap the dictionary, but they can add and remove
    /// entries because ConcurrentDictionary is mutable.
    /// </summary>
    public interface IMlSocket
    {
        /// <summary>
        /// Handlers receive the exception together with an integer counter, the same signature the
        /// communicator contracts use.
        /// </summary>
        event ExceptionEventHandler ExceptionThrown;
        /// <summary>
        /// Each newly connected unit is handed over as an IUnit.
        /// </summary>
        event UnitConnectedEventHandler UnitConnected;
        
        // Holds the network address and port of the remote end connected to.
        IPEndPoint IPEndPoint { get; set; }

        // Holds the collection of network units:
        // Sensor, hubs (various) & terminals (USB Host connected via USB).
        // It is a ConcurrentDictionary, so there is no need for thread synchronization outside.
        // To work around device errors (i.e. detached usb cable) during thread updates:
        // 1.) Units are removed from collection by an explicit call of RemoveUnit()
        // 2.) All threads will be stopped before removing following classes...
        ConcurrentDictionary<uint, IUnit> Units { get; }

        // Inverts the LogRaw media state for dynamic switching
        // This property is currently used in the MainViewModel to start and stop logging during OnOff Switch press
        bool LogOutgoingPackets { get; set; }

        /// <summary>
        /// Port here is a string, whereas the communicator contracts type their Port as object.
        /// </summary>
        string Port { get; }

        /// <summary>
        /// DataUnit is get-only, so SetDataUnit is the way to change it through this interface.
        /// </summary>
        IUnit DataUnit { get; }

        /// <summary>
        /// AllSynced is a read-only summary, while CheckSync works on whatever collection is
        /// passed, for example Units.Values, so callers choose which units are checked.
        /// </summary>
        bool AllSynced { get;  }
        /// <summary>
        /// Comparing LastDataParsingTime with the current time shows how long ago incoming data was
        /// last parsed.
        /// </summary>
        DateTime LastDataParsingTime { get; }

        // <summary>
        //     Close and dispose local socket
        // </summary>
        void Close();

        // <summary>
        //     Used by Enroll Page to setup MLE's
        //     Should be called after profiles are loaded and calibration data requested via the Rf Host           
        //     "isDataUnit" an input parameter identifying that this unit should be used for online data assigned using MseId  
        // </summary>
        // <param name="unit"></param>
        // <param name="mseId"></param>
        void SetDataUnit(IUnit unit, byte mseId);

        // <summary>
        //     Requests the Rf Host to start enrolling
        // </summary>
        void EnableEnroll();

        // <summary>
        //     Requests the Rf Host to stop enrolling
        // </summary>
        void DisableEnroll();

        // <summary>
        //    Reads local network socket data stream within 
        //    available local socket data is read
        //    packets are deserialize into incoming packet.
        // </summary>
        void Read(Stream stream);

        /// <summary>
        ///    Reads local network socket data stream and deserialize packets.
        /// </summary>
        void Read(NetworkStream stream);

        /// <summary>
        /// Overloads are chosen at compile time: a NetworkStream argument binds to the
        /// NetworkStream overload, but the same object held in a Stream variable binds to
        /// Read(Stream). This overload takes only a fromHub flag, so it reads from a source the
        /// implementation already holds.
        /// </summary>
        void Read(bool fromHub);

        // <summary>
        //     Sends outgoing packet through local socket.
        // </summary>
        void Write(IDataPacket dataPacket);

        // <summary>
        //     On reset of timestamp (for example, if difference is big)
        //     all timestamped data is discarded to avoid having spikes / missing data 
        //     In general this should not happen often (i.e. maybe once per 30 minutes
        //     for test lasting longer than 30 minutes) so impact must be quite minimal
        // </summary>
        void SyncTimerReseted();

        // <summary>
        //    Reset system clock based on settings.
        // </summary>
        void SystemSysncedHandler();

        // <summary>
        //     Link for UI to communicate with RF-host
        //     Unit is typically PVM
        //     The result is sent back by event
        // </summary>
        void EnrollRequest(byte address, byte jumpLevel, byte port);

        // <summary>
        //     Calculates sync failure for all but ignored sensors.
        // </summary>
        //  <returns>True if all units are in sync.</returns>
        bool CheckSync(global::System.Collections.Generic.IEnumerable<IUnit> unitCollection);

        // <summary>
        ///    Map unit with jump level, port and address with MSE ID.
        /// </summary>
        void UpdateEnrollTable((bool enroll, byte jumpLevel, byte port, byte lastAddress) unitData);

        // <summary>
        /// middle man to other objects reset/clear list
        /// </summary>
        void ResetList();

        /// <summary>
        /// Both registration methods take the unit concerned and return nothing, so their outcome
        /// reaches callers through events or unit state.
        /// </summary>
        void FinishRegistration(IUnit unit);
        void TerminateRegistration(IUnit unit);
    }
}
