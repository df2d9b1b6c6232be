using System.Security.Claims;
using DorsaBex.UI.Services;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace DorsaBex.Tests;

public class UserHelperServiceTests : BunitContext
{
    private UserHelperService SignedIn(params Claim[] claims)
    {
        AddAuthorization().SetAuthorized("Sam Admin").SetClaims(claims);
        return new UserHelperService(Services.GetRequiredService<AuthenticationStateProvider>());
    }

    [Fact]
    public async Task A_signed_in_user_gives_their_key_and_name()
    {
        var key = Guid.NewGuid();
        var service = SignedIn(new Claim("systemUserKey", key.ToString()));

        Assert.Equal(key, await service.GetLoggedInUserSystemKey());
        Assert.Equal("Sam Admin", await service.GetLoggedInUserName());
        Assert.True(await service.IsLoggedInUserSystemKey(key));
        Assert.False(await service.IsLoggedInUserSystemKey(Guid.NewGuid()));
    }

    [Fact]
    public async Task Without_the_systemUserKey_claim_the_key_is_empty_and_never_matches()
    {
        var service = SignedIn();

        Assert.Equal(Guid.Empty, await service.GetLoggedInUserSystemKey());
        Assert.False(await service.IsLoggedInUserSystemKey(Guid.Empty));
    }

    [Fact]
    public async Task A_malformed_systemUserKey_claim_gives_the_empty_key()
    {
        var service = SignedIn(new Claim("systemUserKey", "not-a-guid"));

        Assert.Equal(Guid.Empty, await service.GetLoggedInUserSystemKey());
        Assert.False(await service.IsLoggedInUserSystemKey(Guid.Empty));
    }

    [Fact]
    public async Task A_signed_out_visitor_has_no_key_and_no_name()
    {
        AddAuthorization();
        var service = new UserHelperService(Services.GetRequiredService<AuthenticationStateProvider>());

        Assert.Equal(Guid.Empty, await service.GetLoggedInUserSystemKey());
        Assert.Equal("", await service.GetLoggedInUserName());
    }
}
