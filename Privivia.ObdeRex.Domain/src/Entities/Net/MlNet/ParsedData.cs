/*
 * Internal holder for one parsed item: a command byte, its payload, a raw flag and an integer
 * start date.
 */
namespace Privivia.ObdeRex.Domain.Entities.Net.MlNet
{
    class ParsedData
    {
        public ParsedData()
        {
            
        }

        public byte Command { get; set; }
        
        public byte[] Data { get; set; }
        
        public bool Raw { get; set; }

        public int StartDate { get; set; }
    }
}
