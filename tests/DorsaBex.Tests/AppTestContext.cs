using System.Net;
using System.Security.Claims;
using DorsaBex.Stubs;
using DorsaBex.UI;
using DorsaBex.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;

namespace DorsaBex.Tests;

/// <summary>
/// Renders the app's own pages with the services Program.cs registers; the "AdminPortalBFF" client
/// reaches the API stand-in in process, on a store freshly seeded for each test.
/// </summary>
public abstract class AppTestContext : BunitContext, IAsyncLifetime
{
    /// <summary>
    /// Test users with fixed keys. SignIn passes Roles to the app's role checks and sends Key as
    /// the systemUserKey claim.
    /// </summary>
    public static readonly (string Name, Guid Key, string[] Roles) SamAdmin =
        ("Sam Admin", Guid.Parse("0e5d8a4c-2b91-4f37-8c6e-1a7b3d9f5e01"), ["System Admin", "Broker Development Manager"]);
    public static readonly (string Name, Guid Key, string[] Roles) BeaManager =
        ("Bea Manager", Guid.Parse("7c2f9b3e-8d14-4a6b-b5e0-3f9a2c7d1e02"), ["Broker Development Manager"]);

    /// <summary>
    /// Built in the constructor but only started in InitializeAsync. Until then, Store and
    /// StandInClient are reachable but the server is not listening.
    /// </summary>
    private readonly WebApplication _standIn;
    protected BunitAuthorizationContext Auth { get; }
    protected Store Store => _standIn.Services.GetRequiredService<Store>();
    /// <summary>
    /// Goes straight to the test server and so is not subject to FailingPath, unlike the app's
    /// named client.
    /// </summary>
    protected HttpClient StandInClient => _standIn.GetTestClient();
    protected NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    /// <summary>
    /// While set, API requests whose path contains this text are answered 500 with an empty body.
    /// </summary>
    protected string? FailingPath { get; set; }

    protected AppTestContext()
    {
        var standIn = WebApplication.CreateBuilder();
        standIn.WebHost.UseTestServer();
        StandIn.AddServices(standIn.Services, "http://localhost");
        _standIn = standIn.Build();
        StandIn.Map(_standIn);

        // Every page load waits on HTTP calls through the test server, so waits get a 10 second
        // allowance.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        // In loose mode, JS calls nobody set up, such as MudBlazor's, return default values
        // instead of failing the render.
        JSInterop.Mode = JSRuntimeMode.Loose;
        Services.AddMudServices();
        Services.AddScoped<IUserHelperService, UserHelperService>();
        // The primary handler is FailingFor wrapping the test server's own handler. FailingPath is
        // therefore read on each request, not fixed when the client is made.
        Services.AddHttpClient("AdminPortalBFF", client => client.BaseAddress = new Uri("http://localhost/"))
            .ConfigurePrimaryHttpMessageHandler(() => new FailingFor(this, _standIn.GetTestServer().CreateHandler()));
        // Renders an empty stub in place of the authentication view, so no sign-in redirect flow
        // runs.
        ComponentFactories.AddStub<RemoteAuthenticatorView>();
        Auth = AddAuthorization();
        // The app's own authorization rules, rather than bUnit's stand-in for them.
        Services.AddAuthorizationCore();
        Services.AddSingleton<IAuthorizationService, DefaultAuthorizationService>();
        Services.AddSingleton<IAuthorizationPolicyProvider, DefaultAuthorizationPolicyProvider>();
    }

    public Task InitializeAsync() => _standIn.StartAsync();

    private class FailingFor(AppTestContext context, HttpMessageHandler standIn) : DelegatingHandler(standIn)
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            context.FailingPath is { } path && request.RequestUri!.AbsolutePath.Contains(path)
                ? Task.FromResult(new HttpResponseMessage(HttpStatusCode.InternalServerError) { Content = new StringContent("") })
                : base.SendAsync(request, cancellationToken);
    }

    public new async Task DisposeAsync()
    {
        await base.DisposeAsync();
        await _standIn.DisposeAsync();
    }

    /// <summary>
    /// Marks the user as authorized, with their roles and their key as the systemUserKey claim.
    /// </summary>
    protected void SignIn((string Name, Guid Key, string[] Roles) user) =>
        Auth.SetAuthorized(user.Name).SetRoles(user.Roles).SetClaims(new Claim("systemUserKey", user.Key.ToString()));

    protected Brokerage AddBrokerage(string name, bool isActive = true) => Store.Add(Store.Brokerages, new Brokerage
    {
        DomainId = Guid.NewGuid(),
        Name = name,
        EmailAddress = $"{name.Replace(" ", "").ToLowerInvariant()}@brokers.example",
        TelephoneNumber = "0113 496 0000",
        Address = new Calrobex.DomainTypes.Address { AddressLine1 = "1 High Street", PostTown = "Leeds", Postcode = new() { PostcodeValue = "LS1 1AA" } },
        IsActive = isActive
    });

    /// <summary>
    /// Opens the app at an address, as the browser does: App routes it into MainLayout.
    /// </summary>
    protected IRenderedComponent<App> OpenApp(string address)
    {
        // Navigates before the first render, so the router sees the requested address when App
        // first renders.
        Navigation.NavigateTo(address);
        return Render<App>();
    }
}
