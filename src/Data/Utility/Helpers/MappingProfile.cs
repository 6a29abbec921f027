/*
 * Registers the AutoMapper maps between database models, DTOs and view models; Program.cs loads
 * every profile in this assembly through AddAutoMapper. Most maps rely on matching member names.
 * The explicit settings cover members whose names differ, values taken from a navigation, and
 * destination members that must be left alone.
 */
using AutoMapper;
using Models.DB;
using Models.DB.Clients;
using Models.DB.CustomFields;
using Models.DB.Users;
using Models.DB.CategoriesSpecialty;
using Models.DB.Organizations;
using Models.DB.Roles;
using Models.Dto.CategoriesSpecialty;
using Models.Dto.Roles;
using Models.Dto.User;
using Models.DB.Clients;
using Models.DB.Customers;
using Models.Dto;
using Models.Dto.Clients;
using Models.Dto.CustomFields;
using Models.VM;

namespace Data.Utility.Helpers;

/// <summary>The AutoMapper maps the services use.</summary>
public class MappingProfile : Profile
{
    public MappingProfile()
    {
        CreateMap<Settings, SettingsDto>();
        CreateMap<Notification, NotificationDto>();
        CreateMap<AppointmentVM, Appointment>();
        CreateMap<VisitVM, Visits>();
        CreateMap<Customer, CustomerDto>();
        CreateMap<EmergencyContactDto, EmergencyContact>();
        CreateMap<CustomFieldVM, CustomFields>();
        CreateMap<CustomFields, CustomFieldsDto>();
        // IncludeMembers copies the linked field definition's members through the CustomFields map
        // below, while Id is taken from the value row rather than from the definition.
        CreateMap<CustomerCustomFields, CustomFieldsValueDto>().IncludeMembers(x => x.CustomFields).ForMember(d => d.Id, o => o.MapFrom(s => s.Id));
        CreateMap<EntityCustomFields, CustomFieldsValueDto>().IncludeMembers(x => x.CustomFields).ForMember(d => d.Id, o => o.MapFrom(s => s.Id));
        // MemberList.None turns off unmapped-member validation for this map, since it fills only
        // part of the DTO.
        CreateMap<CustomFields, CustomFieldsValueDto>(MemberList.None);
        CreateMap<Trail, TrailDto>();
        CreateMap<Notes, NotesDto>();
        CreateMap<NotesVM, Notes>();
        CreateMap<NotesCustomerVM, Notes>();
        CreateMap<NotesEntityVM, Notes>();
        CreateMap<Attachments, AttachmentDto>();
        CreateMap<UserSocialLinksDto, UserSocialLinks>();
        // Because Specialties and Created_at are ignored, mapping a DTO onto an existing Category
        // keeps its specialty list and creation time.
        CreateMap<CategoryDto, Category>().ForMember(d => d.Specialties, o => o.Ignore()).ForMember(d => d.Created_at, o => o.Ignore());
        CreateMap<Category, CategoryDto>();
        CreateMap<Specialty, SpecialtyDto>();
        CreateMap<Category, CategoriesVM>();
        CreateMap<Specialty, SpecialtyVM>();
        // Latitude and Longitude are not taken from the view model, so mapping onto an existing
        // Location leaves them unchanged.
        CreateMap<LocationVM, Location>().ForMember(d => d.Latitude, o => o.Ignore()).ForMember(d => d.Longitude, o => o.Ignore());
        CreateMap<LocationDto, Location>().ReverseMap();
        CreateMap<Organization, OrganizationDto>().ReverseMap();
        // The DTO's Id is the access area's id (AccessId), not the RoleAccess row id.
        CreateMap<RoleAccess, RoleAccessDto>().ForMember(d => d.Id, o => o.MapFrom(s => s.AccessId));
        CreateMap<Role, RolesWithDisplayNameDto>();
        // Roles is left unmapped for the caller to fill.
        CreateMap<User, TeamDto>().ForMember(d => d.Roles, o => o.Ignore());
        CreateMap<EntityAddress, EntityAddressDto>();
        CreateMap<EntitySpecialty, EntitySpecialtyDto>();
        CreateMap<User, UserMinimalDetails>();
        CreateMap<EntityMapDetails, Entity_SPMapDetails>();
        // Name, email and profile image are taken from the linked Entity user rather than from
        // UserEntity itself.
        CreateMap<UserEntity, UserEntityBasicDetails>()
            .ForMember(d => d.FirstName, o => o.MapFrom(s => s.Entity!.FirstName))
            .ForMember(d => d.LastName, o => o.MapFrom(s => s.Entity!.LastName))
            .ForMember(d => d.Email, o => o.MapFrom(s => s.Entity!.Email))
            .ForMember(d => d.ProfileImage, o => o.MapFrom(s => s.Entity!.ProfileImage));
        // EntityId receives the UserEntity row's own Id.
        CreateMap<UserEntity, UserEntityFullDetailsDto>()
            .ForMember(d => d.EntityId, o => o.MapFrom(s => s.Id));
        CreateMap<EntityRequest, EntityRequestDto>();
        CreateMap<EntityRequest, RequestDto>();
        CreateMap<User, UserBasicDetails>();
        CreateMap<InOutBound, InOutBoundDto>();
        CreateMap<User, InOutBoundUserDto>();
        CreateMap<UserEntity, ReferralEntityDetails>();
        CreateMap<Specialty, SpecialtyReferralDto>();
    }
}
