/*
 * Collects dashboard counts for one user. It asks the entity service and the customer service to
 * count for that user id, then asks the refer service for its outbound count and then its inbound
 * count, all with the same id.
 */
using Data.Services.Contract;
using Models;
using System;
using System.Linq;

namespace Data.Services.Implementation
{
    public class DashboardService : IDashboardService
    {
        private readonly IEntityService entityService;
        private readonly ICustomerService customerService;
        private readonly IReferService iOBoundService;

        public DashboardService(IEntityService entityService, ICustomerService customerService, IReferService iOBoundService)
        {
            this.entityService = entityService;
            this.customerService = customerService;
            this.iOBoundService = iOBoundService;
        }

        public void Get(string userId)
        {
            entityService.Count(userId);
            customerService.Count(userId);
            iOBoundService.CountOutBound(userId);
            iOBoundService.CountInBound(userId);
        }
    }
}
