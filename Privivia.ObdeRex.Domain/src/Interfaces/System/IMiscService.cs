/*
 * Describes a named service setting with a scope, a value type, a string value and a checked flag;
 * IAppDataManager.GetMiscService fetches one by name.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;

namespace Privivia.ObdeRex.Domain.Interfaces.System
{
    public interface IMiscService
    {
       int ServiceId { get; set; }

        NamesOfServices Name { get; set; }

        ServiceScope Scope { get; set; }

        ValueTypesOfService ValueType { get; set; }

        /// <summary>
        /// The value is always held as a string, and ValueType names its type.
        /// </summary>
        string ServiceValue { get; set; }

        bool Checked { get; set; }
    }
}
