/*
 * Selects which template units a delete removes: all of them, the primary or secondary ones, or
 * the primary ones minus one unit kind.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum TemplateUnitsToDelete
    {
        All,
        Primary,
        Secondary,
        PrimaryExceptPhotocells,
        PrimaryExceptContactGrid,
        PrimaryExceptStartSprint
    }
}
