/*
 * Transfer channels: none, wireless, USB, Wi-Fi or Bluetooth, numbered 0 to 4.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum DataTransferTypes
    {
        None,
        Wireless,
        Usb,
        WiFi,
        Bluetooth,
    }
}
