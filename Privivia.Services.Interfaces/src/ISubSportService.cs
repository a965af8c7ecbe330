/*
 * Paged listing, lookup by Guid, deletion and saving of SubSport items; Save returns a Guid.
 */
using System;
using Privivia.Services.Interfaces.Models;
using Privivia.Services.Interfaces.Paging;

namespace Privivia.Services.Interfaces
{
    public interface ISubSportService
    {
        PageableList<SubSport> GetList(PagingParams pagingParams = null);
        void Delete(Guid id);
        SubSport GetItem(Guid id);
        Guid Save(SubSport sport);
    }
}
