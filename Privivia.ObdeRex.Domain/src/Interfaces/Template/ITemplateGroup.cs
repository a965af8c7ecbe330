/*
 * Declares a named group of templates, with a system flag, a visibility flag, a Guid sequence
 * number and change notification for bound views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Privivia.ObdeRex.Domain.Interfaces.Template
{
    public interface ITemplateGroup
    {
        #region Events

        event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Db model

        /// <summary>
        /// This is the only stored field here without a setter, so callers can read the group's id
        /// but cannot assign it.
        /// </summary>
        int TemplateGroupId { get; }
        string Name { get; set; }
        string Description { get; set; }
        bool System { get; set; }
        IList<ITemplate> Templates { get; set; }
        bool Visible { get; set; }
        Guid SequenceNumber { get; set; }

        #endregion Db model

        #region Other

        string NameTranslated { get; }

        bool CanTranslateName { get; set; }

        #endregion Other
    }
}
