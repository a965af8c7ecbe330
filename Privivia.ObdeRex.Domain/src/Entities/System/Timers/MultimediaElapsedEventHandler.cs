/*
 * Sender-plus-args callback raised with MultimediaElapsedEventArgs when a multimedia timer
 * elapses.
 */
namespace Privivia.ObdeRex.Domain.Entities.System.Timers
{
    public delegate void MultimediaElapsedEventHandler(object sender, MultimediaElapsedEventArgs e);
}
