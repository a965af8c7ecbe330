// Stand-in for Microsoft.Win32.SystemEvents: the power-mode event of the session; this host does not suspend the program, so it is raised only by whoever reports a power change.
using System;

namespace Microsoft.Win32
{
    public enum PowerModes
    {
        Resume = 1,
        StatusChange = 2,
        Suspend = 3
    }

    public class PowerModeChangedEventArgs : EventArgs
    {
        public PowerModeChangedEventArgs(PowerModes mode)
        {
            Mode = mode;
        }

        public PowerModes Mode { get; }
    }

    public delegate void PowerModeChangedEventHandler(object sender, PowerModeChangedEventArgs e);

    public static class SystemEvents
    {
        public static event PowerModeChangedEventHandler PowerModeChanged;

        /// <summary>Reports a change of the power mode to the subscribers.</summary>
        public static void OnPowerModeChanged(PowerModes mode)
        {
            PowerModeChanged?.Invoke(null, new PowerModeChangedEventArgs(mode));
        }
    }
}
