// Stand-in for the AdminPortalBFF's user management endpoints, working on the in-memory store.
namespace DorsaBex.Stubs;

public static class UserEndpoints
{
    public static void Map(WebApplication app)
    {
        app.MapGet("api/v1/usermanagement/get/{systemUserKey:guid}", (Guid systemUserKey, Store store) =>
            store.FindUser(systemUserKey) is { } user
                ? StandIn.Success(store.ToListItem(user))
                : StandIn.Refusal(StatusCodes.Status404NotFound, "The user was not found."));
    }
}
