/*
 * Arguments of a multimedia timer's elapsed event.
 */
namespace Privivia.ObdeRex.Domain.Entities.System.Timers
{
    public class MultimediaElapsedEventArgs : global::System.EventArgs
    {
    }
}
