/*
 * Carries a nullable ITemplate, so an exchange object may have no template.
 */
using Privivia.ObdeRex.Domain.Interfaces.Template;

namespace Privivia.ObdeRex.Domain.Interfaces.Shared;

public interface IExchangeObject
{
    ITemplate? Template { get; set; }
}
