/*
 * Declares a dashboard Get that takes a user id and returns nothing.
 */
namespace Data.Services.Contract;
public interface IDashboardService
{
    void Get(string userId);
}
