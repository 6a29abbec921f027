/*
 * Declares three AddNotes overloads chosen by view model type, of which only the first returns a
 * long. It also declares paged note listings per customer Guid or entity string id, filtered by an
 * int note type. Only the customer listing takes an isAdmin flag.
 */
using Models;
using Models.VM;
using System;
using System.Threading.Tasks;

namespace Data.Services.Contract
{
    public interface INotesService
    {
        Task<long> AddNotes(NotesVM vm,string userId, string createdById);
        Task<bool> AddNotes(NotesCustomerVM vm,string userId, string createdById);
        Task<bool> AddNotes(NotesEntityVM vm, string userId, long userEntityId, string createdById);
        Task<SearchPage> GetAllNotesByCustomerId(Guid customerId, string userId, int noteType, bool isAdmin, SearchPage search, string timezone);
        Task<SearchPage> GetAllNotesByEntityId(string entityId, string userId, int noteType, SearchPage search, string timezone);
    }
}
