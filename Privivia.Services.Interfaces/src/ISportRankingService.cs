/*
 * Paged listing, lookup by Guid, deletion and saving of SportRanking items; Save returns a Guid.
 */
using System;
using Privivia.Services.Interfaces.Models;
using Privivia.Services.Interfaces.Paging;

namespace Privivia.Services.Interfaces
{
    public interface ISportRankingService
    {
        PageableList<SportRanking> GetList(PagingParams pagingParams = null);
        void Delete(Guid id);
        SportRanking GetItem(Guid id);
        Guid Save(SportRanking sport);
    }
}
