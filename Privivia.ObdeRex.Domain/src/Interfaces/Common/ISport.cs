/*
 * Contract linking a person to a sport type with a personal record: its text, date, distance, top
 * velocity and distance type.
 */
namespace Privivia.ObdeRex.Domain.Interfaces.Common
{
    using System;
    using Privivia.ObdeRex.Domain.Interfaces.Person;

    public interface ISport
    {
        int SportId { get; set; }
        string Pr { get; set; }
        DateTime PrDate { get; set; }
        /// <summary>
        /// PrDistance and PrMaxVelocity are non-nullable floats, so an unset value reads as zero.
        /// </summary>
        float PrDistance { get; set; }
        float PrMaxVelocity { get; set; }
        string PrDistanceType { get; set; }

        IPerson Person { get; set; }
        ISportType SportType { get; set; }
    }
}
