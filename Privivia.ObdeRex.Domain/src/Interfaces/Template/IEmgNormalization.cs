/*
 * Stores an EMG normalization for one person and one muscle, with its time, norm value and an int
 * Mvc; IPerson.Normalizations holds a list of these.
 */
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Person;

namespace Privivia.ObdeRex.Domain.Interfaces.Template
{
    public interface IEmgNormalization
    {
        int EmgNormalizationId { get; set; }

        IPerson Person { get; set; }

        IMuscle Muscle { get; set; }

        DateTime DateAndTime { get; set; }

        double NormValue { get; set; }

        int Mvc { get; set; }

        /// <summary>
        /// MuscleName is a separate string, kept beside the IMuscle reference.
        /// </summary>
        string MuscleName { get; set; }
    }
}
