using Privivia.ObdeRex.Domain.Interfaces.Protocol;

namespace Privivia.ObdeRex.Domain.Interfaces.Person;

/// <summary>
/// Links one person to one protocol, with a collection id and a checked flag; IProtocol.OpenedBy
/// holds a list of these links.
/// </summary>
public interface IPersonProtocol
{

    int PersonProtocolId { get; set; }

    IPerson Person { get; set; }

    IProtocol Protocol { get; set; }

    long CollectionId { get; set; }

    bool Checked { get; set; }
}
