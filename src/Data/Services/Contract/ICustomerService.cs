/*
 * Declares customer operations, mostly scoped by a string user id and keyed by a Guid customer id.
 * Get is overloaded with and without the user id. Add returns a Guid while Update returns a
 * nullable Guid. Count and IsExist are synchronous, and every other member returns a task.
 */
using Models;
using Models.DB;
using Models.Dto;
using Models.Dto.Clients;
using Models.VM;
using System;

namespace Data.Services.Contract;

public interface ICustomerService
{
    Task<CustomerDto> Details(Guid id);
    Task<CustomerDto> Get(Guid id);
    Task<CustomerDto> Get(Guid id, string userId);
    Task<SearchPage> GetAllWithCustomField(string userId, SearchPage search, string timezone);
    Task<SearchPage> GetAll(string userId, SearchPage search, string timezone);
    Task<Guid> Add(CustomerVM vm, string userId, string createdById);
    Task<Guid?> Update(Guid id, CustomerVM vm, string userId);
    Task<int> AddEmergencyContact(EmergencyContactDto vm);
    Task<bool> UpdateEmergencyContact(EmergencyContactDto vm, Guid clientId);
    int Count(string userId);
    bool IsExist(Guid customerId, string userId);
    Task<bool> CreateCustomerOnAcceptInBound(InOutBound model, string currentUserOrParentId);
    Task<CustomerKPIsDto> GetCustomerKPIs(string userId, DateTime? from = null, DateTime? to = null);
    Task<string> DeleteNew(Guid id, string userId);
}
