/*
 * GPS signal status with fixed values 0, 1 and 2, so stored or sent numbers keep their meaning
 * even if the members are reordered.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum GpsSignalStatus
    {
        /// <summary>
        /// No data
        /// </summary>
        NoData = 0,

        /// <summary>
        /// Not available (searching)
        /// </summary>
        NotAvailable = 1,

        /// <summary>
        /// Available
        /// </summary>
        Available = 2
    }
}
