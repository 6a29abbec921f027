/*
 * Declares the referral workflow: inbound and outbound KPIs, listings and counts, adding a
 * referral for a customer, changing status, and grouping referrals under a Guid group id for
 * proceeding, reinitiating and assigning a service provider. CountIOBoundsOfEntity takes a
 * BoundType to choose inbound or outbound.
 */
using Models;
using Models.Dto;
using Models.Dto.Clients;
using Models.Dto.User;
using Models.VM;
using Data.Utility.Constants;

namespace Data.Services.Contract;
public interface IReferService
{
    ReferralInboundKPIsDto GetInboundKPIs(string userId, DateTime? from = null, DateTime? to = null);
    ReferralOutboundKPIsDto GetOutboundKPIs(string userId, DateTime? from = null, DateTime? to = null);
    Task<InOutBoundDto> Get(long id);
    /// <summary>
    /// Returns an unnamed tuple of two flags, a Guid and a long, so callers depend on position and
    /// not on names.
    /// </summary>
    Task<(bool, Guid, bool, long)> Add(CustomerReferVM vm, string userId, string createdBy, Guid tenantId);
    Task<SearchPage> GetAllOutBound(string userId, string adminId, SearchPage search, string timezone, Guid? customerId);
    Task<SearchPage> GetAllInBound(string userId, string adminId, SearchPage search, string timezone);
    Task<(bool, Guid)> ChangeStatus(IOBoundStatusVM vm,string userId);
    int CountOutBound(string userId);
    int CountInBound(string userId);
    int CountIOBoundsOfEntity(string entityId, BoundType boundType);
    Task<CustomerReferralDto> GetCustomerReferralsDetails(Guid groupId,string adminId);
    Task<CustomerReferralCompletedDto> GetCustomerReferralsCompleted(long Id);
    Task<List<ReferralEntityDetails>> GetReferByGroupIdForProceeding(Guid groupId);
    Task<bool> ReferralProceed(Guid groupId, string referToId);

    /// <summary>
    /// This and the expiry method below return plain tasks, so no result comes back to the caller.
    /// </summary>
    Task SendFirstReferralRequestExceed24Hours(Guid groupId);
    Task ExpiredReferralRequestExceed72Hours(long referralId);
    Task<CustomerReferVM> Reinitiate(Guid groupId, string adminId);
    Task MarkDoneReinitiated(Guid groupId);
    Task<bool> SetAssignServiceProvider(IOBoundAssignServiceProviderVM vm,string userId, string adminId,string username);
}
