/*
 * Creates a visit by mapping the view model to a Visits entity, staging it and saving; returns
 * whether any row was written.
 */
using AutoMapper;
using Data.Services.BaseServices;
using Data.Services.Contract;
using Models.DB.Customers;
using Models.VM;

namespace Data.Services.Implementation;
public class VisitService : BaseService, IVisitService
{
    public async Task<bool> Add(VisitVM vm)
    {
        var model = Mapper.Map<Visits>(vm);
        UnitOfWork.Visits.Add(model);
        return await UnitOfWork.SaveChangesAsync();
    }
}
