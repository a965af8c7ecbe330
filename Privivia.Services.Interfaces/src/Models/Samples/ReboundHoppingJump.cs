/*
 * Holds one ReboundHoppingJump test record as a BaseSample subclass; ReboundHoppingJumpStep rows
 * point back to it through both a navigation property and an id.
 */
using Privivia.Services.Interfaces.Enums;

namespace Privivia.Services.Interfaces.Models.Samples
{
    /// <summary>
    /// Класс сбора данных для теста ReboundHoppingJump
    /// </summary>
    public class ReboundHoppingJump : BaseSample
    {
        public int TestSite { get; set; }
        public Side Side { get; set; }
        public string JumpType { get; set; }
        /// <summary>
        /// Condition is an int here, whereas the other sample classes store Condition as a string.
        /// </summary>
        public int Condition { get; set; }
        public bool FixedDuration { get; set; }
        public float SetDurationSec { get; set; }
        public int JumpCount { get; set; }
        public float TotalJumpTimeSec { get; set; }
        public float AvgFlightTimeSec { get; set; }
        public float AvgJumpHeightM { get; set; }
        public float AvgPower { get; set; }
        public float AvgStiffness { get; set; }
        public float Frequency { get; set; }
        public float PlyometricQuotient { get; set; }
        public float FatigueTc { get; set; }
        public float FatigueHcg { get; set; }
        public float EffortLevel { get; set; }
        /// <summary>
        /// SpeedEndurance is kept as four separate fields suffixed 15s, 30s, 45s and 60s rather
        /// than as a collection.
        /// </summary>
        public float SpeedEndurance15s { get; set; }
        public float SpeedEndurance30s { get; set; }
        public float SpeedEndurance45s { get; set; }
        public float SpeedEndurance60s { get; set; }
    }
}
