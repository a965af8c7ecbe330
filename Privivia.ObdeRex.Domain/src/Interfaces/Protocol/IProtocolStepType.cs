/*
 * Names a kind of protocol step by id, display name and type name; IProtocolStep refers to one,
 * and IAppDataManager looks them up by id.
 */
namespace Privivia.ObdeRex.Domain.Interfaces.Protocol
{
    public interface IProtocolStepType
    {
        int ProtocolStepTypeId { get; set; }
        string Name { get; set; }
        string TypeName { get; set; }
    }
}
