/*
 * Paged listing, lookup by Guid, deletion and saving of SubscriptionPlan items; GetList's paging
 * argument may be omitted, and Save returns a Guid.
 */
using System;
using Privivia.Services.Interfaces.Models;
using Privivia.Services.Interfaces.Paging;

// ReSharper disable once CheckNamespace
namespace Privivia.Services.Interfaces
{
    public interface ISubscriptionPlanService
    {
        PageableList<SubscriptionPlan> GetList(PagingParams pagingParams = null);
        void Delete(Guid id);
        SubscriptionPlan GetItem(Guid id);
        Guid Save(SubscriptionPlan questionSerie);
    }
}
