/*
 * Declares User, which has no members and no behaviour.
 */
namespace Privivia.ObdeRex.Domain.Entities.Common;

public class User
{
}
