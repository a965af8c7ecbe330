/*
 * Lists the transmit mode arguments sent to units. The values follow the unit's codes rather than
 * a dense count: no member has the value 1, so Stop is 0 and AutoSend starts at 2. The three send
 * modes differ only in resolution.
 */
using Privivia.Net.MlNet;

namespace Privivia.Net.MlNet
{
    /// <summary>
    /// A collection of transmit mode control commands that the measurement server may issue
    /// to the respective units. This collection is available in
    /// ascending order to match the argument value that the unit expects.
    /// </summary>
    public enum TransmitMode
    {
        /// <summary>
        /// Command message indicating to the device to stop its current transmission mode.
        /// </summary>
        Stop = 0,       
        /// <summary>
        /// A command message indicting to the unit to start sending data messages with
        /// low resolution of the data input.
        /// </summary>
        AutoSend = 2,
        /// <summary>
        /// A command message indicting to the unit to start sending data messages with
        /// high resolution of the data input.
        /// </summary>
        AutoSendFast = 3,
        /// <summary>
        /// A command message indicting to the unit to start sending data messages with
        /// raw resolution of the data input .
        /// </summary>
        /// <remarks>The raw mode is not allowed in metabolic measurements.</remarks>
        AutoSendRaw = 4,
        /// <summary>
        /// Value 5, the code after the three send modes, named for leaving the current mode
        /// unchanged. SetupCommand uses 255 for the same idea, so the two enums are not
        /// interchangeable.
        /// </summary>
        DoNotChange = 5
    }
}
