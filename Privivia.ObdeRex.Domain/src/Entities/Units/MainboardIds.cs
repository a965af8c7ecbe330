/*
 * Mainboards of the range sensors (Constants MB_LDU02_*), whose Wi-Fi module is checked.
 */
using Privivia.ObdeRex.Domain.Entities.Shared;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public enum MainboardIds
    {
        RangeSens1 = Constants.MB_LDU02_89,
        RangeSens2 = Constants.MB_LDU02_24
    }
}
