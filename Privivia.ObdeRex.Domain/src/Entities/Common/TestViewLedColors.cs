/*
 * LED colors for the test view, with NoChange at -1 and Off at 0.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum TestViewLedColors
    {
        NoChange = -1,
        Off = 0,
        Red = 1,
        Blue = 2,
        BlueBlink = 3,
        RedBlink = 4,
        Blink = 5
    }

    
}
