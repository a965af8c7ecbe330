/*
 * SDI unit stored under discriminator 254. It adds only constructors, so all of its behaviour
 * comes from Dsu, and the socket constructor passes the socket straight through.
 */
namespace Privivia.ObdeRex.Units
{
    using System;

    using MoreLinq;

    using Privivia.Common;
    using Privivia.Net.MlNet;

    using JetBrains.Annotations;

    using Castle.ActiveRecord;

    /// <summary>
    /// Class describing an SDI 
    /// </summary>
    [Serializable, ActiveRecord(DiscriminatorValue = "254")]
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
