namespace Data.Services.Implementation
{
    using Data.IRepository.Repository.Contract;
    using Data.Services.BaseServices;
    using Data.Services.Contract;
    using Data.Services.GenericImplementation;
    using Data.Services.SpocialCategoryServices.Contract;
    using Data.Utility;
    using Microsoft.EntityFrameworkCore;
    using Models;
    using Models.DB.CategoriesSpecialty;
    using Models.DB.TicketingSystem;
    using Models.DB.Users;
    using Models.DB.WorkProviderReference;
    using Models.Dto;
    using Models.Dto.AdminActionEntityManagement;
    using Models.Dto.Any;
    using Models.Dto.CategoriesSpecialty;
    using Models.Dto.TicketingSystem;
    using Models.Dto.User;
    using Models.QueryParams;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using static Data.Utility.Constants;
    using static Data.Utility.DtoMapper;
    using static Data.Utility.Enums;

    /// <summary>
    /// Implements the business logic for managing entities, including retrieval, validation, and status updates.
    /// </summary>
    public partial class EntityService : BaseService, IEntityService
    {

        /// <summary>
        /// Retrieves entity management details for the specified user or entity.
        /// </summary>
        /// <param name="userId">The ID of the user requesting the details.</param>
        /// <param name="entityId">The ID of the entity being requested (if applicable).</param>
        /// <param name="isEntity">Indicates whether the request is for an entity or not.</param>
        /// <returns>A page of entity management details.</returns>
        public async Task<MapSearchPage> GetEntityManagmentService(string adminId, string userId, int entityType, UserStatus? userStatus, string entityId, SearchPage search, bool isEntity, string timeZone)
        {
            return await GetEntityManagmentDetailQ(adminId, userId, entityType, userStatus, entityId, search, this, isEntity, timeZone);
        }
    }
}
