using AutoMapper;
using Models.DB;
using Models.DB.CategoriesSpecialty;
using Models.DB.Users;
using Models.Dto.CategoriesSpecialty;
using Models.Dto.User;
using Models.DB.Customers;
using Models.Dto;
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
        CreateMap<EntityAddress, EntityAddressDto>();
        CreateMap<EntitySpecialty, EntitySpecialtyDto>();
        CreateMap<Category, CategoryDto>();
        CreateMap<Category, CategoriesVM>();
        CreateMap<Specialty, SpecialtyDto>();
        CreateMap<User, UserMinimalDetails>();
        CreateMap<EntityMapDetails, Entity_SPMapDetails>();
        CreateMap<UserEntity, UserEntityBasicDetails>()
            .ForMember(d => d.FirstName, o => o.MapFrom(s => s.Entity!.FirstName))
            .ForMember(d => d.LastName, o => o.MapFrom(s => s.Entity!.LastName))
            .ForMember(d => d.Email, o => o.MapFrom(s => s.Entity!.Email))
            .ForMember(d => d.ProfileImage, o => o.MapFrom(s => s.Entity!.ProfileImage));
        CreateMap<UserEntity, UserEntityFullDetailsDto>()
            .ForMember(d => d.EntityId, o => o.MapFrom(s => s.Id));
    }
}
