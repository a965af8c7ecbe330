/*
 * Persists a unit type record through Castle ActiveRecord: each [Property] member maps to a
 * column, and the ORM fills the private setters when rows load. The comma-separated
 * DataDescription and DataUnit columns are exposed as arrays with entries marked "x:" filtered
 * out. The stored short type name is expanded into an assembly-qualified name for resolving the
 * unit data class. Two instances are equal whenever their primary keys match.
 */
using System;
using System.Linq;
using Castle.ActiveRecord;
using Privivia.ObdeRex.Messages;

namespace Privivia.Net.MlNet
{
    /// <summary>
    /// Represents the combination of the ergometry unit bus data and the combination of the software types
    /// set within a specific unit (non-generic sub types).
    /// </summary>
    [ActiveRecord, Serializable]
    public class UnitType
    {
        /// <summary>
        /// A format string representing the full name of the type that contain unit data.
        /// </summary>
        private const string AssemblyName = "Privivia.ObdeRex.Units.{0}, Privivia.ObdeRex.Units";

        /// <summary>
        /// Gets the id of the UnitType.
        /// </summary>
        [PrimaryKey]
        public int UnitTypeId { get; private set; }

        /// <summary>
        /// Gets or sets descriptive text. This property is only to be used for presentation purposes i.e. This property does 
        /// not contain any significance for program operation.
        /// </summary>
        [Property]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name of the data class. This is only the name of the type, not the full name.
        /// </summary>
        [Property]
        private string typeName { get; set; }

        /// <summary>
        /// Gets the full name of the type that contains the unit data for this unit type.
        /// </summary>
        public string FullName
        {
            // Inserts the short name into the format. A typeName of "Sensor" yields
            // "Privivia.ObdeRex.Units.Sensor, Privivia.ObdeRex.Units", which is the
            // namespace-qualified type followed by its assembly name, the form Type.GetType
            // accepts.
            get { return string.Format(AssemblyName, typeName); }
        }

        /// <summary>
        /// Gets the name of the unit data type.
        /// </summary>
        public string TypeName
        {
            get { return typeName; }
        }

        /// <summary>
        /// Gets or sets the name of data view type.
        /// This property typically contains the type name and namespace.
        /// </summary>
        [Property("`DataViewTypeName`"), System.Reflection.Obfuscation]
        public string DataViewTypeName { get; set; }

        /// <summary>
        /// Gets or sets the string of data descriptions.
        /// </summary>
        [System.Reflection.Obfuscation, Property("`DataDescription`")]
        private string DataDescriptionString { get; set; }

        /// <summary>
        /// Comma-separated units stored in the DataUnit column. Entry i describes entry i of
        /// DataDescriptionString, so both lists must mark the same positions with the "x:" prefix
        /// for the filtered arrays to stay aligned.
        /// </summary>
        [Property("DataUnit")]
        private string DataUnitString { get; set; }

        /// <summary>
        /// Gets the default whether the data packages to be transferred
        /// over the TransferRate.
        /// </summary>
        [Property]
        public TransferRate DefaultTransferRate { get; private set; }

        /// <summary>
        /// Gets the default settings for if the unit must record the ergometry data to mass storage.
        /// </summary>
        [Property]
        public Recording DefaultRecording { get; private set; }

        /// <summary>
        /// Gets a set of strings that describes the data that is sent as a data package from 
        /// the Unit to the Server.
        /// </summary>
        public string[] DataDescription
        {
            get
            {
                // Splits on commas without trimming. A stored value of "Force,x:Raw,Speed" yields
                // ["Force", "Speed"], but " x:Raw" with a leading space would be kept. A null
                // column throws here.
                var split = DataDescriptionString.Split(',');
                return split.Where(split1 => !split1.StartsWith("x:")).ToArray();
            }
        }

        /// <summary>
        /// Gets a set of strings that indicates the denomination of the corresponding value within 
        /// the DataDescription.
        /// </summary>
        public string[] DataUnit
        {
            get
            {
                // Uses the same filter as DataDescription, so "N,x:mV,m/s" gives ["N", "m/s"].
                string[] split = DataUnitString.Split(',');
                return split.Where(split1 => !split1.StartsWith("x:")).ToArray();
            }
        }

        /// <summary>
        /// Gets the ObdeRex Sub Environment (MSE) device id for this unit type.
        /// </summary>
        [Property]
        public byte MseId { get; private set; }

        /// <summary>
        /// Gets the mainboard device id for the unit specified by this type.
        /// </summary>
        [Property]
        public byte MainboardId { get; private set; }

        /// <summary>
        /// Equality rests only on UnitTypeId. Two loaded copies of the same row compare equal even
        /// if their other properties differ, and two unsaved instances that both still hold the
        /// default id also compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;

            var unitType = obj as UnitType;
            if (unitType == null) return false;

            return unitType.UnitTypeId == UnitTypeId;
        }   

        /// <summary>
        /// Returns a hash code derived from UnitTypeId, consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return UnitTypeId.GetHashCode();
        }
    }
}
