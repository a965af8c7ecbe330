/*
 * Plain entities holding only identifiers and names, with all members virtual; an XUnit owns a
 * list of XUnitProperty items that point back to it.
 */
using System.Collections.Generic;

namespace Privivia.ObdeRex.Domain.Entities.Remove
{
    public class XTemplate
    {
        public virtual int TemplateId { get; set; }

        public virtual string Name { get; set; } = string.Empty;
    }

    public class XUnit
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; }

        /// <summary>
        /// Starts empty so properties can be added without a null check.
        /// </summary>
        public virtual IList<XUnitProperty> Properties { get; set; } = new List<XUnitProperty>();
    }

    public class XUnitProperty
    {
        public virtual int Id { get; set; }

        public virtual string Name { get; set; } = string.Empty;

        public virtual XUnit Unit { get; set; }
    }
}
