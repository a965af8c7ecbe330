/*
 * Holds one RunningAnalysis test record as a BaseSample subclass made only of auto-properties;
 * RunningAnalysisStep rows refer back to it. Most measures come in R, L and Tot forms, each
 * followed by a Std partner, with unit suffixes such as Sec and M in the names.
 */
namespace Privivia.Services.Interfaces.Models.Samples
{
    /// <summary>
    /// Класс сбора данных для теста RunningAnalysis
    /// </summary>
    public class RunningAnalysis : BaseSample
    {
        public int TestSite { get; set; }
        public System.Guid ExerciseId { get; set; }
        public string Condition { get; set; }
        public string TestType { get; set; }
        public float ContactTimeRSec { get; set; }
        public float ContactTimeRStdSec { get; set; }
        public float ContactTimeLSec { get; set; }
        public float ContactTimeLStdSec { get; set; }
        public float ContactTimeTotSec { get; set; }
        /// <summary>
        /// Named ContactTimeTolStdSec, with Tol rather than Tot; any code that matches properties
        /// by name must use this exact spelling.
        /// </summary>
        public float ContactTimeTolStdSec { get; set; }
        public float FlightTimeRSec { get; set; }
        public float FlightTimeRStdSec { get; set; }
        public float FlightTimeLSec { get; set; }
        public float FlightTimeLStdSec { get; set; }
        public float FlightTimeTotSec { get; set; }
        public float FlightTimeTotStdSec { get; set; }
        /// <summary>
        /// Step length spells out Right and Left, unlike the R and L used by the neighbouring
        /// groups.
        /// </summary>
        public float StepLengthRightM { get; set; }
        public float StepLengthRightStdM { get; set; }
        public float StepLengthLeftM { get; set; }
        public float StepLengthLeftStdM { get; set; }
        public float StepLengthTotM { get; set; }
        public float StepLengthTotStdM { get; set; }
        public float StepFrequencyR { get; set; }
        public float StepFrequencyRStd { get; set; }
        public float StepFrequencyL { get; set; }
        public float StepFrequencyLStd { get; set; }
        public float StepFrequencyTot { get; set; }
        public float StepFrequencyTotStd { get; set; }
        public float LegStiffnessR { get; set; }
        public float LegStiffnessRStd { get; set; }
        public float LegStiffnessL { get; set; }
        public float LegStiffnessLStd { get; set; }
        public float LegStiffnessTot { get; set; }
        public float LegStiffnessTotStd { get; set; }
        public float VerticalStiffnessR { get; set; }
        public float VerticalStiffnessRStd { get; set; }
        public float VerticalStiffnessL { get; set; }
        public float VerticalStiffnessLStd { get; set; }
        public float VerticalStiffnessTot { get; set; }
        public float VerticalStiffnessTotStd { get; set; }
        public float StrideAngleR { get; set; }
        public float StrideAngleRStd { get; set; }
        public float StrideAngleL { get; set; }
        public float StrideAngleLStd { get; set; }
        public float StrideAngleTot { get; set; }
        public float StrideAngleTotStd { get; set; }
        /// <summary>
        /// VerticalStiffnessRightM stands apart from the VerticalStiffness R/L/Tot group above,
        /// carries an M suffix and has no Std partner.
        /// </summary>
        public float VerticalStiffnessRightM { get; set; }
        /// <summary>
        /// Vertical oscillation mixes forms: VerticalOscRM and VerticalOscLStdM use R and L, while
        /// VerticalOscLeftM spells out Left.
        /// </summary>
        public float VerticalOscRM { get; set; }
        public float VerticalOscRStdM { get; set; }
        public float VerticalOscLeftM { get; set; }
        public float VerticalOscLStdM { get; set; }
        public float VerticalOscTotM { get; set; }
        public float VerticalOscTotStdM { get; set; }
        /// <summary>
        /// Asymmetry is kept only as a total and a Std value, with no R or L split.
        /// </summary>
        public float AsymmetryTotal { get; set; }
        public float AsymmetryStd { get; set; }
    }
}
