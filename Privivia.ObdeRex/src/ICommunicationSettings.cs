/*
 * Gathers the options for reaching devices over TCP or a serial COM port, with read-buffer size,
 * error counts and a retry count, all writable by callers.
 */
using System.Net;

namespace Privivia.ObdeRex
{
	public interface ICommunicationSettings
	{
		bool EnableTcp { get; set; }
		bool AutoStartTcpServer { get; set; }
		int TcpPort { get; set; }
		IPAddress TcpAddress { get; set; }
		bool EnableUsb { get; set; }
		bool EnableDtr { get; set; }
		string ComPort { get; set; }
		int ReadBufferSize { get; set; }
		int DataErrors { get; set; }
		int CommunicationErrors { get; set; }
		int CommunicationTryCount { get; set; }
	}
}
