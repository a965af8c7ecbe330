/*
 * Handler signature that passes a Unit along with its current and required integer values.
 */
using Privivia.Net.MlNet;

namespace Privivia.ObdeRex
{
	public delegate void UnitUpdateRequiredEventHandler(Unit unit, int current, int required);
}
