/*
 * Starter modes with explicit values, where NotInUse = -1 sits below None = 0, the default for
 * unset fields.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum SprintStarterMode
{
    NotInUse = -1,
    None = 0,
    Basic = 1,
    Osg = 2,
    Og = 3
}
