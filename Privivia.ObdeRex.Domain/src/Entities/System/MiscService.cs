/*
 * One named service setting (a row of the MiscService table, mapped by MiscServiceMap); the value
 * is kept as text and ValueType names its type. AppDataManager.GetMiscService finds one by name.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.System;

namespace Privivia.ObdeRex.Domain.Entities.System
{
    public class MiscService : IMiscService
    {
        public virtual int ServiceId { get; set; }

        public virtual NamesOfServices Name { get; set; }

        public virtual ServiceScope Scope { get; set; }

        public virtual ValueTypesOfService ValueType { get; set; }

        public virtual string ServiceValue { get; set; }

        public virtual bool Checked { get; set; }
    }
}
