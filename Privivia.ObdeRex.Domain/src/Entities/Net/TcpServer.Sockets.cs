/*
 * The second half of TcpServer: a server reads no files, and its socket is that of the first
 * connected unit.
 */
using System.Linq;
using Privivia.ObdeRex.Domain.Interfaces.Net.MlNet;

namespace Privivia.ObdeRex.Domain.Entities.Net
{
    public partial class TcpServer
    {
        public void GetFileData()
        {
        }

        public IMlSocket GetMlSocket()
        {
            lock (_connectedSockets)
            {
                return _connectedSockets.FirstOrDefault()?.MlSocket;
            }
        }
    }
}
