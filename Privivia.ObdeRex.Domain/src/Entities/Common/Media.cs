/*
 * Describes a media item by its address, media type and owning template.
 */
using Privivia.ObdeRex.Domain.Entities.Enums;
using Privivia.ObdeRex.Domain.Interfaces.Common;
using Privivia.ObdeRex.Domain.Interfaces.Template;
using System;

namespace Privivia.ObdeRex.Domain.Entities.Common;

[Serializable]
public class Media : IMedia
{
    #region Protected Constructors

    protected Media()
    {
    }

    #endregion Protected Constructors

    #region Public Constructors

    public Media(string uri)
    {
        UriString = uri;
    }

    public Media(Uri uri)
    {
        // AbsoluteUri throws for a relative Uri, so this constructor needs an absolute one.
        UriString = uri.AbsoluteUri;
    }

    #endregion Public Constructors

    #region Public Properties

    public int MediaId { get; private set; }

    public string Description { get; set; }

    private string UriString { get; set; }

    /// <summary>
    /// Builds a new Uri on every read. A string that is not a valid absolute address therefore
    /// throws here, not in the string constructor.
    /// </summary>
    public Uri Uri => new Uri(UriString);

    public MediaType MediaType { get; set; }

    public ITemplate Template { get; set; }

    public IMedia Copy()
    {
        // The copy carries only the address and MediaType; Description, Template and MediaId stay
        // unset.
        return new Media(Uri)
        {
            MediaType = this.MediaType
        };
    }
    #endregion Public Properties
}
