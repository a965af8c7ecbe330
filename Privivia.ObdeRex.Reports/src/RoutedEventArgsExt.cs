/*
 * Adds a batch-export flag to WPF routed event arguments.
 */
using System.Windows;

namespace Privivia.ObdeRex.Reports
{
    public class RoutedEventArgsExt : RoutedEventArgs
    {
        /// <summary>
        /// False unless set when the event is raised.
        /// </summary>
        public bool IsBatchExport { get; set; }
    }
}
