/*
 * Handler signature that receives the Unit reported as connected.
 */
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex
{
	public delegate void UnitConnectedEventHandler(Unit unit);
}
