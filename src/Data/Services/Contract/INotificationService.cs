/*
 * Declares a paged notification listing per user and timezone, marking all as read, and adding
 * one.
 */
using Models;
using Models.DB;
using Models.Dto;

namespace Data.Services.Contract
{
    public interface INotificationService
    {
        Task<SearchPage> GetAll(string userId, string timezone, SearchPage search);
        Task<bool> MarkAllAsRead(string userId);
        Task<bool> Add(Notification model);
    }
}
