/*
 * Describes a combined unit type by name, a soft-sensor class name turned into an
 * assembly-qualified type name, and a comma-separated data description.
 */
using System;
using System.Linq;
using Privivia.ObdeRex.Domain.Interfaces.Units;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
  /// <summary>
  /// Unit type. Base class for all specific combined unit types.
  /// When unit is referenced, it represents a specific unit.
  /// </summary>
  [Serializable]
  public class CombinedUnitType : ICombinedUnitType
  {
    public int CombinedUnitTypeId { get; protected set; }
    public string Name { get; set; }
              
    const string ASSEMBLY_NAME = "Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors.{0}, Privivia.ObdeRex.Domain";

    private string typeName { get; set; }
    public string TypeName
    {
      get => typeName;
      set => typeName = value;
    }

    public string FullName
    {
      // For example, TypeName Foo gives
      // Privivia.ObdeRex.Domain.Entities.Sensors.SoftSensors.Foo, Privivia.ObdeRex.Domain.
      get => string.Format(ASSEMBLY_NAME, typeName);
    }

    public string DataViewTypeName { get; set; }

    private string DataDescriptionString { get; set; }

    public string[] DataDescription
    {
      // For example, x:Time,Force,Power gives Force and Power; entries are not trimmed, and a null
      // string gives null.
      get => DataDescriptionString?.Split(',').Where(split => !split.StartsWith("x:")).ToArray();
    }
    }
}
