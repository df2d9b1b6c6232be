// Stand-in for the AdminPortalBFF's user management endpoints, working on the in-memory store.
using DorsaBex.Contracts.Features.UserManagement.V1.CreateUser;
using DorsaBex.Contracts.Features.UserManagement.V1.PatchName;
using DorsaBex.Contracts.Features.UserManagement.V1.UpdateUser;
using DorsaBex.Contracts.Features.UserManagement.V2.IndexUsers;
using DorsaBex.Contracts.Shared;
using DorsaBex.Contracts.Validators.SystemUser;

namespace DorsaBex.Stubs;

public static class UserEndpoints
{
    private static readonly Dictionary<string, Func<SystemUser, object?>> SortKeys =
        StandIn.SortKeys<SystemUser>(("Name", user => user.Name));

    public static void Map(WebApplication app)
    {
        app.MapPost("api/v2/usermanagement/indexusers", (IndexUserRequest request, Store store) =>
            StandIn.Success(StandIn.Page(
                store.SystemUsers.Where(user => StandIn.Matches(request.OrSearch,
                    (user.Name, request.NameContains), (user.EmailAddress, request.EmailAddressContains))),
                request.Pagination, request.OrderBy, SortKeys, store.ToListItem)));

        app.MapGet("api/v1/usermanagement/businessroles/type/{type}", (string type, Store store) =>
        {
            var roles = store.BusinessRoles
                .Where(role => role.Type.Equals(type, StringComparison.OrdinalIgnoreCase))
                .Select(role => new BusinessRoleListItemModel { BusinessRoleKey = role.BusinessRoleKey, Name = role.Name })
                .ToList();
            return StandIn.Success(new IndexReturnModel<BusinessRoleListItemModel> { TotalMatches = roles.Count, ReturnedItems = roles });
        });

        app.MapPost("api/v1/usermanagement/createuser", async (CreateUserRequest request, Store store) =>
        {
            var validation = await new SystemUserCreateValidator().ValidateAsync(request);
            if (!validation.IsValid)
            {
                return StandIn.Refusal(StatusCodes.Status400BadRequest, validation.Errors.Select(error => error.ErrorMessage).ToList());
            }

            if (UnknownRoles(request.BusinessRoleKeys, store) is { } unknownRoles)
            {
                return unknownRoles;
            }

            if (store.SystemUsers.Any(user => user.EmailAddress.Equals(request.Email, StringComparison.OrdinalIgnoreCase)))
            {
                return StandIn.Refusal(StatusCodes.Status409Conflict, ["That email address is already in use."]);
            }

            var user = Store.Add(store.SystemUsers, new SystemUser
            {
                SystemUserKey = Guid.NewGuid(),
                Name = $"{request.GivenName.Trim()} {request.Surname.Trim()}",
                EmailAddress = request.Email,
                BusinessRoleKeys = request.BusinessRoleKeys.Distinct().ToList()
            });
            return StandIn.Success(user.SystemUserKey.ToString());
        });

        app.MapGet("api/v1/usermanagement/get/{systemUserKey:guid}", (Guid systemUserKey, Store store) =>
            store.FindUser(systemUserKey) is { } user
                ? StandIn.Success(store.ToListItem(user))
                : UserNotFound());

        app.MapPatch("api/v1/usermanagement/updateuser/{systemUserKey:guid}", (Guid systemUserKey, UpdateUserRequest request, Store store) =>
        {
            if (store.FindUser(systemUserKey) is not { } user)
            {
                return UserNotFound();
            }

            if (StandIn.NameRefusal(request.DisplayName) is { } nameRefusal)
            {
                return StandIn.Refusal(StatusCodes.Status400BadRequest, [nameRefusal]);
            }

            if (request.BusinessRoleKeys.Count == 0)
            {
                return StandIn.Refusal(StatusCodes.Status400BadRequest, ["Choose at least one role."]);
            }

            if (UnknownRoles(request.BusinessRoleKeys, store) is { } unknownRoles)
            {
                return unknownRoles;
            }

            user.Name = request.DisplayName.Trim();
            user.BusinessRoleKeys = request.BusinessRoleKeys.Distinct().ToList();
            return StandIn.Success(store.ToListItem(user));
        });

        app.MapPatch("api/v1/usermanagement/toggleactivestatus/{systemUserKey:guid}", (Guid systemUserKey, Store store) =>
        {
            if (store.FindUser(systemUserKey) is not { } user)
            {
                return UserNotFound();
            }

            user.Active = !user.Active;
            return StandIn.Success(store.ToListItem(user));
        });

        app.MapPatch("api/v1/usermanagement/patchname", (PatchNameRequest request, Store store) =>
        {
            if (store.FindUser(request.SystemUserKey) is not { } user)
            {
                return StandIn.Refusal(StatusCodes.Status404NotFound, ["The account was not found."], "Your name was not updated.");
            }

            if (StandIn.NameRefusal(request.Name) is { } nameRefusal)
            {
                return StandIn.Refusal(StatusCodes.Status400BadRequest, [nameRefusal], "Your name was not updated.");
            }

            user.Name = request.Name.Trim();
            return StandIn.Success(user.Name);
        });
    }

    private static IResult UserNotFound() => StandIn.Refusal(StatusCodes.Status404NotFound, ["The user was not found."]);

    private static IResult? UnknownRoles(IEnumerable<Guid> roleKeys, Store store) =>
        roleKeys.All(key => store.BusinessRoles.Any(role => role.BusinessRoleKey == key))
            ? null
            : StandIn.Refusal(StatusCodes.Status400BadRequest, ["One of the chosen roles does not exist."]);
}
