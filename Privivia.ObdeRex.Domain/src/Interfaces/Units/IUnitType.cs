/*
 * Describes a kind of unit: its names, identifiers, group and the default transfer rate and
 * recording that a unit of this type starts from.
 */
using Privivia.ObdeRex.Domain.Entities.Units;

namespace Privivia.ObdeRex.Domain.Interfaces.Units;

public interface IUnitType
{

    int UnitTypeId { get; }
    
    string Name { get; set; }
    
    string FullName { get; }
    
    string TypeName { get; }

    string DataViewTypeName { get; set; }

    TransferRate DefaultTransferRate { get; }

    Recording DefaultRecording { get; }

    string[] DataDescription { get; }

    string[] DataUnit { get; }

    byte MseId { get; }

    byte MainboardId { get; }

    UnitTypesGroups UnitTypeGroup { get; }

    /// <summary>
    /// Every object already has a public Equals(object), so this member adds no requirement beyond
    /// object.Equals.
    /// </summary>
    bool Equals(object obj);
}
