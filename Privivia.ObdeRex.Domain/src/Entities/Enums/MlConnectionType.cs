/*
 * Connection kinds: None, Usb or Tcp, numbered 0 to 2.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum MlConnectionType
    {
        None,
        Usb,
        Tcp
    }
}
