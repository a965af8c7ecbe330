/*
 * Sender-plus-args callback raised when the selection of tests changes.
 */
using Privivia.ObdeRex.Domain.Entities.Events.EventArgs;

namespace Privivia.ObdeRex.Domain.Entities.Events.EventHandlers
{
    public delegate void TestsSelectionChangedEventHandler(object sender, TestSelectionChangedEventArgs args);
}
