/*
 * Holds one IsometricStrength test record as a BaseSample subclass; Side and RfdMethod come from
 * the Enums namespace that this using imports.
 */
using Privivia.Services.Interfaces.Enums;

namespace Privivia.Services.Interfaces.Models.Samples
{
    /// <summary>
    /// Класс сбора данных для теста IsometricStrength
    /// </summary>
    public class IsometricStrength : BaseSample
    {
        public int TestSite { get; set; }
        public System.Guid ExerciseId { get; set; }
        public Side Side { get; set; }
        public int Threshold { get; set; }
        public float MaximalForce { get; set; }
        public float TimeToMaxForceSec { get; set; }
        public float Rfd { get; set; }
        public RfdMethod RfdMethod { get; set; }
        /// <summary>
        /// RfdFixedLow and RfdFixedHigh are ints, while the related RfdWindowSec is a float.
        /// </summary>
        public int RfdFixedLow { get; set; }
        public int RfdFixedHigh { get; set; }
        public float RfdWindowSec { get; set; }
    }
}
