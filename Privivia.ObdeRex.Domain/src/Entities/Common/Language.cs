/*
 * A plain language record with an id and three forms of its name, and no behaviour.
 */
using System;

namespace Privivia.ObdeRex.Domain.Entities.Common;

[Serializable]
public class Language
{
    #region Public Properties

    public int LanguageId { get; set; }

    public string DisplayName { get; set; }

    public string Name { get; set; }

    public string NativeName { get; set; }

    #endregion Public Properties
}
