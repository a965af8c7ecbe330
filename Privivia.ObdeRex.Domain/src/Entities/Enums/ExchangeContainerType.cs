/*
 * The content kind of an exchange container: none, a person or a test.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum ExchangeContainerType
    {
        None,
        Person,
        Test
    }
}
