/*
 * Name order: first name first (0) or last name first (1).
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum NamingConvention
    {
        FirstNameFirst,
        LastNameFirst
    }
}
