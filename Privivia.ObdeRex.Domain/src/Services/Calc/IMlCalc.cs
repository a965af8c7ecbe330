/*
 * Marks a calculation object that a test keeps among its calculated data objects and that is
 * stored with the test's offline sensor data.
 */
namespace Privivia.ObdeRex.Domain.Services.Calc
{
    public interface IMlCalc
    {
    }
}
