/*
 * Manages connections to measuring units. It connects and disconnects, keeps the connected Units
 * and AdditionalUnits, reports changes through events such as UnitConnected, UnitStatusChanged and
 * SystemSynced, and resets timestamps across units. Flags such as Polling, Testing, StartingUp and
 * ResetFlag hold state that callers read and set, and INotifyPropertyChanged lets views observe
 * them. Connect, ResetTimestamp, SearchAndConnect and ConnectOnStartUp return Task; the other
 * methods are synchronous.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Events.EventHandlers;
using Privivia.ObdeRex.Domain.Entities.Units;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using System.ComponentModel;

namespace Privivia.ObdeRex.Domain.Interfaces.Shared;

public interface INetProxy : INotifyPropertyChanged
{
    ICollection<IUnit> Units { get; }
    ICollection<IUnit> AdditionalUnits { get; }
    int AggregateUnitStatus { get; }
    bool Polling { get; set; }

    bool Testing { get; set; }
    bool AskedTestView { get; set; }
    bool ResetFlag { get; set; }
    bool ShouldAskBeforeReset { get; set; }
    bool StartingUp { get; set; }

    /// <summary>
    /// Synchronizing and RunningMode have only getters, so callers can observe them but not set
    /// them.
    /// </summary>
    bool Synchronizing { get; }
    bool PreventOfflineStatus { get; set; }

    bool PreventUsbOfflineStatus { get; set; }  
    string WifiInterfaceId { get; set; }
    string LastUsedSsid { get; set; }

    ApplicationRunningMode RunningMode { get; }

    MlConnectionType MlConnectionType { get; }

    /// <summary>
    /// Returns Task&lt;bool&gt;, so callers await the outcome; extraDevice and selectedPort default
    /// to false.
    /// </summary>
    Task<bool> Connect(bool extraDevice = false, string port = "", bool selectedPort = false);
    /// <summary>
    /// Disconnect can be given a specific IMlSocket; all three parameters are optional.
    /// </summary>
    void Disconnect(bool cleanup = false, IMlSocket mlSocket = null, bool mainSocket =  false);

    event UnitConnectedEventHandler UnitConnected;
    event UnitDisconnectedEventHandler UnitDisconnected;
    event UnitStatusChangedEventHandler UnitStatusChanged;
    event UnitUpdateRequiredEventHandler UnitUpdateRequired;
    event BootloaderConnectedEventHandler BootloaderConnected;
    event TimestampResetedEventHandler TimestampReset;
    event SystemSyncedEventHandler SystemSynced;
    event RfHostConnectionsChangedEventHandler RfHostConnectionsChanged;

    Task ResetTimestamp(bool forceReset);

    void Remove(IUnit unit);

    bool UnitsSynced(IEnumerable<IUnit> unitCollection);

    void HandleException(Exception exception, int counter);

    void WhoAreYou(int port = -1);

    void EnableStatusCheck();
    void DisableStatusCheck();

    bool AnyUnsyncedUnits();

    List<RfHost> GetAllRfHosts();

    Task SearchAndConnect();
    void ConnectToSelectedDevice(string port);

    Task ConnectOnStartUp();

    void UpdateRunningModeOnWiFi();
}
