/*
 * Exposes the template or the test that an object offers for exchange; both are nullable, so
 * either may be absent.
 */
using Privivia.ObdeRex.Domain.Interfaces.Protocol;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using Privivia.ObdeRex.Domain.Interfaces.Tests;

namespace Privivia.ObdeRex.Domain.Interfaces.System;

public interface IExportable
{
    ITemplate? ExchangeTemplate { get; }

    ITestBase? ExchangeTestBase { get; }
}
