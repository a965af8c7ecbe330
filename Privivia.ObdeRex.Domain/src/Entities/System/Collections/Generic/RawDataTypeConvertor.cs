/*
 * Redirects deserialization type lookups. When the requested assembly name equals the one string
 * checked, it resolves against the executing assembly and rewrites the two dictionary type names
 * into this namespace; other type names pass through unchanged. Any other assembly name is
 * resolved as given, and Type.GetType returns null when no type matches.
 */
using System.Reflection;
using System.Runtime.Serialization;

namespace Privivia.ObdeRex.Domain.Entities.System.Collections.Generic
{
    public class RawDataTypeConvertor : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = null;
            if (assemblyName == "Privivia.System, Version=10.0.1.1025, Culture=neutral, PublicKeyToken=null")
            {
                assemblyName = Assembly.GetExecutingAssembly().FullName;
                if (typeName == "Privivia.Collections.Generic.ObjectArrayDictionary")
                {
                    typeName = "Privivia.ObdeRex.Domain.Entities.System.Collections.Generic.ObjectArrayDictionary";
                }
                else if (typeName == "Privivia.Collections.Generic.ObjectArrayDictionary2")
                {
                    typeName = "Privivia.ObdeRex.Domain.Entities.System.Collections.Generic.ObjectArrayDictionary2";
                }

                type = Type.GetType(typeName + ", " + assemblyName);
                return type;
            }

            type = Type.GetType(typeName + ", " + assemblyName);
            return type;
        }
    }
}
