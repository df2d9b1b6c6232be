using System.Security.Claims;
using System.Text.Json;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication.Internal;

namespace DorsaBex.UI.Authentication;

/// <summary>
/// The sign-in service sends a user's roles as one array; the default factory would make a single
/// claim of the whole array, so here each role becomes a role claim of its own.
/// </summary>
public class RolesClaimsPrincipalFactory(IAccessTokenProviderAccessor accessor)
    : AccountClaimsPrincipalFactory<RemoteUserAccount>(accessor)
{
    public override async ValueTask<ClaimsPrincipal> CreateUserAsync(RemoteUserAccount account, RemoteAuthenticationUserOptions options)
    {
        var user = await base.CreateUserAsync(account, options);
        if (user.Identity is ClaimsIdentity identity
            && account?.AdditionalProperties.TryGetValue(options.RoleClaim!, out var roles) == true
            && roles is JsonElement { ValueKind: JsonValueKind.Array } roleArray)
        {
            identity.RemoveClaim(identity.FindFirst(options.RoleClaim!));
            foreach (var role in roleArray.EnumerateArray())
            {
                identity.AddClaim(new Claim(options.RoleClaim!, role.GetString()!));
            }
        }

        return user;
    }
}
