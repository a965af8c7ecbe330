/*
 * Kinds of dictionary change: added, removed, modified or cleared, numbered 0 to 3.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum DictionaryChangeType
    {
        Added,
        Removed,
        Modified,
        Cleared
    }
}
