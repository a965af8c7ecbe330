/*
 * The enumerator half of DeviceInfo: walks its four texts in declaration order.
 */
using System.Collections;

namespace Privivia.ObdeRex.Domain.Entities.Net
{
    public partial class DeviceInfo
    {
        public IEnumerator GetEnumerator()
        {
            yield return Name;
            yield return Description;
            yield return Port;
            yield return HardwareId;
        }
    }
}
