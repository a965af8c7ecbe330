/*
 * Pin direction with explicit values, Input 0x01 and Output 0x03; no member is 0, so
 * default(CommunicationDirection) names neither direction.
 */
namespace Privivia.ObdeRex.Domain.Entities.Sensors
{
    /// <summary>
    ///     here the idea is that we have a pin configured as input or output 
    ///     will be sure that has to be checked but for example for MPU it says that the input cannot be pulsed 
    /// </summary>
    public enum CommunicationDirection
    {
        Input = 0x01,
        Output = 0x03
    }
}
