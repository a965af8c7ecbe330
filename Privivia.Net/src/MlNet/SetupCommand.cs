namespace Privivia.Net.MlNet
{
    /// <summary>
    /// An enumeration of commands that can be issued to a unit during setup prepare (<see cref="MessageError.NoError"/>
    /// or setup start messages (<see cref="MessageError.SetupStart"/>).
    /// </summary>
    /// <remarks>This class will be obsolete when the new setup has been finished.</remarks>
    public enum SetupCommand
    {
        /// <summary>
        /// Command message indicating to the device to stop its current input.
        /// </summary>
        Stop = 0,
        /// <summary>
        /// Command message indicting to the device that the current input status 
        /// should be maintained.
        /// </summary>
        DontChange = 255
    }
}
