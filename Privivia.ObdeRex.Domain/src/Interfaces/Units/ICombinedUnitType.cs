/*
 * Declares a combined unit type: an id, a name, a type name, a full name, a data-view type name
 * and per-channel data descriptions.
 */
namespace Privivia.ObdeRex.Domain.Interfaces.Units
{
    public interface ICombinedUnitType
    {
        /// <summary>
        /// The id, TypeName, FullName and DataDescription have no setter; only Name and
        /// DataViewTypeName can be assigned.
        /// </summary>
        int CombinedUnitTypeId { get; }

        string Name { get; set; }

        /// <summary>
        /// The type of this data, e.g. FLOAT
        /// Also serves as ViewModel name of combined unit
        /// </summary>
        string TypeName { get; }

        string FullName { get; }
        /// <summary>
        /// The view that shows the results of the combined unit
        /// The view name must end with View, it will be stripped automatically
        /// </summary>
        string DataViewTypeName { get; set; }
        /// <summary>
        /// Description of each data, e.g. "FY", "MY"
        /// </summary>
        string[] DataDescription { get; }
    }
}
