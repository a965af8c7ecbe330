/*
 * Names the scope of a service; DataBase is the only member and has the value 0.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums;

public enum ServiceScope
{
    DataBase
}
