/*
 * The application's single settings record (row 1 of the Settings table, mapped by SettingsMap):
 * the link settings for the measuring units and the application-wide display and mode settings.
 * The TCP address and the version are stored as text in private members.
 */
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Shared;
using Privivia.ObdeRex.Domain.Interfaces.Shared;

namespace Privivia.ObdeRex.Domain.Entities.System;

/// <summary>
/// Serialization covers every instance field, including TcpAddr and _versionString, so the address
/// and the version persist as text.
/// </summary>
[global::System.Serializable]
public class MlSettings : ISystemSettings, ICommunicationSettings
{
    #region Private fields

    /// <summary>
    /// Holds the address as text; TcpAddress parses it again on each read.
    /// </summary>
    private string TcpAddr;

    private string _versionString;

    private SystemOfMeasurement _systemOfMeasurement;
    private LengthMeasurement _lengthMeasurement;
    private UnitOfMass _unitOfMass;
    private Language _uiCulture;
    private Terminology _terminology;
    private TimeFormat _timeFormat;
    private bool _debugMode;
    private bool _advancedMode;
    private bool _sysAdminMode;
    private NamingConvention _namingConvention;

    #endregion Private fields

    /// <summary>
    /// The backing field is NonSerialized, so subscribed handlers are not written out with the
    /// settings.
    /// </summary>
    [field: global::System.NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    #region Communication

    /// <summary>
    /// These communication values are plain auto-properties and raise no PropertyChanged when set.
    /// </summary>
    public int SettingsId { get; set; }
    public bool EnableTcp { get; set; }
    public bool AutoStartTcpServer { get; set; }
    public int TcpPort { get; set; }

    public IPAddress TcpAddress
    {
        // Null or unparsable text reads as null, and each read returns a freshly parsed IPAddress.
        get => IPAddress.TryParse(TcpAddr, out var address) ? address : null;
        // Assigning null stores null, so the next read also gives null.
        set => TcpAddr = value?.ToString();
    }

    public bool EnableUsb { get; set; }
    public bool EnableDtr { get; set; }
    public string ComPort { get; set; }
    public int ReadBufferSize { get; set; }
    public int DataErrors { get; set; }
    public int CommunicationErrors { get; set; }
    public int CommunicationTryCount { get; set; }
    public string ConnectionType { get; set; }

    #endregion Communication

    #region System

    public SystemOfMeasurement SystemOfMeasurement
    {
        get => _systemOfMeasurement;
        set { _systemOfMeasurement = value; NotifyOnPropertyChanged(); }
    }

    public LengthMeasurement LengthMeasurement
    {
        get => _lengthMeasurement;
        set { _lengthMeasurement = value; NotifyOnPropertyChanged(); }
    }

    public UnitOfMass UnitOfMass
    {
        get => _unitOfMass;
        set { _unitOfMass = value; NotifyOnPropertyChanged(); }
    }

    public Language UiCulture
    {
        get => _uiCulture;
        set { _uiCulture = value; NotifyOnPropertyChanged(); }
    }

    public Terminology Terminology
    {
        get => _terminology;
        set { _terminology = value; NotifyOnPropertyChanged(); }
    }

    public TimeFormat TimeFormat
    {
        get => _timeFormat;
        set { _timeFormat = value; NotifyOnPropertyChanged(); }
    }

    /// <summary>
    /// This type never assigns it; only it or a derived type can, through the protected setter.
    /// </summary>
    public byte[] Salt { get; protected set; }

    public bool DebugMode
    {
        get => _debugMode;
        set { _debugMode = value; NotifyOnPropertyChanged(); }
    }

    public bool AdvancedMode
    {
        get => _advancedMode;
        set { _advancedMode = value; NotifyOnPropertyChanged(); }
    }

    public bool SysAdminMode
    {
        get => _sysAdminMode;
        set { _sysAdminMode = value; NotifyOnPropertyChanged(); }
    }

    /// <summary>
    /// Like the communication values, these flags raise no change notice.
    /// </summary>
    public bool UpdatedToGuid { get; set; }
    public bool UpdatedUniversalId { get; set; }
    public bool ObsoleteTestsIsVisible { get; set; }

    /// <summary>
    /// Kept as text in the Version column; text that does not parse reads as 0.0.
    /// </summary>
    public global::System.Version Version
    {
        get => global::System.Version.TryParse(_versionString, out var version) ? version : new global::System.Version(0, 0);
        // Null stores null, which then reads back as 0.0.
        set { _versionString = value?.ToString(); NotifyOnPropertyChanged(); }
    }

    public NamingConvention NamingConvention
    {
        get => _namingConvention;
        set { _namingConvention = value; NotifyOnPropertyChanged(); }
    }

    /// <summary>
    /// Stores the running program's version; true when it differs from the stored one.
    /// </summary>
    public bool UpdateVersion()
    {
        // With no entry assembly the method returns false and the stored version stays.
        var current = Assembly.GetEntryAssembly()?.GetName().Version;
        if (current == null || current.Equals(Version))
        {
            return false;
        }

        // Goes through the property so listeners get a Version change notice.
        Version = current;
        return true;
    }

    public void SystemUpdateMode(bool isOn)
    {
        // Delegates to the SysAdminMode setter, so the change is notified like a direct
        // assignment.
        SysAdminMode = isOn;
    }

    #endregion System

    /// <summary>
    /// The organisation's logo printed in reports: the custom logo file when there is one.
    /// </summary>
    public static Bitmap GetLogoImage()
    {
        // Returns null when the file is absent; otherwise each call opens a new Bitmap, which the
        // caller owns.
        return File.Exists(Constants.CustomLogoImageFile) ? new Bitmap(Constants.CustomLogoImageFile) : null;
    }

    [NotifyPropertyChangedInvocator]
    private void NotifyOnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        // CallerMemberName fills in the calling setter's property name, e.g. "UiCulture", so
        // setters pass no argument.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
