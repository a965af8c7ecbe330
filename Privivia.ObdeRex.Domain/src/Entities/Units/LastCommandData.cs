/*
 * Mutable record with no validation; any caller can reassign every property.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public class LastCommandData
    {
        public int Command { get; set; }
        /// <summary>
        /// Null until set, so readers must handle a missing payload.
        /// </summary>
        public byte[]? Data { get; set; }
        public bool Retried { get; set; }
    }
}
