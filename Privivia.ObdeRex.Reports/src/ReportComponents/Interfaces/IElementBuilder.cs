/*
 * Contract for rendering one report element into a QuestPDF layout container.
 */
using QuestPDF.Infrastructure;

namespace Privivia.ObdeRex.Reports.ReportComponents.Interfaces;

public interface IElementBuilder
{
    void BuildContainer(IContainer container, IReportElement element);
}
