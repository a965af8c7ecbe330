/*
 * Holds one SquatCounterMovementJump record as a BaseSample subclass; unlike every other
 * BaseSample subclass here, it has no TestSite of its own, and JumpType is a free string.
 */
using Privivia.Services.Interfaces.Enums;

namespace Privivia.Services.Interfaces.Models.Samples
{
    /// <summary>
    /// Класс сбора данных для теста SquatCounterMovementJump
    /// </summary>
    public class SquatCounterMovementJump : BaseSample
    {
        public Side Side { get; set; }
        public string JumpType { get; set; }
        public float FlightTimeSec { get; set; }
        public float JumpHeightM { get; set; }
        public float Power { get; set; }
    }
}
