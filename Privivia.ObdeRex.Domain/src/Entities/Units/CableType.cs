/*
 * Cable pull configuration, single or double; Single is 0 and therefore the default.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public enum CableType
    {
        /// <summary>
        /// Single cable pull configuration   
        /// </summary>
        Single,
        /// <summary>
        /// Double cable pull configuration 
        /// </summary>
        Double
    }
}
