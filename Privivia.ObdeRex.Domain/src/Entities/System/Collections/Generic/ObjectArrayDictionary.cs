/*
 * Maps uint keys to object arrays and hides the base indexer, so replacing an entry through it
 * requires CanExtend and sets IsExtended. Add, and access through a Dictionary<uint, object[]>
 * reference, bypass this check.
 */
using System.Runtime.Serialization;

namespace Privivia.ObdeRex.Domain.Entities.System.Collections.Generic
{
    [Serializable]
    public class ObjectArrayDictionary : Dictionary<uint, object[]>
    {
        public bool CanExtend { get; set; }

        public bool IsExtended { get; set; }

        public new object[] this[uint key]
        {
            get => base[key];
            set
            {
                if (!CanExtend)
                {
                    throw new InvalidOperationException("The object array cannot be replaced when CanExtend is false");
                }

                IsExtended = true;
                base[key] = value;
            }
        }

        public ObjectArrayDictionary()
        {
        }

        /// <summary>
        /// Deserialization constructor, so formatter-based serialization can rebuild the entries.
        /// </summary>
        protected ObjectArrayDictionary(SerializationInfo info, StreamingContext ctx)
            : base(info, ctx)
        {
        }
    }
}
