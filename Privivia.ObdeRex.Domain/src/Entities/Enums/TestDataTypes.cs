/*
 * Distinguishes a single test data record from a multi-test data record, numbered 0 and 1.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum TestDataTypes
    {
        TestDataBase,
        MultiTestData
    }
}
