/*
 * Records one sensor crossing during a run as serializable values, and can produce a copy of
 * itself through ICloneable.
 */
using System;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    /// <summary>
    /// Фотоячейка для спринт-бега
    /// </summary>
    [Serializable]
    public class SprintCell : ICloneable
    {
        public int Timestamp { get; set; }  //отсчёт времени в мс с начала бега
        public int Index { get; set; }  //номер фотоячейки
        public float Dist { get; set; }  //протяжённость участка от одной ячейки до другой
        public byte Edge { get; set; }  //признак переднего или заднего фронта для пересечения ФЯ
        public int LapNumber { get; set; }    //номер круга
        public int RunNumber { get; set; }    //номер пробежки
        /// <summary>
        /// MemberwiseClone makes a shallow copy; because every property is a value type, the copy
        /// shares nothing with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
