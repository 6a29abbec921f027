/*
 * Declares custom field definitions scoped by a string user id and an integer target type, along
 * with the values entered for them. Input values come in matching pairs of methods, one keyed by a
 * customer Guid and one by an entity string id, covering add, update and read. CheckDuplicate is
 * the only synchronous member and returns nothing.
 */
using Models;
using Models.Dto.CustomFields;
using Models.VM;

namespace Data.Services.Contract;
public interface ICustomFieldService
{    
    void CheckDuplicate(string name, int type, string userId, long? id = null);
    Task<bool> Update(string name, bool isRequired, long id, string userId);
    Task<CustomFieldsDto[]> GetAll(string userId, int targetType);
    Task<CustomFieldsDto[]> GetAllForListing(string userId, int targetType);
    Task<bool> Add(CustomFieldVM vm, string userId);
    Task<bool> MakeActive(CustomFieldActiveVM vm, string userId);
    Task<bool> Delete(long id, string userId, bool forcefully);
    Task<bool> AddCustomFieldInputsForCustomer(CustomFieldInputVM[] vm, Guid customerId);
    Task<bool> AddCustomFieldInputsForEntity(CustomFieldInputVM[] vm, string entityId);
    Task<bool> UpdateCustomFieldInputsForCustomer(CustomFieldInputVM[] vm, Guid customerId);
    Task<bool> UpdateCustomFieldInputsForEntity(CustomFieldInputVM[] vm, string entityId);
    Task<CustomFieldsValueDto[]> GetAllCustomerFieldWithValues(Guid clientId);
    Task<CustomFieldsValueDto[]> GetAllEntityFieldWithValues(string entityId);
    /// <summary>
    /// Pairs with AddDisplayFieldsCustomFields, which takes an array of this same dto type for the
    /// same user and target type.
    /// </summary>
    Task<List<CustomFieldTableDisplayFieldsDto>> GetCustomFieldForTableDisplayField(string userId, int targetType);
    Task<bool> AddDisplayFieldsCustomFields(string userId, int targetType, CustomFieldTableDisplayFieldsDto[] dto);
}
