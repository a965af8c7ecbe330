/*
 * Holds application-wide settings: measurement system, length and mass units, UI language,
 * terminology, time format, naming convention, and debug, advanced and system administrator mode
 * flags. It also tracks database update state through UpdatedToGuid, UpdatedUniversalId and
 * Version. Changes are observable through INotifyPropertyChanged.
 */
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Enums;

namespace Privivia.ObdeRex.Domain.Interfaces.Shared
{
    public interface ISystemSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// The public modifier on interface members changes nothing, because they are public
        /// anyway.
        /// </summary>
        public SystemOfMeasurement SystemOfMeasurement { get; set; }

        public LengthMeasurement LengthMeasurement { get; set; }

        public UnitOfMass UnitOfMass { get; set; }

        public Language UiCulture { get; set; }

        public Terminology Terminology { get; set; }

        public TimeFormat TimeFormat { get; set; }

        /// <summary>
        /// Salt has only a getter, so the array cannot be replaced through this interface, but its
        /// bytes can still be written.
        /// </summary>
        public byte[] Salt { get; }

        public bool DebugMode { get; set; }

        public bool AdvancedMode { get; set; }

        public bool SysAdminMode { get; set; }

        public bool UpdatedToGuid { get; set; }

        public bool UpdatedUniversalId { get; set; }

        public bool ObsoleteTestsIsVisible { get; set; }

        public Version Version { get; set; }

        NamingConvention NamingConvention { get; set; }

        public bool UpdateVersion();

        void SystemUpdateMode(bool isOn);

    }

    /// <summary>
    /// Declared beside the settings in this namespace; Default is value 0.
    /// </summary>
    public enum Terminology
    {
        Default,
        Medical,
        Sports,
        Research

    }
}
