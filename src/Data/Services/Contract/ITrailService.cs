/*
 * Declares adding trail records and reading them in pages per customer, filtered by a set of
 * TrailTypes, plus a synchronous customer check by user id.
 */
using Models;
using Models.DB;
using Models.DB.Customers;
using System;
using System.Threading.Tasks;
using Data.Utility.Constants;

namespace Data.Services.Contract
{
    public interface ITrailService
    {
        Task<bool> Add(Trail trail);
        Task<SearchPage> Get(Guid customerId, TrailTypes[] trailTypes, bool isAdmin, SearchPage search, string userId, string timezone);
        bool CheckCustomer(Guid customerId, string userId);
    }
}
