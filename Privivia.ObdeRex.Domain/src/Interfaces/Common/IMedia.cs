/*
 * Contract for a media item with a read-only id and Uri, an editable description and media type,
 * and Copy.
 */
using System;
using Privivia.ObdeRex.Domain.Entities.Enums;

namespace Privivia.ObdeRex.Domain.Interfaces.Common
{
    public interface IMedia
    {
        int MediaId { get;}

        string Description { get; set; }
        Uri Uri { get;}

        MediaType MediaType { get; set;  }

        IMedia Copy();
    }
}
