/*
 * Holds one LoadJump test record as a BaseSample subclass; Side is the enum imported here,
 * TestSite is an int, and the remaining measures are floats.
 */
using Privivia.Services.Interfaces.Enums;

namespace Privivia.Services.Interfaces.Models.Samples
{
    /// <summary>
    /// Класс сбора данных для теста LoadJump
    /// </summary>
    public class LoadJump : BaseSample
    {
        public int TestSite { get; set; }
        public Side Side { get; set; }
        public float ExternalLoadKg { get; set; }
        public float FlightTimeM { get; set; }
        public float JumpHeightM { get; set; }
        public float Power { get; set; }
    }
}
