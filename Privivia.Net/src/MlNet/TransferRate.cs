using Privivia.Net.MlNet;

namespace Privivia.Net.MlNet
{
    /// <summary>
    /// A collection of communication transfer speeds that may be chosen by the Measurement Server.
    /// This collection is available in ascending order to match the argument value that the unit 
    /// expects.
    /// </summary>
    public enum TransferRate
    {
        /// <summary>
        /// Allow no transfer of data packages from the unit to the server. The purpose 
        /// of this is to allow for very low fps systems to only sample the few values that are 
        /// relevant.
        /// </summary>
        None = 0,
        /// <summary>
        /// Transfer data packages with max allowed sample frequency
        /// </summary>
        Full = 1,
        /// <summary>
        /// Transfer data at approximately 200 Hz
        /// </summary>
        Slow200Hz = 5,
        /// <summary>
        /// Transfer data at approximately 50 Hz
        /// </summary>
        Slow50Hz = 20,
        /// <summary>
        /// Transfer data at approximately 100 Hz
        /// </summary>
        Slow100Hz = 10,
    }
}
