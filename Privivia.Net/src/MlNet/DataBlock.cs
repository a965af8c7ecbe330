/*
 * Mutable holder for one protocol block: a command code, the MSE id and channel it refers to, and
 * its payload bytes, kept together with a Timestamp and a RetryCount. No member is validated. Data
 * stays null and Timestamp stays DateTime.MinValue until they are assigned.
 */
namespace Privivia.Net.MlNet
{
    using System;

    /// <summary>
    /// Data is the only reference member, so a serialized block carries its payload array with it.
    /// </summary>
    [Serializable]
    public class DataBlock : IDataBlock
    {
        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The command.</value>
        public int Command { get; set; }

        /// <summary>
        /// Gets or sets the MSE ID.
        /// </summary>
        /// <value>The MSE ID.</value>
        public byte MseId { get; set; }

        /// <summary>
        /// Gets or sets the channel.
        /// </summary>
        /// <value>The channel.</value>
        public byte Channel { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data { get; set; }
        
        /// <summary>
        /// Default constructor
        /// </summary>
        public DataBlock()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataBlock"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        public DataBlock(int command): this()
        {
            // Chaining to the parameterless constructor leaves every other member at its default:
            // MseId and Channel 0, Data null and RetryCount 0.
            Command = command;
        }


        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public DateTime Timestamp { get; set; }


        /// <summary>
        /// Gets or sets the retry count.
        /// </summary>
        /// <value>The retry count.</value>
        public int RetryCount { get; set; }
    }
}
