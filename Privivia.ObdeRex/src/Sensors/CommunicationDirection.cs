/*
 * InputOutput, 0x03, is the Input bit 0x01 plus bit 0x02.
 */
namespace Privivia.ObdeRex.Sensors
{
    public enum CommunicationDirection
    {
        Input = 0x01,
        InputOutput = 0x03
    }
}
