/*
 * Manages user-defined custom fields: their definitions per user and target type, the values
 * stored against customers (Guid id) and other entities (string id), and per-user table column
 * layouts that mix static columns with custom fields. All data access goes through the UnitOfWork
 * repositories inherited from BaseService, and Mapper turns entities into DTOs on the read paths.
 * Each write method stages adds, updates and removals on repositories and then commits them with
 * one SaveChangesAsync call, returning its result. CheckDuplicate is separate from Add and Update,
 * which do no name check of their own, so the name rules apply only where it is called first.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Microsoft.EntityFrameworkCore;
using Models.DB.CustomFields;
using Models.Dto.CustomFields;
using Models.VM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Data.Services.Implementation
{
    public class CustomFieldService : BaseService, ICustomFieldService
    {
        /// <summary>
        /// Filters to active fields of this user and target type; no ordering is applied, unlike
        /// GetAllForListing.
        /// </summary>
        public async Task<CustomFieldsDto[]?> GetAll(string userId, int targetType)
        {
            var entities = await UnitOfWork.CustomFields.GetAll(x => x.Active && x.UserId.Equals(userId) && x.TargetType == targetType);

            return Mapper.Map<CustomFieldsDto[]>(entities);
        }
        /// <summary>
        /// Include loads each value row's CustomFields navigation in the same query so the mapping
        /// has the field definition beside the value; a customer with no values gives an empty
        /// array.
        /// </summary>
        public async Task<CustomFieldsValueDto[]?> GetAllCustomerFieldWithValues(Guid clientId)
        {
            var entities = await UnitOfWork.CustomerCustomFields.GetQueryable(x => x.ClientId == clientId).Include(x => x.CustomFields).ToListAsync();

            return Mapper.Map<CustomFieldsValueDto[]>(entities);
        }

        /// <summary>
        /// Same shape as the customer version, but value rows are matched on the string EntityId.
        /// </summary>
        public async Task<CustomFieldsValueDto[]?> GetAllEntityFieldWithValues(string entityId)
        {
            var entities = await UnitOfWork.EntityCustomFields.GetQueryable(x => x.EntityId == entityId).Include(x => x.CustomFields).ToListAsync();

            return Mapper.Map<CustomFieldsValueDto[]>(entities);
        }

        /// <summary>
        /// Inactive fields are included here, and sorting by OrderNo happens in memory on the
        /// mapped DTOs, not in the query.
        /// </summary>
        public async Task<CustomFieldsDto[]?> GetAllForListing(string userId, int targetType)
        {
            var entities = await UnitOfWork.CustomFields.GetAll(x => x.UserId.Equals(userId) && x.TargetType == targetType);

            return Mapper.Map<CustomFieldsDto[]>(entities).OrderBy(x => x.OrderNo).ToArray();
        }

        /// <summary>
        /// Signals a clash by throwing rather than returning a flag; passing id on an edit excludes
        /// that field's own row, so keeping its current name does not count as a duplicate.
        /// </summary>
        public void CheckDuplicate(string name, int type, string userId, long? id = null)
        {
            var isDuplicate = false;

            // Labels reserved for built-in columns; matching ignores case, so "EMAIL" is rejected
            // for a customer field and "Rating" for a network or affiliate field.
            var staticCustomerKeyWords = new string[] { "name", "first name", "last name", "email", "phone", "gender", "martial status", "address line 1", "address line 2" };
            var staticNetworkKeyWords = new string[] { "full name", "first name", "last name", "email", "phone", "address line 1", "address line 2", "category", "location", "specialty", "rating" };


            // Any target type other than the three checked here skips the reserved-label test and
            // gets only the stored-name test below.
            if (type == (int)Data.Utility.Constants.CustomFieldsTypes.Customer)
            {
                isDuplicate = staticCustomerKeyWords.Any(x => x.Equals(name, StringComparison.OrdinalIgnoreCase));
            }
            else if (type == (int)Data.Utility.Constants.CustomFieldsTypes.Network || type == (int)Data.Utility.Constants.CustomFieldsTypes.Affilliate)
            {
                isDuplicate = staticNetworkKeyWords.Any(x => x.Equals(name, StringComparison.OrdinalIgnoreCase));
            }

            // This name match runs inside the database query, so its case handling follows the
            // database, unlike the OrdinalIgnoreCase test above; inactive fields are matched too.
            var query = UnitOfWork.CustomFields.GetQueryable(x => x.UserId.Equals(userId) && x.Name.Equals(name) && x.TargetType == type);
            if (id != null && id.HasValue)
            {
                query = query.Where(x => x.Id != id);
            }
            // Any() runs the query synchronously; a hit sets the flag even when the reserved-label
            // test already passed.
            if (query.Any())
            {
                isDuplicate = true;
            }

            if (isDuplicate)
            {
                throw new Exception("Label already exist");
            }
        }

        /// <summary>
        /// Type is lowercased before saving, so a submitted "Text" is stored as "text".
        /// </summary>
        public async Task<bool> Add(CustomFieldVM vm, string userId)
        {
            var entity = Mapper.Map<CustomFields>(vm);

            entity.UserId = userId;
            entity.Type = entity.Type.ToLower();

            UnitOfWork.CustomFields.Add(entity);

            return await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// The lookup filters by both id and owner, so a field of another user reads as not found
        /// and false is returned without saving.
        /// </summary>
        public async Task<bool> Update(string name, bool isRequired, long id, string userId)
        {
            var entity = await UnitOfWork.CustomFields.Get(x => x.Id == id && x.UserId.Equals(userId));
            if (entity == null)
            {
                return false;
            }

            entity.Name = name;
            entity.IsRequired = isRequired;

            UnitOfWork.CustomFields.Update(entity);

            return await UnitOfWork.SaveChangesAsync();
        }
        /// <summary>
        /// Without forcefully, the delete is refused while stored values still use the field; with
        /// it, those values are removed along with the field.
        /// </summary>
        public async Task<bool> Delete(long id, string userId, bool forcefully)
        {
            var fields = await UnitOfWork.CustomFields.Get(x => x.Id == id && x.UserId.Equals(userId));
            if (fields == null)
            {
                return false;
            }

            // count stays 0 in forced mode and for target types outside the three handled, so in
            // those cases the field is always deleted.
            var count = 0;

            if (!forcefully)
            {
                if (fields.TargetType == (int)Data.Utility.Constants.CustomFieldsTypes.Network || fields.TargetType == (int)Data.Utility.Constants.CustomFieldsTypes.Affilliate)
                {
                    count = UnitOfWork.EntityCustomFields.Count(x => x.CustomFieldsId == fields.Id);
                }
                else if (fields.TargetType == (int)Data.Utility.Constants.CustomFieldsTypes.Customer)
                {
                    count = UnitOfWork.CustomerCustomFields.Count(x => x.CustomFieldsId == fields.Id);
                }
            }
            else
            {
                if (fields.TargetType == (int)Data.Utility.Constants.CustomFieldsTypes.Network || fields.TargetType == (int)Data.Utility.Constants.CustomFieldsTypes.Affilliate)
                {
                    // Network and affiliate fields keep their values in EntityCustomFields,
                    // customer fields in CustomerCustomFields, so the repository is chosen by
                    // TargetType.
                    var networkFieldsValue = await UnitOfWork.EntityCustomFields.GetAll(x => x.CustomFieldsId == fields.Id);
                    UnitOfWork.EntityCustomFields.DeleteRange(networkFieldsValue.ToArray());
                }
                else if (fields.TargetType == (int)Data.Utility.Constants.CustomFieldsTypes.Customer)
                {
                    var customerFieldsValue = await UnitOfWork.CustomerCustomFields.GetAll(x => x.CustomFieldsId == fields.Id);
                    UnitOfWork.CustomerCustomFields.DeleteRange(customerFieldsValue.ToArray());
                }
            }

            // Table-layout rows that point at this field are staged for removal in both modes;
            // when the exception below is thrown, SaveChangesAsync is not reached and this call
            // commits nothing.
            var displayFields = await UnitOfWork.CustomFieldTableDisplayFields.GetAll(x => x.ColumnId == fields.Id);
            UnitOfWork.CustomFieldTableDisplayFields.DeleteRange(displayFields.ToArray());

            if (count == 0 || forcefully)
            {
                UnitOfWork.CustomFields.Delete(fields);
            }
            else
            {
                // The message names the enum member of the target type, e.g. a Customer field with
                // 3 values gives "This custom field is already associated with 3 Customer."
                throw new Exception($"This custom field is already associated with {count} {((Data.Utility.Constants.CustomFieldsTypes)fields.TargetType).ToString()}.");
            }

            return await UnitOfWork.SaveChangesAsync();
        }

        /// <summary>
        /// Fields listed in vm become active with the submitted OrderNo; every other field of this
        /// user and target type is deactivated, and a null or empty list deactivates all of them.
        /// </summary>
        public async Task<bool> MakeActive(CustomFieldActiveVM vm, string userId)
        {
            var fieldsInDb = await UnitOfWork.CustomFields.GetAll(x => x.UserId.Equals(userId) && x.TargetType == vm.TargetType);

            bool isChanged = false;

            CustomFieldActiveSorted? customField;
            foreach (var item in fieldsInDb)
            {
                if (vm.CustomFields?.Any() ?? false)
                {
                    customField = vm.CustomFields.FirstOrDefault(x => x.Id == item.Id);
                    if (customField != null)
                    {
                        // A field already active but with a new order still counts as a change,
                        // e.g. OrderNo 2 submitted as 5 is updated to 5.
                        if (!item.Active || item.OrderNo != customField.OrderNo)
                        {
                            item.Active = true;
                            item.OrderNo = customField.OrderNo;
                            isChanged = true;
                        }
                    }
                    else
                    {
                        if (item.Active)
                        {
                            item.Active = false;
                            isChanged = true;
                        }
                    }
                }
                else
                {
                    if (item.Active)
                    {
                        item.Active = false;
                        isChanged = true;
                    }
                }
            }

            // Nothing is saved when no field changed, and true is returned in that case.
            return isChanged ? await UnitOfWork.SaveChangesAsync() : true;
        }

        /// <summary>
        /// Replaces the user's whole layout for this target type: existing rows are staged for
        /// removal, then one row per submitted column is added.
        /// </summary>
        public async Task<bool> AddDisplayFieldsCustomFields(string userId, int targetType, CustomFieldTableDisplayFieldsDto[] dto)
        {
            var fieldsInDb = await UnitOfWork.CustomFieldTableDisplayFields.GetAll(x => x.ParentId.Equals(userId) && x.TargetType == targetType);

            if (fieldsInDb != null && fieldsInDb.Any())
            {
                UnitOfWork.CustomFieldTableDisplayFields.DeleteRange(fieldsInDb.ToArray());
            }

            if (dto?.Any() ?? false)
            {
                // Pairs each column with its index so the order follows array position: the first
                // element gets OrderNo 1, the third gets 3.
                foreach (var (val, i) in dto.Select((val, i) => (val, i)))
                {
                    var order = i + 1;
                    var tbDisplayField = new CustomFieldTableDisplayFields { ParentId = userId, ColumnId = val.Id, IsActive = val.IsActive, OrderNo = order, TargetType = targetType };

                    UnitOfWork.CustomFieldTableDisplayFields.Add(tbDisplayField);
                }

                return await UnitOfWork.SaveChangesAsync();
            }

            return true;
        }

        /// <summary>
        /// Builds the column list the table shows: saved layout rows first, then any columns they
        /// do not mention.
        /// </summary>
        public async Task<List<CustomFieldTableDisplayFieldsDto>?> GetCustomFieldForTableDisplayField(string userId, int targetType)
        {
            // A Network request also takes Affilliate fields, while any other target type, not
            // only Customer, reads Customer fields.
            var targetTypes = targetType == (int)Data.Utility.Constants.CustomFieldsTypes.Network ? new int[] { (int)Data.Utility.Constants.CustomFieldsTypes.Network, (int)Data.Utility.Constants.CustomFieldsTypes.Affilliate } : new int[] { (int)Data.Utility.Constants.CustomFieldsTypes.Customer };
            var customFields = await UnitOfWork.CustomFields.GetAll(x => x.UserId.Equals(userId) && targetTypes.Contains(x.TargetType));

            if (customFields?.Any() ?? false)
            {
                customFields = customFields.OrderBy(x => x.OrderNo).ToList();
            }

            var entities = await UnitOfWork.CustomFieldTableDisplayFields.GetAll(x => x.ParentId.Equals(userId) && x.TargetType == targetType);
            if (entities != null && entities.Any())
            {
                entities = entities.OrderBy(x => x.OrderNo).ToList();
            }

            var staticTableColumns = new List<TableDisplayFieldsColumnDto>();
            // Customer gets the customer static columns; every other target type gets the network
            // set.
            if (targetType == (int)Data.Utility.Constants.CustomFieldsTypes.Customer)
            {
                staticTableColumns = Data.Utility.Constants.StaticTableColumns.CustomerTableStaticColumns;
            }
            else
            {
                staticTableColumns = Data.Utility.Constants.StaticTableColumns.NetworkTableStaticColumns;
            }

            var final = new List<CustomFieldTableDisplayFieldsDto>();


            // No saved layout: static columns come first, numbered 1, 2, 3... in list order and
            // active per IsDefault, then every custom field inactive with its own OrderNo. If the
            // repository returns null, neither branch runs and the list is empty.
            if (entities != null && entities.Any() == false)
            {
                #region Set as default
                foreach (var (val, i) in staticTableColumns.Select((val, i) => (val, i)))
                {
                    var order = i + 1;
                    var vm = new CustomFieldTableDisplayFieldsDto { Name = val.Label, IsActive = val.IsDefault, Id = val.Id, OrderNo = order };

                    final.Add(vm);
                }

                if (customFields?.Any() ?? false)
                {
                    foreach (var (val, i) in customFields.Select((val, i) => (val, i)))
                    {
                        var vm = new CustomFieldTableDisplayFieldsDto { Name = val.Name, IsActive = false, Id = val.Id, OrderNo = val.OrderNo };

                        final.Add(vm);
                    }
                }
                #endregion
            }
            else if (entities != null && entities.Any())
            {
                #region Static field else
                // Saved rows are emitted in saved OrderNo order; a ColumnId is matched against
                // static column ids before custom field ids, so a shared id resolves to the static
                // column, and a row matching neither is dropped.
                foreach (var item in entities)
                {
                    var staticColumn = staticTableColumns.FirstOrDefault(x => x.Id == item.ColumnId);
                    if (staticColumn != null)
                    {
                        var vm = new CustomFieldTableDisplayFieldsDto { Name = staticColumn.Label, IsActive = item.IsActive, Id = staticColumn.Id, OrderNo = item.OrderNo };

                        final.Add(vm);
                    }
                    else
                    {
                        if (customFields?.Any() ?? false)
                        {
                            var cField = customFields.FirstOrDefault(x => x.Id == item.ColumnId);
                            if (cField != null)
                            {
                                var vm = new CustomFieldTableDisplayFieldsDto { Name = cField.Name, IsActive = item.IsActive, Id = cField.Id, OrderNo = item.OrderNo };

                                final.Add(vm);
                            }
                        }
                    }
                }

                // Columns absent from the saved layout are appended after it: custom fields as
                // inactive, then static columns with their defaults.
                var displayFieldsIds = entities.Select(x => x.ColumnId).ToList();

                if (customFields?.Any() ?? false)
                {
                    var remainingCustomFields = customFields.Where(x => !displayFieldsIds.Contains(x.Id)).ToArray();
                    if (remainingCustomFields != null && remainingCustomFields.Any())
                    {
                        foreach (var val in remainingCustomFields)
                        {
                            var vm = new CustomFieldTableDisplayFieldsDto { Name = val.Name, IsActive = false, Id = val.Id, OrderNo = val.OrderNo };

                            final.Add(vm);
                        }
                    }
                }

                var remainingStaticColumns = staticTableColumns.Where(x => !displayFieldsIds.Contains(x.Id)).ToArray();
                if (remainingStaticColumns != null && remainingStaticColumns.Any())
                {
                    foreach (var val in remainingStaticColumns)
                    {
                        // Static columns missing from the layout take their Id as OrderNo, e.g. Id
                        // 4 gives OrderNo 4, which can equal an order already used by a saved row.
                        var vm = new CustomFieldTableDisplayFieldsDto { Name = val.Label, IsActive = val.IsDefault, Id = val.Id, OrderNo = (int)val.Id };

                        final.Add(vm);
                    }
                }
                #endregion
            }

            return final;
        }

        /// <summary>
        /// Inserts one value row per input that carries text; empty, whitespace-only, "null" and
        /// "undefined" values are skipped, and no existing rows are consulted.
        /// </summary>
        public async Task<bool> AddCustomFieldInputsForCustomer(CustomFieldInputVM[] vm, Guid customerId)
        {
            bool isChanged = false;

            foreach (var input in vm)
            {
                if (!string.IsNullOrEmpty(input.Value) && !string.IsNullOrWhiteSpace(input.Value) && !input.Value.Equals("null") && !input.Value.Equals("undefined"))
                {
                    isChanged = true;
                    UnitOfWork.CustomerCustomFields.Add(new CustomerCustomFields { CustomFieldsId = input.CustomFieldsId, Value = input.Value, ClientId = customerId });
                }
            }

            // With no usable input nothing is saved and true is returned.
            return isChanged ? await UnitOfWork.SaveChangesAsync() : true;
        }
        /// <summary>
        /// Existing rows are matched to inputs by CustomFieldsId and updated; inputs with no
        /// existing row become inserts under the same rules as the add method; rows with no
        /// matching input are left untouched.
        /// </summary>
        public async Task<bool> UpdateCustomFieldInputsForCustomer(CustomFieldInputVM[] vm, Guid customerId)
        {
            var existingValues = await UnitOfWork.CustomerCustomFields.GetAll(x => x.ClientId.Equals(customerId));

            var allCustomFieldsId = existingValues.Select(x => x.CustomFieldsId).ToList();
            var missingCustomFields = vm.Where(x => !allCustomFieldsId.Contains(x.CustomFieldsId)).ToList();

            bool isChanged = false;
            CustomFieldInputVM? submittedInput;
            foreach (var item in existingValues)
            {
                // Stored blanks and placeholder strings are turned into null first; this alone
                // does not set isChanged, so it is persisted only when another change triggers the
                // save.
                if (string.IsNullOrEmpty(item.Value) || string.IsNullOrWhiteSpace(item.Value) || item.Value.Equals("null") || item.Value.Equals("undefined"))
                {
                    item.Value = null;
                }

                submittedInput = vm.FirstOrDefault(x => x.CustomFieldsId == item.CustomFieldsId);
                if (submittedInput != null)
                {
                    // Ordinal, case-sensitive comparison; a submitted "null" or "undefined" is
                    // stored as null, while a submitted empty string is stored as empty.
                    if (!string.Equals(item.Value, submittedInput.Value))
                    {
                        item.Value = submittedInput.Value is "null" or "undefined" ? null : submittedInput.Value;
                        isChanged = true;
                    }
                }
            }

            // New inputs use the same emptiness filter as the add method, so a blank value for a
            // field with no row creates nothing.
            if (missingCustomFields.Any())
            {
                foreach (var item in missingCustomFields)
                {
                    if (!string.IsNullOrEmpty(item.Value) && !string.IsNullOrWhiteSpace(item.Value) && !item.Value.Equals("null") && !item.Value.Equals("undefined"))
                    {
                        isChanged = true;
                        UnitOfWork.CustomerCustomFields.Add(new CustomerCustomFields { CustomFieldsId = item.CustomFieldsId, Value = item.Value, ClientId = customerId });
                    }
                }
            }

            return isChanged ? await UnitOfWork.SaveChangesAsync() : true;
        }

        /// <summary>
        /// Same as the customer version, but rows are keyed by the string EntityId.
        /// </summary>
        public async Task<bool> AddCustomFieldInputsForEntity(CustomFieldInputVM[] vm, string entityId)
        {
            bool isChanged = false;

            foreach (var input in vm)
            {
                if (!string.IsNullOrEmpty(input.Value) && !string.IsNullOrWhiteSpace(input.Value) && !input.Value.Equals("null") && !input.Value.Equals("undefined"))
                {
                    isChanged = true;
                    UnitOfWork.EntityCustomFields.Add(new EntityCustomFields { CustomFieldsId = input.CustomFieldsId, Value = input.Value, EntityId = entityId });
                }
            }

            return isChanged ? await UnitOfWork.SaveChangesAsync() : true;
        }
        /// <summary>
        /// Same merge as the customer update, applied to EntityCustomFields keyed by EntityId.
        /// </summary>
        public async Task<bool> UpdateCustomFieldInputsForEntity(CustomFieldInputVM[] vm, string entityId)
        {
            var existingValues = await UnitOfWork.EntityCustomFields.GetAll(x => x.EntityId.Equals(entityId));

            var allCustomFieldsId = existingValues.Select(x => x.CustomFieldsId).ToList();
            var missingCustomFields = vm.Where(x => !allCustomFieldsId.Contains(x.CustomFieldsId)).ToList();

            bool isChanged = false;
            CustomFieldInputVM? submittedInput;
            foreach (var item in existingValues)
            {
                // As in the customer update, this normalization is saved only if some other value
                // changes.
                if (string.IsNullOrEmpty(item.Value) || string.IsNullOrWhiteSpace(item.Value) || item.Value.Equals("null") || item.Value.Equals("undefined"))
                {
                    item.Value = null;
                }

                submittedInput = vm.FirstOrDefault(x => x.CustomFieldsId == item.CustomFieldsId);
                if (submittedInput != null)
                {
                    if (!string.Equals(item.Value, submittedInput.Value))
                    {
                        item.Value = submittedInput.Value is "null" or "undefined" ? null : submittedInput.Value;
                        isChanged = true;
                    }
                }
            }

            if (missingCustomFields.Any())
            {
                foreach (var item in missingCustomFields)
                {
                    // Same value filter as the add method; only inputs carrying text create new
                    // rows.
                    if (!string.IsNullOrEmpty(item.Value) && !string.IsNullOrWhiteSpace(item.Value) && !item.Value.Equals("null") && !item.Value.Equals("undefined"))
                    {
                        isChanged = true;
                        UnitOfWork.EntityCustomFields.Add(new EntityCustomFields { CustomFieldsId = item.CustomFieldsId, Value = item.Value, EntityId = entityId });
                    }
                }
            }

            return isChanged ? await UnitOfWork.SaveChangesAsync() : true;
        }
    }
}
