using System;

namespace Privivia.Services.Interfaces.Models.Samples
{
    /// <summary>
    /// Класс сбора данных для тeста JointCode
    /// </summary>
    public class JointCode : IEntity
    {
        /// <summary>
        /// Plain entity with only a description, not derived from BaseSample.
        /// </summary>
        public Guid Id { get; set; }
        public string Description { get; set; }
    }
}
