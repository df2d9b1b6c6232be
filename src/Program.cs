/*
 * Starts the Blazor WebAssembly app. It registers the root components and a named HTTP client for
 * the back end that attaches access tokens. It sets up OIDC sign-in bound from configuration, with
 * roles split by the custom factory, and adds the MudBlazor services and the user helper.
 */
using DorsaBex.UI;
using DorsaBex.UI.Authentication;
using DorsaBex.UI.Services;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using MudBlazor.Services;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

// Every API call goes through this client, carrying the signed-in user's access token.
var apiBaseAddress = builder.Configuration["AdminPortalBFF:BaseAddress"]!;
// authorizedUrls limits token attachment to requests under the configured base address.
builder.Services.AddHttpClient("AdminPortalBFF", client => client.BaseAddress = new Uri(apiBaseAddress))
    .AddHttpMessageHandler(services => services.GetRequiredService<AuthorizationMessageHandler>()
        .ConfigureHandler(authorizedUrls: [apiBaseAddress]));

builder.Services.AddOidcAuthentication(options =>
{
    builder.Configuration.Bind("Oidc", options.ProviderOptions);
    // The factory reads the roles array under this same key.
    options.UserOptions.RoleClaim = "role";
}).AddAccountClaimsPrincipalFactory<RolesClaimsPrincipalFactory>();

builder.Services.AddMudServices();
builder.Services.AddScoped<IUserHelperService, UserHelperService>();

await builder.Build().RunAsync();
