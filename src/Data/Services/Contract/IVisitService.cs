/*
 * Declares one asynchronous add of a visit from its view model.
 */
using Models.DB;
using Models.Dto.Clients;
using Models.VM;
using System.Collections.Concurrent;

namespace Data.Services.Contract;
public interface IVisitService
{
    Task<bool> Add(VisitVM vm);
}
