/*
 * Same data-sync unit as Dsu, but both constructors set the last port number to 2 instead of 10
 * and leave it without children.
 */
using System;
using System.Net.Sockets;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    [Serializable]
    public class DsuLite : Dsu
    {
        public DsuLite()
        {
            _lastPortNumber = 2;
            Children = null;
        }

        public DsuLite(IMlSocket mlSocket)
            : base(mlSocket)
        {
            _lastPortNumber = 2;
            Children = null;
        }
    }
}
