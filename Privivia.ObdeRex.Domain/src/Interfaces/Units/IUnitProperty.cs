/*
 * A named, untyped value attached to a unit, with a back-reference to its owning unit.
 */
namespace Privivia.ObdeRex.Domain.Interfaces.Units;

public interface IUnitProperty
{
    public int UnitPropertyId { get; set; }

    public IUnit Unit { get; set; }

    public string Name { get; set; }

    public object Value { get; set; }
}
