/*
 * Radio host unit that adds only its constructors to RfHost and a JumpLevel that always reads 0
 * and drops writes.
 */
using Privivia.ObdeRex.Domain.Entities.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    [global::System.Serializable]
    public sealed class Lix : RfHost
    {
        /// <summary>
        /// Emtpy Constructor
        /// </summary>
        public Lix()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <remarks>ml rehab + net</remarks>
        /// <param name="mlSocket">rehab net socket</param>
        public Lix(MlSocket mlSocket) : base(mlSocket)
        {
        }

        /// <summary>
        /// JumpLevel
        /// </summary>
        public override byte JumpLevel
        {
            get
            {
                // Always 0; the setter below is empty, so assigned levels are lost.
                return 0;
            }
            set
            {
                
            }
        }
    }
}
