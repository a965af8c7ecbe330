/*
 * Holds one Gaitphase test record as a BaseSample subclass made only of auto-properties, so it
 * carries no logic or validation. Most measures are float pairs of a value and its Sd counterpart.
 * Phase measures also repeat in L and R variants plus a single Asym value.
 */
namespace Privivia.Services.Interfaces.Models.Samples
{
    /// <summary>
    /// Класс сбора данных для теста Gaitphase
    /// </summary>
    public class GaitPhase : BaseSample
    {
        /// <summary>
        /// TestSite is an int while ExerciseId is a Guid; StepCount is the only other integer
        /// field.
        /// </summary>
        public int TestSite { get; set; }
        public System.Guid ExerciseId { get; set; }
        public string Condition { get; set; }
        public int StepCount { get; set; }
        /// <summary>
        /// Each value property is followed by its Sd partner, which has the same name plus the Sd
        /// suffix.
        /// </summary>
        public float GaitSpeed { get; set; }
        public float GaitSpeedSd { get; set; }
        public float Cadence { get; set; }
        public float CadenceSd { get; set; }
        public float GaitCycleTimeSec { get; set; }
        public float GaitCycleTimeSdSec { get; set; }
        public float DoubleSupport { get; set; }
        public float DoubleSupportSd { get; set; }
        public float LoadResponse { get; set; }
        public float LoadResponseSd { get; set; }
        public float FlatFoot { get; set; }
        public float FlatFootSd { get; set; }
        public float PreSwing { get; set; }
        public float PreSwingSd { get; set; }
        public float Swing { get; set; }
        public float SwingSd { get; set; }
        public float LoadResponseL { get; set; }
        public float LoadResponseLSd { get; set; }
        public float LoadResponseR { get; set; }
        public float LoadResponseRSd { get; set; }
        /// <summary>
        /// Asym fields have no Sd partner, so each L/R group has five properties: L, LSd, R, RSd
        /// and Asym.
        /// </summary>
        public float LoadResponseAsym { get; set; }
        public float FlatFootL { get; set; }
        public float FlatFootLSd { get; set; }
        public float FlatFootR { get; set; }
        public float FlatFootRSd { get; set; }
        public float FlatFootAsym { get; set; }
        public float PreSwingL { get; set; }
        public float PreSwingLSd { get; set; }
        public float PreSwingR { get; set; }
        public float PreSwingRSd { get; set; }
        public float PreSwingAsym { get; set; }
        public float SwingL { get; set; }
        public float SwingLSd { get; set; }
        public float SwingR { get; set; }
        public float SwingRSd { get; set; }
        public float SwingAsym { get; set; }
        /// <summary>
        /// StepLength comes only in the L/R form, with no combined value such as the phase measures
        /// above have.
        /// </summary>
        public float StepLengthL { get; set; }
        public float StepLengthLSd { get; set; }
        public float StepLengthR { get; set; }
        public float StepLengthRSd { get; set; }
        public float StepLengthAsym { get; set; }
    }
}
