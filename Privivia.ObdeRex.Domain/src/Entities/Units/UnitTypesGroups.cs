/*
 * Unit type groups numbered 0 to 13 in declared order, then Dfg pinned at 15, so 14 has no name.
 */
namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public enum UnitTypesGroups
    {
        None, Encoder,ForceSensor,ForcePlate,Imu,Emg,Egm,ContactGrid,PhotocellLegacy,Laser,Trigger,TappingPad,Pvm,Photocell, Dfg = 15
    }
}
