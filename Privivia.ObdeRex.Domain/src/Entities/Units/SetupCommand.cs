/*
 * Setup command values: Stop is 0 and DontChange is 255, the largest byte value.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public enum SetupCommand
    {
        Stop = 0,
        DontChange = 255
    }
}
