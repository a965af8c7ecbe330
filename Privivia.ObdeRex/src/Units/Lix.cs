/*
 * RfHost variant stored under discriminator 315. It keeps all the inherited production data
 * handling and overrides JumpLevel to always read 0 and ignore writes.
 */
namespace Privivia.ObdeRex.Units
{
    using System;

    using Privivia.Net.MlNet;

    using JetBrains.Annotations;

    using Castle.ActiveRecord;

    [Serializable]
    [ActiveRecord(DiscriminatorValue = "315")]
    public sealed class Lix : RfHost
    {
        public Lix() { }

        public Lix([NotNull] MlSocket mlSocket)
            : base(mlSocket) { }

        public override byte JumpLevel
        {
            get { return 0; }
            set { }
        }
    }
}
