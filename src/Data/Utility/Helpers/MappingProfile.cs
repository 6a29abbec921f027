using AutoMapper;
using Models.DB;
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
    }
}
