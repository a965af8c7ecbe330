/*
 * Records a test's id and name, with a flag that says whether the test is OK.
 */
namespace Privivia.ObdeRex.Domain.Interfaces.System
{
    public interface ISaveTest
    {
        int Id { get; set; }
        string Name { get; set; }
        bool TestOk { get; set; }
    }
}
