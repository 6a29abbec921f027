/*
 * Maps an appointment view model to its database entity, queues it on the unit of work and saves
 * it, returning the save's result.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Models.DB.Customers;
using Models.VM;

namespace Data.Services.Implementation;

public class AppointmentService : BaseService, IAppointmentService
{

    public async Task<bool> Add(AppointmentVM vm)
    {
	    var entity = Mapper.Map<Appointment>(vm);
	    UnitOfWork.Appointment.Add(entity);
	    return await UnitOfWork.SaveChangesAsync();
    }
}
