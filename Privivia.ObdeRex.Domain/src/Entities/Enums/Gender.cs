/*
 * Gender starts at Male = 1, so default(Gender) is 0 and matches no member.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum Gender
{
    Male = 1,
    Female,
}
