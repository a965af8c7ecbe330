/*
 * Contract for one person's injury record: title, body side, description, code, how it happened
 * and during what, the injury and treatment dates, treated and selected flags, and change
 * notification.
 */
using System;
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Person;

namespace Privivia.ObdeRex.Domain.Interfaces.Common
{
    public interface IInjury
    {
        int InjuryId { get; set; }
        string InjuryTitle { get; set; }
        BodySide Side { get; set; }
        string Description { get; set; }
        /// <summary>
        /// These three dates are non-nullable DateTime, so an unset date reads as DateTime.MinValue
        /// rather than null.
        /// </summary>
        DateTime InjuryDate { get; set; }
        DateTime TreatmentStart { get; set; }
        DateTime TreatmentEnd { get; set; }
        string Code { get; set; }
        IPerson Person { get; set; }
        HowInjured InjuryOccasion { get; set; }
        InjuredDoing InjuryCause { get; set; }
        bool Treated { get; set; }
        bool IsSelected { get; set; }
        
        event PropertyChangedEventHandler PropertyChanged;
    }
}
