/*
 * Plain serializable holder of one light-gate sensor's state, index and layout unit.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Entities.Template;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    /// <summary>
    /// Объект фотоэлемента
    /// </summary>
    [Serializable]
    public class PhotocellObj
    {
        public CellStates CellState { get; set; }
        /// <summary>
        /// Set independently of CellState; this class never copies one into the other.
        /// </summary>
        public CellStates PrevCellState { get; set; }
        public TemplateUnit TempUnit { get; set; }
        public int Index { get; set; }
    }
}
