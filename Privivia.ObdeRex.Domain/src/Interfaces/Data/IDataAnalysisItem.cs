/*
 * Contract for an analysis item that raises ShouldBeClosed and exposes close-button and edit
 * flags.
 */
using System;

namespace Privivia.ObdeRex.Domain.Interfaces.Data
{
    public interface IDataAnalysisItem
    {
        event EventHandler ShouldBeClosed;
        bool CloseButtonIsVisible { get; set; }
        bool CanEdit { get; set; }
    }
}
