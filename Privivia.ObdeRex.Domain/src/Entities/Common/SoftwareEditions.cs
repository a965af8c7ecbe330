/*
 * Edition levels: Demo and Corrupted are negative, Standard is 10 and Professional is 20.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common
{
    public enum SoftwareEditions
    {
        Corrupted = -3,
        Demo = -2,
        Standard = 10,
        Professional = 20,
        Mocap
    }
}
