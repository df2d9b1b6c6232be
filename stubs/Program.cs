// Starts the stand-ins for the AdminPortalBFF API and the sign-in service on one local port
// (appsettings.json), for the app's origin only.
using DorsaBex.Stubs;

var builder = WebApplication.CreateBuilder(args);
StandIn.AddServices(builder.Services, builder.Configuration["AppOrigin"]!);

var app = builder.Build();
StandIn.Map(app);
app.Run();
