using System;

namespace Privivia.Services.Interfaces.Models.Samples
{
    /// <summary>
    /// Класс сбора данных для шага в тесте Speed
    /// </summary>
    public class SpeedStep : IEntity
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Each split belongs to one Speed record through SpeedId.
        /// </summary>
        public Guid SpeedId { get; set; }
        public Speed Speed { get; set; }
        public float RunTimeSec { get; set; }
        public float DistanceM { get; set; }
        /// <summary>
        /// IntervalVelocity and AverageVelocity are stored per split alongside its time and
        /// distance.
        /// </summary>
        public float IntervalVelocity { get; set; }
        public float AverageVelocity { get; set; }
    }
}
