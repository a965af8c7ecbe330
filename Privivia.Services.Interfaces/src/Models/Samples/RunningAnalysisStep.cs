/*
 * Holds one step of a RunningAnalysis, linked by both RunningAnalysisId and the RunningAnalysis
 * reference; Side, from the Enums namespace this using imports, is set on each step.
 */
using Privivia.Services.Interfaces.Enums;
using System;

namespace Privivia.Services.Interfaces.Models.Samples
{
    /// <summary>
    /// Класс сбора данных для теста RunningAnalysis
    /// </summary>
    public class RunningAnalysisStep : IEntity
    {
        public Guid Id { get; set; }
        public Guid RunningAnalysisId { get; set; }
        public RunningAnalysis RunningAnalysis { get; set; }
        /// <summary>
        /// IsValid is a per-step flag, and each per-step measure is a single float with no Std
        /// partner, unlike the aggregate values in RunningAnalysis.
        /// </summary>
        public bool IsValid { get; set; }
        public float Incline { get; set; }
        public int StringNumber { get; set; }
        public float RunTimeSec { get; set; }
        public float DistanceM { get; set; }
        public float Velocity { get; set; }
        public Side Side { get; set; }
        public float ContactTimeSec { get; set; }
        public float FlightTimeSec { get; set; }
        public float StepLengthM { get; set; }
        public float StepFrequency { get; set; }
        public float Asymmetry { get; set; }
        public float LegStiffness { get; set; }
        public float VerticalStiffness { get; set; }
        public float StrideAngle { get; set; }
        public float VerticalOscillationM { get; set; }
    }
}
