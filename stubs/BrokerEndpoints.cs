// Stand-in for the AdminPortalBFF's broker (brokerage user) endpoints, working on the in-memory
// store. The rules the brokers page states hold here: a brokerage's first broker is its key
// contact; the only active key contact can't stop being one; a broker gets a system user key unless
// another account already has that email, and without one can't be reactivated; no broker is added
// to or enabled in a deactivated brokerage.
using Calrobex.DomainTypes;
using DorsaBex.Contracts.Features.Brokers.CreateBrokerageUser.V1;
using DorsaBex.Contracts.Features.Brokers.GetAllBrokerageUsers.V1;
using DorsaBex.Contracts.Features.Brokers.GetBrokerageUser.V1;
using DorsaBex.Contracts.Features.Brokers.HasOtherKeyContacts.V1;
using DorsaBex.Contracts.Features.Brokers.SetIsActiveBrokerageUser.V1;
using DorsaBex.Contracts.Features.Brokers.UpdateBrokerageUser.V1;

namespace DorsaBex.Stubs;

public static class BrokerEndpoints
{
    private static readonly Dictionary<string, Func<Broker, object?>> SortKeys =
        StandIn.SortKeys<Broker>(("Name", broker => broker.Name.ToString()));

    private const string OnlyKeyContact = "Unable to remove the only active Key Contact";

    public static void Map(WebApplication app)
    {
        app.MapPost("api/v1/BrokerageUserManagement/GetAllBrokerageUsers", (GetAllBrokerageUsersRequest request, Store store) =>
            StandIn.Success(StandIn.Page(
                store.Brokers.Where(broker => broker.BrokerageDomainId == request.BrokerageDomainIdMatches
                    && (!request.KeyContactsOnly || broker.IsKeyContact)
                    && StandIn.Matches(request.OrSearch, (broker.Name.ToString(), request.NameContains))),
                request.Pagination, request.OrderBy, SortKeys, ToListItem)));

        // Given a brokerage: whether it has an active key contact. Given a broker: whether its
        // brokerage has another one.
        app.MapPost("api/v1/BrokerageUserManagement/HasOtherKeyContacts", (HasOtherKeyContactsRequest request, Store store) =>
        {
            if (request.BrokerageUserDomainId is { } brokerDomainId)
            {
                return store.FindBroker(brokerDomainId) is { } broker
                    ? StandIn.Success(ActiveKeyContacts(store, broker.BrokerageDomainId).Any(keyContact => keyContact != broker))
                    : BrokerNotFound();
            }

            return store.FindBrokerage(request.BrokerageDomainId ?? Guid.Empty) is { } brokerage
                ? StandIn.Success(ActiveKeyContacts(store, brokerage.DomainId).Any())
                : StandIn.Refusal(StatusCodes.Status404NotFound, ["The brokerage was not found."]);
        });

        app.MapPost("api/v1/brokerageusermanagement/createbrokerageuser", (CreateBrokerageUserRequest request, Store store) =>
        {
            if (store.FindBrokerage(request.BrokerageDomainId) is not { } brokerage)
            {
                return StandIn.Refusal(StatusCodes.Status404NotFound, ["The brokerage was not found."]);
            }

            var reason = !brokerage.IsActive ? "Unable to add a Broker to a deactivated Brokerage"
                : request.EmailAddress?.IsValid != true ? "Invalid Email"
                : Refusal(request.Name, request.TelephoneNumber);
            if (reason is not null)
            {
                return StandIn.Refusal(StatusCodes.Status400BadRequest, [reason]);
            }

            var emailInUse = store.SystemUsers.Any(user => SameEmail(user.EmailAddress, request.EmailAddress!))
                || store.Brokers.Any(broker => broker.SystemUserKey is not null && SameEmail(broker.EmailAddress, request.EmailAddress!));
            var broker = Store.Add(store.Brokers, new Broker
            {
                DomainId = Guid.NewGuid(),
                BrokerageDomainId = brokerage.DomainId,
                Name = request.Name,
                EmailAddress = request.EmailAddress!,
                TelephoneNumber = request.TelephoneNumber,
                IsKeyContact = request.IsKeyContact || !ActiveKeyContacts(store, brokerage.DomainId).Any(),
                SystemUserKey = emailInUse ? null : Guid.NewGuid()
            });
            return StandIn.Success(broker.DomainId.ToString());
        });

        app.MapGet("api/v1/BrokerageUserManagement/Get/{domainId:guid}", (Guid domainId, Store store) =>
            store.FindBroker(domainId) is { } broker
                ? StandIn.Success(new GetBrokerageUserResponse
                {
                    DomainId = broker.DomainId,
                    Name = broker.Name,
                    EmailAddress = broker.EmailAddress,
                    TelephoneNumber = broker.TelephoneNumber,
                    SystemUserDomainId = broker.SystemUserKey,
                    IsKeyContact = broker.IsKeyContact
                })
                : BrokerNotFound());

        app.MapPost("api/v1/brokerageusermanagement/updatebrokerageuser", (UpdateBrokerageUserRequest request, Store store) =>
        {
            if (store.FindBroker(request.DomainId) is not { } broker)
            {
                return BrokerNotFound();
            }

            var reason = Refusal(request.Name, request.TelephoneNumber)
                ?? (broker.IsKeyContact && !request.IsKeyContact && broker.IsActive
                    && !ActiveKeyContacts(store, broker.BrokerageDomainId).Any(keyContact => keyContact != broker) ? OnlyKeyContact : null);
            if (reason is not null)
            {
                return StandIn.Refusal(StatusCodes.Status400BadRequest, [reason]);
            }

            broker.Name = request.Name;
            broker.TelephoneNumber = request.TelephoneNumber;
            broker.IsKeyContact = request.IsKeyContact;
            return StandIn.Success(new UpdateBrokerageUserResponse());
        });

        // The brokers page shows the first error of an answer that succeeded, so a refusal comes
        // back that way.
        app.MapPatch("api/v1/BrokerageUserManagement/SetIsActiveBrokerageUser", (SetIsActiveBrokerageUserRequest request, Store store) =>
        {
            if (store.FindBroker(request.DomainId) is not { } broker)
            {
                return BrokerNotFound();
            }

            var reason = !request.IsActive ? null
                : store.FindBrokerage(broker.BrokerageDomainId) is not { IsActive: true } ? "Enabling a user is not possible for deactivated Brokerages"
                : broker.SystemUserKey is null ? "User cannot be reactivated as another user has the same email. Please try reactivating that user instead."
                : null;
            if (reason is null)
            {
                broker.IsActive = request.IsActive;
            }

            return Results.Ok(new DorsaBex.Contracts.Common.ResultModel<string> { IsSuccess = true, Errors = reason is null ? null : [reason] });
        });
    }

