using Data.Services.Contract;
using Models;
using System;
using System.Linq;

namespace Data.Services.Implementation
{
    public class DashboardService : IDashboardService
    {
        private readonly IEntityService referralService;
        private readonly ICustomerService customerService;
        private readonly IReferService iOBoundService;

        public DashboardService(IEntityService referralService, ICustomerService customerService, IReferService iOBoundService)
        {
            this.referralService = referralService;
            this.customerService = customerService;
            this.iOBoundService = iOBoundService;
        }

        public void Get(string userId)
        {
            referralService.Count(userId);
            customerService.Count(userId);
            iOBoundService.CountOutBound(userId);
            iOBoundService.CountInBound(userId);
        }
    }
}
