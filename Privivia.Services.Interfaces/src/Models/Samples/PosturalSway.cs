/*
 * Holds one PosturalSway test record as a BaseSample subclass; Condition and TestType are free
 * strings, DurationSec is an int, and every measure is a float.
 */
namespace Privivia.Services.Interfaces.Models.Samples
{
    /// <summary>
    /// Класс сбора данных для теста PosturalSway
    /// </summary>
    public class PosturalSway : BaseSample
    {
        public int TestSite { get; set; }
        public System.Guid ExerciseId { get; set; }
        public string Condition { get; set; }
        public string TestType { get; set; }
        public int DurationSec { get; set; }
        public float Area { get; set; }
        public float Alignment { get; set; }
        public float PathMm { get; set; }
        public float MeanCopMm { get; set; }
        public float CopStdMm { get; set; }
        public float PathVel { get; set; }
        /// <summary>
        /// Ap and Ml variants follow for path, path velocity, range and frequency; range and
        /// frequency have no combined value, unlike PathMm and PathVel.
        /// </summary>
        public float PathApMm { get; set; }
        public float PathMlMm { get; set; }
        public float PathVelAp { get; set; }
        public float PathVelMl { get; set; }
        public float RangeApMm { get; set; }
        public float RangeMlMm { get; set; }
        public float FrequencyAp { get; set; }
        public float FrequencyMl { get; set; }
    }
}
