/*
 * Describes when a test triggers: a trigger type, a variable, a threshold, a comparator string and
 * a unit type, with an optional unit for runtime use.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Common;
using Privivia.ObdeRex.Domain.Entities.Tests;
using Privivia.ObdeRex.Domain.Entities.Units;

namespace Privivia.ObdeRex.Domain.Entities.Tests
{
    using global::System.Xml.Serialization;   

    [Serializable]
    public class TestTrigger
    {
        public int TestTriggerId { get; set; }

        public TriggerType TriggerType { get; set; }

        public Variable Variable { get; set; }
        public double Treshold { get; set; }
        public string Comparator { get; set; }


        public UnitType UnitType { get; set; }

        /// <summary>
        /// not persisted
        /// </summary>
        [XmlIgnore]
        public Unit Unit { get; set; }

        /// <summary>
        /// Copy a prototyped test trigger
        /// </summary>
        /// <returns></returns>
        public virtual TestTrigger Copy()
        {
            // The copy leaves TestTriggerId at 0 and Unit unset. The other members are assigned as
            // they are, without copying the objects they refer to.
            var copy = new TestTrigger
            {
                Comparator = Comparator,                
                Treshold = Treshold,
                TriggerType = TriggerType,
                UnitType = UnitType,
                Variable = Variable
            };
            return copy;

        }

    }
}
