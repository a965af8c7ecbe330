/*
 * SDI unit stored under discriminator 254. It adds only constructors, so all of its behaviour
 * comes from Dsu, and the socket constructor passes the socket straight through.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    using global::System;

    using MoreLinq;

    using Privivia.ObdeRex.Domain.Entities.Common;
    using Privivia.ObdeRex.Domain.Entities.Net.MlNet;

    using JetBrains.Annotations;

    /// <summary>
    /// Class describing an SDI 
    /// </summary>
    [Serializable]
    public sealed class Sdi : Dsu
    {
        public Sdi() { }

        /// <summary>
        /// Creation of an sdi type unit object
        /// </summary>
        /// <param name="mlSocket">A specific ObdeRex socket</param>
        public Sdi([NotNull] MlSocket mlSocket)
            : base(mlSocket) { }
    }
}
