/*
 * Selects how a unit frames its data packets. Standard, value 0, sends fixed-width data after the
 * header. Enhanced, value 1, adds a two-byte size field so the receiver knows the payload length.
 */
namespace Privivia.Net.MlNet
{
    public enum DataPackageMode
    {
        /// <summary>
        /// The standard mode sends data packets with a header byte 
        /// followed by 8 bit of data per data inputs on the unit.  
        /// </summary>
        Standard = 0,
        /// <summary>
        /// The enhanced mode mode sends data packets with a header 
        /// byte followed by a 2 byte definition that describe the 
        /// data size of the following data packet followed by the 
        /// data bytes
        /// </summary>
        Enhanced = 1
    }
}