    private static IResult BrokerNotFound() => StandIn.Refusal(StatusCodes.Status404NotFound, ["The broker was not found."]);

    private static IEnumerable<Broker> ActiveKeyContacts(Store store, Guid brokerageDomainId) =>
        store.Brokers.Where(broker => broker.BrokerageDomainId == brokerageDomainId && broker.IsActive && broker.IsKeyContact);

    private static bool SameEmail(string email, EmailAddress other) => email.Equals(other, StringComparison.OrdinalIgnoreCase);

    private static string? Refusal(Name? name, TelephoneNumber? telephone) =>
        string.IsNullOrWhiteSpace(name?.GivenName) || string.IsNullOrWhiteSpace(name.Surname) ? "A given name and a surname are required."
        : new[] { name.GivenName, name.MiddleName, name.Surname }.Any(part => part?.Length > StandIn.MaxNameLength) ? $"Each part of a name can be at most {StandIn.MaxNameLength} characters."
        : telephone?.IsValid != true ? "Invalid Telephone Number"
        : null;

    private static GetAllBrokerageUsersResponse ToListItem(Broker broker) => new()
    {
        DomainId = broker.DomainId,
        Name = broker.Name.ToString(),
        EmailAddress = broker.EmailAddress,
        TelephoneNumber = broker.TelephoneNumber,
        IsActive = broker.IsActive,
        IsKeyContact = broker.IsKeyContact,
        HasSystemUserKey = broker.SystemUserKey is not null
    };
}
