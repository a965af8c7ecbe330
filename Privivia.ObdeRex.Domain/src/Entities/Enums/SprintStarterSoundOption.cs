/*
 * Picks one of four start sounds, numbered Option1 = 0 through Option4 = 3.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum SprintStarterSoundOption
{
    Option1, Option2, Option3, Option4
}
