/*
 * Contract for the device connection manager. It exposes the attached units and raises events when
 * a unit connects, disconnects, changes status or needs an update, when a bootloader appears, when
 * timestamps reset and when the system syncs. Callers switch polling, testing and status checks on
 * or off.
 */
using System;
using System.Collections.Generic;
using Privivia.Net;
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex
{
	public interface INetProxy
	{
		event UnitConnectedEventHandler UnitConnected;
		event UnitDisconnectedEventHandler UnitDisconnected;
		event UnitStatusChangedEventHandler UnitStatusChanged;
		event UnitUpdateRequiredEventHandler UnitUpdateRequired;
		event BootloaderConnectedEventHandler BootloaderConnected;
		event TimestampResetedEventHandler TimestampReseted;
		event SystemSyncedEventHandler SystemSynced;
		ICollection<Unit> Units { get; }
		ICollection<Unit> AdditionalUnits { get; }
		int AggregateUnitStatus { get; }
		bool Polling { get; set; }
		bool Testing { get; set; }
		bool Asked { get; set; }
		bool ResetFlag { get; set; }
		bool ShouldAskBeforeReset { get; set; }
		bool StartingUp { get; set; }
		bool Synchronizing { get; set; }
		/// <summary>
		/// extraDevice defaults to false and port to an empty string, so a bare Connect() call
		/// compiles and uses both defaults.
		/// </summary>
		void Connect(bool extraDevice = false, string port = "");
		void Disconnect();
		void ResetTimestamp();
		void Remove(Unit unit);
		bool UnitsSynced(IEnumerable<Unit> unitCollection);
		void HandleException(Exception exception, int counter);
		bool AnyUnsyncedUnits();
		void WhoAreYou();
		void EnableStatusCheck();
		void DisableStatusCheck();		
	}
}
