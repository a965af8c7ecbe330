/*
 * Contract for one dated biometric record of a person, with nullable height, weight and leg
 * length, a derived Bmi, change notification and Copy.
 */
using System.ComponentModel;
using Privivia.ObdeRex.Domain.Interfaces.Person;

namespace Privivia.ObdeRex.Domain.Interfaces.Common
{
    using System;

    public interface IBiometrics
    {
        int BiometricsId { get; set; }
        float? Height { get; set; }
        float? Weight { get; set; }
        float? LegLength { get; set; }
        DateTime DateAndTime { get; set; }
        IPerson Person { get; set; }
        /// <summary>
        /// Bmi is nullable and get-only, so callers read it from the implementation and must handle
        /// null.
        /// </summary>
        float? Bmi { get; }

        event PropertyChangedEventHandler PropertyChanged;
        IBiometrics Copy();
    }
}
