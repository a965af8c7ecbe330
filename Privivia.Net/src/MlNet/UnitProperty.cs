/*
 * Persistent name/value pair belonging to a Unit, mapped by Castle ActiveRecord. The key comes
 * from a sequence hi/lo generator, and Value maps to a column whose name is quoted with backticks.
 */
namespace Privivia.Net.MlNet
{
    using System;
    using Castle.ActiveRecord;

    /// <summary>
    /// Marked both serializable and as an ActiveRecord entity mapped through its attributes.
    /// </summary>
    [Serializable]
    [ActiveRecord]
    public class UnitProperty
    {
        /// <summary>
        /// Gets or sets the unit property id, which is the primary key for this class.
        /// </summary>
        /// <value>The unit property id.</value>
        [PrimaryKey(PrimaryKeyType.SeqHiLo)]
        public int UnitPropertyId { get; set; }


        /// <summary>
        /// Gets or sets the unit.
        /// </summary>
        /// <value>The unit.</value>
        [BelongsTo]
        public Unit Unit { get; set; }


        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [Property]
        public string Name { get; set; }


        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        [Property("`Value`")]
        public object Value { get; set; }
    }
}
