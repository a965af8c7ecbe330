/*
 * Cloud upload errors with fixed values: None is 0, then an unregistered user or a user not found.
 */
namespace Privivia.ObdeRex.Domain.Entities.Enums
{
    public enum CloudUploadError
    {
        None = 0,
        UserUnregistered = 1,
        UserNotFound = 2
    }
}
