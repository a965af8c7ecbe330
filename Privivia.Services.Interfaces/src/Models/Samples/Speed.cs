/*
 * Holds one Speed test record as a BaseSample subclass; SpeedStep rows refer back to it by SpeedId
 * and a Speed reference.
 */
namespace Privivia.Services.Interfaces.Models.Samples
{
    /// <summary>
    /// Класс сбора данных для теста Speed
    /// </summary>
    public class Speed : BaseSample
    {
        public int TestSite { get; set; }
        public System.Guid ExerciseId { get; set; }
        /// <summary>
        /// ExternalLoadKg and TotalLoadKg are stored separately, and nothing in this class derives
        /// one from the other.
        /// </summary>
        public float ExternalLoadKg { get; set; }
        public float TotalLoadKg { get; set; }
        public int StartMode { get; set; }
        public string Condition { get; set; }
        public int RestTimeSec { get; set; }
        public float LapLengthM { get; set; }
        public int Laps { get; set; }
        /// <summary>
        /// TotalDistanceM is stored as its own value, not computed from LapLengthM and Laps.
        /// </summary>
        public float TotalDistanceM { get; set; }
        public float PeakVelocity { get; set; }
        public float TimeToPeakVelocitySec { get; set; }
        public float DistanceToPeakVelocityM { get; set; }
        public float PeakEnergy { get; set; }
        public float TauSec { get; set; }
        public string TestType { get; set; }
    }
}
