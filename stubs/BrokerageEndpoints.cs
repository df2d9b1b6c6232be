// Stand-in for the AdminPortalBFF's brokerage management endpoints, working on the in-memory store.
// A refused change is answered in the body (IsSuccess false, the reason first in Errors), since the
// edit drawer shows a refusal only from a successful response.
using Calrobex.DomainTypes;
using DorsaBex.Contracts.Features.Brokerage.CreateBrokerage.V1;
using DorsaBex.Contracts.Features.Brokerage.DeactivateBrokerage.V1;
using DorsaBex.Contracts.Features.Brokerage.GetAllBrokerages.V1;
using DorsaBex.Contracts.Features.Brokerage.GetBrokerage.V1;
using DorsaBex.Contracts.Features.Brokerage.UpdateBrokerage.V1;

namespace DorsaBex.Stubs;

public static class BrokerageEndpoints
{
    private static readonly Dictionary<string, Func<Brokerage, object?>> SortKeys =
        StandIn.SortKeys<Brokerage>(("Name", brokerage => brokerage.Name));

    public static void Map(WebApplication app)
    {
        app.MapPost("api/v1/BrokerageManagement/GetAllBrokerages", (GetAllBrokeragesRequest request, Store store) =>
            StandIn.Success(StandIn.Page(
                store.Brokerages.Where(brokerage => StandIn.Matches(request.OrSearch,
                    (brokerage.Name, request.NameContains), (brokerage.EmailAddress, request.EmailAddressContains))),
                request.Pagination, request.OrderBy, SortKeys, ToResponse<GetAllBrokeragesResponse>)));

        app.MapPost("api/v1/brokeragemanagement/createbrokerage", (CreateBrokerageRequest request, Store store) =>
        {
            if (Refusal(request.Name, request.Address, request.EmailAddress, request.TelephoneNumber) is { } reason)
            {
                return StandIn.Refusal(StatusCodes.Status200OK, [reason]);
            }

            var brokerage = Store.Add(store.Brokerages, new Brokerage { DomainId = Guid.NewGuid() });
            Apply(brokerage, request.Name, request.Address, request.EmailAddress, request.TelephoneNumber);
            return StandIn.Success(brokerage.DomainId.ToString());
        });

        app.MapGet("api/v1/BrokerageManagement/GetBrokerage/{domainId:guid}", (Guid domainId, Store store) =>
            store.FindBrokerage(domainId) is { } brokerage
                ? StandIn.Success(ToResponse<GetBrokerageResponse>(brokerage))
                : BrokerageNotFound());

        app.MapPatch("api/v1/brokeragemanagement/updatebrokerage/{domainId:guid}", (Guid domainId, UpdateBrokerageRequest request, Store store) =>
        {
            if (store.FindBrokerage(domainId) is not { } brokerage)
            {
                return BrokerageNotFound();
            }

            if (Refusal(request.Name, request.Address, request.EmailAddress, request.TelephoneNumber) is { } reason)
            {
                return StandIn.Refusal(StatusCodes.Status200OK, [reason]);
            }

            Apply(brokerage, request.Name, request.Address, request.EmailAddress, request.TelephoneNumber);
            return StandIn.Success(new UpdateBrokerageResponse());
        });

        // Deactivating a brokerage also deactivates all its brokers; enabling it leaves them as they are.
        app.MapPatch("api/v1/BrokerageManagement/SetIsActiveBrokerage", (SetIsActiveBrokerageRequest request, Store store) =>
        {
            if (store.FindBrokerage(request.DomainId) is not { } brokerage)
            {
                return BrokerageNotFound();
            }

            brokerage.IsActive = request.IsActive;
            if (!request.IsActive)
            {
                store.Brokers.Where(broker => broker.BrokerageDomainId == brokerage.DomainId).ToList().ForEach(broker => broker.IsActive = false);
            }

            return StandIn.Success(brokerage.IsActive);
        });
    }

    private static IResult BrokerageNotFound() => StandIn.Refusal(StatusCodes.Status404NotFound, ["The brokerage was not found."]);

    /// <summary>
    /// The same rules the drawers check: a name, address line 1 and post town, and a valid email,
    /// UK telephone number and UK postcode.
    /// </summary>
    private static string? Refusal(string? name, Address? address, EmailAddress? email, TelephoneNumber? telephone) =>
        StandIn.NameRefusal(name) is { } nameRefusal ? nameRefusal
        : email?.IsValid != true ? "Invalid Email"
        : telephone?.IsValid != true ? "Invalid Telephone Number"
        : string.IsNullOrWhiteSpace(address?.AddressLine1) ? "Address line 1 is required."
        : string.IsNullOrWhiteSpace(address.PostTown) ? "A post town is required."
        : address.Postcode?.Validate() != true ? "Invalid Postcode"
        : null;

    private static void Apply(Brokerage brokerage, string name, Address address, EmailAddress email, TelephoneNumber telephone)
    {
        brokerage.Name = name.Trim();
        brokerage.Address = address;
        brokerage.EmailAddress = email;
        brokerage.TelephoneNumber = telephone;
    }

    private static TResponse ToResponse<TResponse>(Brokerage brokerage) where TResponse : GetBrokerageResponse, new() => new()
    {
        DomainId = brokerage.DomainId,
        Name = brokerage.Name,
        IsActive = brokerage.IsActive,
        Address = brokerage.Address,
        EmailAddress = brokerage.EmailAddress,
        TelephoneNumber = brokerage.TelephoneNumber
    };
}
