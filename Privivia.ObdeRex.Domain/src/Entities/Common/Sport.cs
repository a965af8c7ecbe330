/*
 * Links a person to a sport type and stores a personal record for it as text, date, distance,
 * inferred maximum velocity and distance type.
 */
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;
using System;

namespace Privivia.ObdeRex.Domain.Entities.Common;

[Serializable]
public class Sport : ISport
{
    #region Public Properties

    public int SportId { get; set; }

    /// <summary>
    /// This is the short text that shows up in the PR view.
    /// </summary>
    public string Pr { get; set; }

    public DateTime PrDate { get; set; }

    /// <summary>
    /// This is used in cases where the PR is number only (eg. Long jump measured in cm.).
    /// </summary>
    public float PrDistance { get; set; }

    /// <summary>
    /// This is for storing the max velocity value inferred from the PR.
    /// </summary>
    public float PrMaxVelocity { get; set; }

    public string PrDistanceType { get; set; }

    public IPerson Person { get; set; }

    public ISportType SportType { get; set; }

    #endregion Public Properties
}
