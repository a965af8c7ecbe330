/*
 * Describes a kind of device unit: its names, the type it maps to, its default transfer rate and
 * recording, its group, identifiers and test types. It also keeps comma-separated data
 * descriptions and units and exposes them as arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ceras;
using Caliburn.Micro;

using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Sensors;
using Privivia.ObdeRex.Domain.Interfaces.Tests;
using Privivia.ObdeRex.Domain.Interfaces.Units;


namespace Privivia.ObdeRex.Domain.Entities.Units
{
    public class UnitType : IUnitType
    {
        private const string AssemblyName = "Privivia.ObdeRex.Domain.Entities.Units.{0}, Privivia.ObdeRex.Domain";
        private string _typeName;

        public int UnitTypeId { get; private set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Fills TypeName into the fixed namespace-and-assembly pattern, so TypeName WebcamUnit
        /// gives Privivia.ObdeRex.Domain.Entities.Units.WebcamUnit, Privivia.ObdeRex.Domain.
        /// </summary>
        public string FullName => string.Format(AssemblyName, _typeName);
        public string TypeName
        {
            get => _typeName;
            set => _typeName = value;
        }

        public string DataViewTypeName { get; set; }

        /// <summary>
        /// Ceras.Include marks this private member for Ceras serialization.
        /// </summary>
        [Ceras.Include]
        private string DataDescriptionString { get; set; }
        [Ceras.Include]
        private string DataUnitString { get; set; }

        public TransferRate DefaultTransferRate { get; private set; }
        public Recording DefaultRecording { get; private set; }
        public bool ListUnit { get; set; }
        public UnitTypesGroups UnitTypeGroup { get; private set; }

        /// <summary>
        /// Splits on commas and drops entries starting with x:, so Force,x:Raw,Time gives Force and
        /// Time; the backing string must be set before this is read.
        /// </summary>
        public string[] DataDescription => DataDescriptionString.Split(',').Where(split => !split.StartsWith("x:")).ToArray();
        public string[] DataUnit =>  DataUnitString.Split(',').Where(split => !split.StartsWith("x:")).ToArray();

        public byte MseId { get; private set; }
        public byte MainboardId { get; private set; }
        public IList<ITestType> TestTypes {  get; private set; }

        /// <summary>
        /// Two unit types are equal when they share UnitTypeId, whatever their other fields hold.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is UnitType unit))
            {
                return false;
            }

            return unit.UnitTypeId == UnitTypeId;
        }

        public override int GetHashCode()
        {
            return UnitTypeId.GetHashCode();
        }
    }
}
