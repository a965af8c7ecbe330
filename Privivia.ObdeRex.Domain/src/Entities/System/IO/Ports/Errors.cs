/*
 * Internal error codes whose values match the Win32 codes of the same names; ERROR_SUCCESS is 0
 * and so the default.
 */
namespace Privivia.ObdeRex.Domain.Entities.System.IO.Ports
{
    internal enum Errors
    {
        ERROR_SUCCESS = 0,
        ERROR_FILE_NOT_FOUND = 2,
        ERROR_ACCESS_DENIED = 5,
        ERROR_INVALID_HANDLE = 6
    }
}
