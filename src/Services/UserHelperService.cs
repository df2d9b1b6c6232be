/*
 * Answers questions about the signed-in user by fetching the current authentication state on every
 * call and reading its claims. The user's key comes from the systemUserKey claim parsed as a Guid;
 * a missing or unparsable claim yields Guid.Empty. Unauthenticated users get Guid.Empty or an
 * empty name.
 */
using DorsaBex.UI.Shared;
using Microsoft.AspNetCore.Components.Authorization;

namespace DorsaBex.UI.Services
{
    public class UserHelperService : IUserHelperService
    {
        private readonly AuthenticationStateProvider _authenticationStateProvider;//your authentication state

        public UserHelperService(AuthenticationStateProvider authenticationStateProvider)
        {
            _authenticationStateProvider = authenticationStateProvider;
        }

        public async Task<bool> IsLoggedInUserSystemKey(Guid systemUserKey)
        {
            // An empty key returns false at once, so it can never match a user whose claim is
            // missing and therefore parsed as empty.
            if(systemUserKey == Guid.Empty) return false;

            AuthenticationState? authState = await _authenticationStateProvider.GetAuthenticationStateAsync();
            if (authState is not null && authState.User.Identity.IsAuthenticated)
            {
                // Only the first systemUserKey claim is read; any later ones are ignored.
                Guid loggedInUserSystemKey = Guid.TryParse(authState.User.Claims.FirstOrDefault(c => c.Type == "systemUserKey")?.Value, out Guid parsedKey) ? parsedKey : Guid.Empty;

                if(loggedInUserSystemKey != Guid.Empty && loggedInUserSystemKey == systemUserKey)
                {
                    return true;
                }
            }

            return false;
        }

        public async Task<Guid> GetLoggedInUserSystemKey()
        {
            AuthenticationState? authState = await _authenticationStateProvider.GetAuthenticationStateAsync();
            Guid loggedInUserSystemKey = Guid.Empty;
            if (authState is not null && authState.User.Identity.IsAuthenticated)
            {
                loggedInUserSystemKey = Guid.TryParse(authState.User.Claims.FirstOrDefault(c => c.Type == "systemUserKey")?.Value, out Guid parsedKey) ? parsedKey : Guid.Empty;
            }
            return loggedInUserSystemKey;
        }

        public async Task<string> GetLoggedInUserName()
        {
            AuthenticationState? authState = await _authenticationStateProvider.GetAuthenticationStateAsync();
            string name = string.Empty;
            if (authState is not null && authState.User.Identity.IsAuthenticated)
            {
                // The identity's Name is returned as the authentication state provides it.
                name = authState.User.Identity.Name;
            }

            return name;
        }
    }
}
