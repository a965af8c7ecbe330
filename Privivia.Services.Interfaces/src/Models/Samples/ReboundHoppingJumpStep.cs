/*
 * Holds one step of a ReboundHoppingJump, linked both by the ReboundHoppingJump reference and by
 * ReboundHoppingJumpId; these are two independent properties.
 */
using System;

namespace Privivia.Services.Interfaces.Models.Samples
{
    /// <summary>
    /// Класс сбора данных для шага в тесте ReboundHoppingJumpStep
    /// </summary>
    public class ReboundHoppingJumpStep : IEntity
    {
        public Guid Id { get; set; }
        public ReboundHoppingJump ReboundHoppingJump { get; set; }
        public Guid ReboundHoppingJumpId { get; set; }
        /// <summary>
        /// IsValid is a per-step flag stored alongside that step's measures.
        /// </summary>
        public bool IsValid { get; set; }
        public float TimeSec { get; set; }
        public int Number { get; set; }
        public float ContactTimeSec { get; set; }
        public float FlightTimeSec { get; set; }
        public float JumpHeight { get; set; }
        public float Power { get; set; }
        public float Stiffness { get; set; }
    }
}
