/*
 * An I/O error of the serial port that keeps the Win32 error code it failed with (2: the port,
 * a file, was not found), so the link can tell a pulled cable from other errors.
 */
namespace Privivia.ObdeRex.Domain.Entities.System.IO
{
    public class IOException : global::System.IO.IOException
    {
        public IOException(string message)
            : base(message)
        {
        }

        public IOException(string message, int errorCode)
            : base(message, errorCode)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
