namespace Privivia.Net.MlNet
{
    /// <summary>
    /// A collection of setup arguments that the Measurement Server may provide to the
    /// Bluetooth Bus Adapter. These setup arguments target the datalog function. 
    /// This collection is available in ascending order to match the argument 
    /// value that the unit expects.
    /// </summary>
    /// <remarks>These selections are only applicable to the expanded pro edition of the Bus Manager</remarks>
    public enum Recording
    {
        /// <summary>
        /// Provides instructions to the unit to discontinue recording data to mass storage.
        /// </summary>
        Off = 0,
        /// <summary>
        /// Start recording to a new file
        /// </summary>
        On = 1,
        /// <summary>
        /// Append data to the end of the previously recorded file
        /// </summary>
        OnWithAppend = 2
    }
}
