/*
 * Wraps one exported item for data exchange: its container type, id, name and version, flags for
 * system and database-updater content, and the payload as a byte array.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;

namespace Privivia.ObdeRex.Domain.Interfaces.System;

public interface IExchangeContainer
{
    ExchangeContainerType ContainerType { get; set; }

    string ExportId { get; set; }

    string ExportName { get; set; }

    string Version { get; set; }
    bool System { get; set; }

    bool DbUpdater { get; set; }

    byte[] ExportData { get; set; }
}
