/*
 * Describes a sport and how its personal record is labelled and formatted, including whether a
 * distance value is required.
 */
using Privivia.ObdeRex.Domain.Interfaces.Common;
using System;

namespace Privivia.ObdeRex.Domain.Entities.Common;

[Serializable]
public class SportType : ISportType
{
    #region Public Properties

    public int SportTypeId { get; set; }

    public string Name { get; set; }

    public string PrTypeName { get; set; }

    public string PrStringFormat { get; set; }

    public bool PrRequiresDistance { get; set; }

    #endregion Public Properties
}
