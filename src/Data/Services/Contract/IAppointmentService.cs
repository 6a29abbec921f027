/*
 * Contract for creating an appointment from a view model, reporting success as a bool.
 */
using Models.VM;

namespace Data.Services.Contract;
public interface IAppointmentService
{
    Task<bool> Add(AppointmentVM vm);
}
