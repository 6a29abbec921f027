using AutoMapper;
using Models.DB;
using Models.DB.Clients;
using Models.DB.CustomFields;
using Models.DB.Users;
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
        CreateMap<CustomerCustomFields, CustomFieldsValueDto>().IncludeMembers(x => x.CustomFields).ForMember(d => d.Id, o => o.MapFrom(s => s.Id));
        CreateMap<EntityCustomFields, CustomFieldsValueDto>().IncludeMembers(x => x.CustomFields).ForMember(d => d.Id, o => o.MapFrom(s => s.Id));
        CreateMap<CustomFields, CustomFieldsValueDto>(MemberList.None);
        CreateMap<Trail, TrailDto>();
        CreateMap<Notes, NotesDto>();
        CreateMap<NotesVM, Notes>();
        CreateMap<NotesCustomerVM, Notes>();
        CreateMap<NotesEntityVM, Notes>();
        CreateMap<Attachments, AttachmentDto>();
        CreateMap<UserSocialLinksDto, UserSocialLinks>();
    }
}
