/*
 * Paged listing, lookup, deletion and saving of Sport items; GetAll returns every sport as an
 * unpaged IList, and Save returns a Guid.
 */
using System;
using System.Collections.Generic;
using Privivia.Services.Interfaces.Models;
using Privivia.Services.Interfaces.Paging;

namespace Privivia.Services.Interfaces
{
    public interface ISportService
    {
        PageableList<Sport> GetList(PagingParams pagingParams = null);
        void Delete(Guid id);
        Sport GetItem(Guid id);
        Guid Save(Sport sport);
        IList<Sport> GetAll();

    }
}
