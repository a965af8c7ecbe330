namespace Privivia.Net.MlNet
{
    /// <summary>
    /// An enumeration that provides the request commands to the unit to 
    /// clarify the type of data the unit should send.
    /// </summary>
    public enum RequestedDataType
    {
        /// <summary>
        /// Request command that commands the unit to send raw data
        /// </summary>
        RawData = 0,
        /// <summary>
        /// Request command that commands the unit to send calculated data
        /// </summary>
        CalcData = 1
    }
}
