/*
 * Handler signature that receives the Unit reported as disconnected.
 */
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex
{
	public delegate void UnitDisconnectedEventHandler(Unit unit);
}
