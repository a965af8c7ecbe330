/*
 * Assembly-internal result of parsing: a one-byte command and its payload bytes, together with a
 * Raw flag and a StartDate integer.
 */
namespace Privivia.Net.MlNet
{
    /// <summary>
    /// Parsed data MLP
    /// </summary>
    internal class ParsedData
    {
        /// <summary>
        /// Gets or sets the command.
        /// </summary>
        /// <value>The command.</value>
        public byte Command { get; set; }


        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public byte[] Data { get; set; }

        public bool Raw { get; set; }

        public int StartDate { get; set; }
    }
}
