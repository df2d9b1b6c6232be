/*
 * Async queries for the logged-in user's name and system key, and a check against a given key.
 */
using System;
using System.Threading.Tasks;

namespace DorsaBex.UI.Services
{
    public interface IUserHelperService
    {
        Task<bool> IsLoggedInUserSystemKey(Guid systemUserKey);
        Task<Guid> GetLoggedInUserSystemKey();
        Task<string> GetLoggedInUserName();
    }
}
