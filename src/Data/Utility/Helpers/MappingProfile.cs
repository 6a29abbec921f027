using AutoMapper;
using Models.DB;
using Models.DB.CategoriesSpecialty;
using Models.DB.Clients;
using Models.DB.Customers;
using Models.Dto;
using Models.Dto.CategoriesSpecialty;
using Models.Dto.Clients;
using Models.Dto.User;
using Models.DB.Users;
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
        CreateMap<EntityRequest, EntityRequestDto>();
        CreateMap<EntityRequest, RequestDto>();
        CreateMap<Notes, NotesDto>();
        CreateMap<User, UserBasicDetails>();
        CreateMap<UserEntity, UserEntityBasicDetails>();
        CreateMap<InOutBound, InOutBoundDto>();
        CreateMap<User, InOutBoundUserDto>();
        CreateMap<Customer, CustomerDto>();
        CreateMap<Category, CategoryDto>();
        CreateMap<UserEntity, ReferralEntityDetails>();
        CreateMap<Specialty, SpecialtyReferralDto>();
    }
}
