/*
 * Declares the argument codes used to configure units, together with a typed property-change
 * contract. Each member's numeric value is the argument the unit receives, so members carry
 * explicit values and the gaps are kept. WirelessMode jumps from DataFileAction at 6 to
 * CommandToUnit at 10. MpuActions runs from 0x10 to 0x15 and then takes 0x40, 0x42 and 0x44, and
 * MpuCommands holds only 58 and 60. Renumbering or reordering any member would change what the
 * unit is told.
 */
using System;
using Privivia.ObdeRex.Messages;

namespace Privivia.Net.MlNet
{
    /// <summary>
    /// An interface for setting up the calibration parameters of a unit.  
    /// </summary>
    public enum Calibrating
    {
        /// <summary>
        /// Stop the calibration of the unit. This value also sets the default for
        /// MPU based measurments.
        /// </summary>
        Off = 0,
        /// <summary>
        /// Start the calibration of the unit.
        /// </summary>
        On = 1
    }
    /// <summary>
    /// Selects whether the data sent from the unit is divided into single or two cables
    /// </summary>
    public enum CableType
    {
        /// <summary>
        /// Single is 0 and Double is 1, so a cast from a stored or received byte maps straight onto
        /// these two cases. Any other value gives an unnamed enum value rather than an error.
        /// </summary>
        Single = 0, Double = 1
    }
    /// <summary>
    /// A collection of wireless mode control argument codes that the measurement
    /// server may issue to the respective units. This collection is available in
    /// ascending order to match the argument value that the unit expects.
    /// </summary>
    public enum WirelessMode
    {
        /// <summary>
        /// Control argument code for the unit to skip the command and 
        /// do nothing.
        /// </summary>
        Skip = 0,
        /// <summary>
        /// Control argument code for the unit to stop its
        /// wireless communication.
        /// </summary>
        Stop = 1,
        /// <summary>
        /// Control argument code for the unit to start its
        /// wireless communication.
        /// </summary>
        Start = 2,
        /// <summary>
        /// Control argument code for the unit to start sending 
        /// its buffered data.
        /// </summary>
        Send = 3,
        /// <summary>
        /// Control argument code for the unit to buffer 
        /// size.
        /// </summary>
        BufferSize = 4,
        /// <summary>
        /// Control argument code for the unit to receive  
        /// setup command.
        /// </summary>
        SendSetup = 5,
        /// <summary>
        /// Control argument for the unit to perform data 
        /// file action to define how the unit should respond 
        /// to file management related control code from the 
        /// Measurement  Server.
        /// </summary>
        DataFileAction = 6,
        /// <summary>
        /// Control argument code for the unit to receive  
        /// generic command to be processed by the unit's 
        /// main software template implementation.
        /// </summary>
        CommandToUnit = 10
    }
    /// <summary>
    /// A collection of the selectable actions that the unit's app can provide to its
    /// user. The purpose of an action is to inform the runtime requests from the user
    /// while the software is running.
    /// </summary>
    public enum MpuActions
    {
        /// <summary>
        /// Optional app's action accessible by user.
        /// </summary>
        Action10 = 0x10,
        /// <summary>
        /// Optional app's action accessible by user.
        /// </summary>
        Action11 = 0x11,
        /// <summary>
        /// Optional app's action accessible by user.
        /// </summary>
        Action12 = 0x12,
        /// <summary>
        /// Optional app's action accessible by user.
        /// </summary>
        Action13 = 0x13,
        /// <summary>
        /// Optional app's action accessible by user.
        /// </summary>
        Action14 = 0x14,
        /// <summary>
        /// Optional app's action accessible by user.
        /// </summary>
        Action15 = 0x15,
        /// <summary>
        /// Optional app's action accessible by user.
        /// </summary>
        Action40 = 0x40,
        /// <summary>
        /// Optional app's action accessible by user.
        /// </summary>
        Action42 = 0x42,
        /// <summary>
        /// Optional app's action accessible by user.
        /// </summary>
        Action44 = 0x44
    }
    /// <summary>
    /// A collection of the path commands that the unit's app can receive from 
    /// a command line shell. The purpose of a command is to 
    /// receive datain a shell in the units main software template. It will allows the user to 
    /// provide or request data while the the unit is running.
    /// </summary>
    public enum MpuCommands
    {
        /// <summary>
        /// Unused path command which will cause a syntax warning
        /// in the shell if used.
        /// </summary>
        Command58 = 58,
        /// <summary>
        /// Unused path command which will cause a syntax warning
        /// in the shell if used.
        /// </summary>
        Command60 = 60
    }

    /// <summary>
    /// Takes the sender first and a PropertyChangedExtendedEventArgs&lt;T&gt; second, so the
    /// argument type is fixed by the same T the subscriber declares.
    /// </summary>
    public delegate void PropertyChangedExtendedEventHandler<T>(object sender, PropertyChangedExtendedEventArgs<T> e);

    /// <summary>
    /// Implemented by types that raise PropertyChanged with the generic arguments above. The event
    /// shares its name with the one in INotifyPropertyChanged, so a type implementing both
    /// interfaces needs an explicit implementation for one of them.
    /// </summary>
    public interface INotifyPropertyChangedExtended<T>
    {
        /// <summary>
        /// Subscribers receive arguments typed by the same T as the interface.
        /// </summary>
        event PropertyChangedExtendedEventHandler<T> PropertyChanged;
    }
}
