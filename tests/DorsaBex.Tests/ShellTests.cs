using MudBlazor;
using System.Text.Json;
using DorsaBex.UI.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;

namespace DorsaBex.Tests;

public class ShellTests : AppTestContext
{
    [Fact]
    public void Signed_out_the_app_sends_the_visitor_to_sign_in_and_the_layout_offers_LOGIN()
    {
        var app = OpenApp("/");

        Assert.Equal("http://localhost/authentication/login", Navigation.Uri);
        app.WaitForAssertion(() => Assert.Equal("/", app.Find("#btnLogin").GetAttribute("href")));
        Assert.Empty(app.FindAll("#ddlNavbarProfileMenu"));
    }

    [Fact]
    public void Signed_in_the_profile_menu_shows_the_name_my_profile_and_logout()
    {
        SignIn(SamAdmin);
        var app = OpenApp("/");

        app.Find("#ddlNavbarProfileMenu button").Click();
        Assert.Contains("Sam Admin", app.Find("#ddlNavbarProfileMenu").TextContent);
        Assert.Equal("/users/my-profile", app.WaitForElement("#lnkProfileMyProfile").GetAttribute("href"));

        app.Find("#lnkProfileLogout").Click();
        app.WaitForAssertion(() => Assert.Equal("http://localhost/authentication/logout", Navigation.Uri));
    }

    [Fact]
    public void The_nav_shows_each_section_to_the_roles_the_code_names()
    {
        SignIn(BeaManager);
        var app = OpenApp("/");
        Assert.NotEmpty(app.FindAll("#lnkBrokerageManage"));
        Assert.Empty(app.FindAll("#ddlRefuseManage"));
        Assert.Empty(app.FindAll("#lnkUserManage"));

        SignIn(SamAdmin);
        Assert.NotEmpty(app.FindAll("#ddlRefuseManage"));
        Assert.NotEmpty(app.FindAll("#lnkUserManage"));
        Assert.NotEmpty(app.FindAll("#lnkBrokerageManage"));
    }

    [Fact]
    public void The_refuse_group_opens_on_refuse_product_addresses_and_the_drawer_toggles()
    {
        SignIn(SamAdmin);
        var app = OpenApp("/");
        Assert.Equal("false", app.Find("#ddlRefuseManage button").GetAttribute("aria-expanded"));

        Navigation.NavigateTo("/refuseproducts/retailfee");
        app.WaitForAssertion(() => Assert.Equal("true", app.Find("#ddlRefuseManage button").GetAttribute("aria-expanded")));

        var drawer = app.FindComponent<MudDrawer>();
        var wasOpen = drawer.Instance.Open;
        app.Find("#btnShowHideSidePanel").Click();
        app.WaitForAssertion(() => Assert.Equal(!wasOpen, drawer.Instance.Open));
    }

    [Fact]
    public void Home_answers_at_the_root_which_the_logo_and_nav_link_to()
    {
        SignIn(BeaManager);
        var app = OpenApp("/");

        Assert.Contains("Welcome to DorsaBex", app.Markup);
        Assert.Equal("/", app.Find(".mud-appbar a.mud-link").GetAttribute("href"));
        Assert.Equal("/", app.Find("#lnkNavHome a").GetAttribute("href"));
    }

    [Fact]
    public async Task The_claims_factory_gives_each_role_of_the_array_its_own_claim()
    {
        var account = JsonSerializer.Deserialize<RemoteUserAccount>(
            """{"name":"Sam Admin","role":["System Admin","Broker Development Manager"],"systemUserKey":"0e5d8a4c-2b91-4f37-8c6e-1a7b3d9f5e01"}""")!;
        var options = new RemoteAuthenticationUserOptions { AuthenticationType = "oidc", NameClaim = "name", RoleClaim = "role" };

        var user = await new RolesClaimsPrincipalFactory(null!).CreateUserAsync(account, options);

        Assert.Equal("Sam Admin", user.Identity!.Name);
        Assert.True(user.IsInRole("System Admin"));
        Assert.True(user.IsInRole("Broker Development Manager"));
        Assert.Equal(2, user.FindAll("role").Count());
        Assert.Equal("0e5d8a4c-2b91-4f37-8c6e-1a7b3d9f5e01", user.FindFirst("systemUserKey")!.Value);
    }
}

/// <summary>
/// Against an API that fails, a page that throws shows GenericError in the layout, and navigating
/// away recovers it.
/// </summary>
public class GenericErrorTests : AppTestContext
{
    public GenericErrorTests() => FailingPath = "/api/";

    [Fact]
    public void A_page_that_throws_shows_GenericError_until_the_user_navigates_away()
    {
        SignIn(SamAdmin);
        var app = OpenApp("/refuseproducts/supplierprices");
        app.WaitForElement("#error");

        Navigation.NavigateTo("/");
        app.WaitForAssertion(() =>
        {
            Assert.Empty(app.FindAll("#error"));
            Assert.Contains("Welcome to DorsaBex", app.Markup);
        });
    }
}
