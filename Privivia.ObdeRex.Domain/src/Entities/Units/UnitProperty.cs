/*
 * Stores one named unit setting as a UTF-8 JSON byte array that holds the value's runtime type
 * name and the value itself. DbValue exposes those raw bytes for persistence, while Value encodes
 * them on set and decodes them on get back into a byte, ushort or bool.
 */
using System;
using System.Text;
using Privivia.ObdeRex.Domain.Interfaces.Units;
using Newtonsoft.Json;

namespace Privivia.ObdeRex.Domain.Entities.Units
{
    [Serializable]
    public class UnitProperty : IUnitProperty
    {
        private byte[] _dbValue;

        public int UnitPropertyId { get; set; }
        public IUnit Unit { get; set; }
        public string Name { get; set; }

        public object Value
        {
            get
            {
                if (_dbValue == null)
                {
                    return null;
                }

                object result = null;
                // Newtonsoft leaves TheValue as a JSON primitive such as a long, so each case
                // parses its string form. A stored byte 5 reads back as long 5, then "5", then
                // byte 5, while 300 fails byte.TryParse and gives null.
                PropertyValue propertyValues = JsonConvert.DeserializeObject<PropertyValue>(Encoding.UTF8.GetString(_dbValue));


                // Only the lowered type names byte, uint16, ushort, boolean and bool are decoded; any other
                // name returns null.
                switch (propertyValues.TypeOfValue.ToLower())
                {
                    case "byte":
                        if (byte.TryParse(propertyValues.TheValue.ToString(), out var _byte))
                        {
                            result = _byte;
                        }

                        break;
                    
                    case "uint16":
                    case "ushort":
                        if (ushort.TryParse(propertyValues.TheValue.ToString(), out var _ushort))
                        {
                            result = _ushort;
                        }

                        break;
                    
                    case "boolean":
                    case "bool":
                        if (bool.TryParse(propertyValues.TheValue.ToString(), out bool _boo))
                        {
                            result = _boo;
                        }

                        break;
                }

                return result;
            }
            set
            {
                // value must not be null, because its runtime type name is read here, such as Byte
                // for a byte.
                var type = value.GetType().Name;

                PropertyValue propertyValues = new PropertyValue { TypeOfValue = type, TheValue = value };
                string jsonValues = JsonConvert.SerializeObject(propertyValues);
                byte[] jsonPackage = Encoding.UTF8.GetBytes(jsonValues);
                _dbValue = jsonPackage;

            }
        }

        public byte[] DbValue{
            get => _dbValue;
            set => _dbValue = value;
        }
    }

    public class PropertyValue
    {
        public string TypeOfValue { get; set; }
        public object TheValue { get; set; }
    }
}
