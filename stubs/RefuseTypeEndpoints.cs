// Stand-in for the AdminPortalBFF's refuse type endpoints, working on the in-memory store: the list,
// the icon and European Waste Catalogue code options, and the update.
using DorsaBex.Contracts.Features.RefuseProductManagement.GetRefuseTypeOptions.V1;
using DorsaBex.Contracts.Features.RefuseProductManagement.IndexRefuseTypes.V1;
using DorsaBex.Contracts.Features.RefuseProductManagement.UpdateRefuseTypes.V1;

namespace DorsaBex.Stubs;

public static class RefuseTypeEndpoints
{
    private const string Base = "api/v1/refuseproductmanagement";
    private const int MaxDescriptionLength = 255;

    private static readonly Dictionary<string, Func<RefuseType, object?>> SortKeys =
        StandIn.SortKeys<RefuseType>(("ProductTitle", refuseType => refuseType.ProductTitle));

    public static void Map(WebApplication app)
    {
        app.MapPost($"{Base}/indexrefusetypes", (IndexRefuseTypesRequest request, Store store) =>
            Results.Ok(new IndexRefuseTypesResponse
            {
                IsSuccess = true,
                Data = StandIn.Page(
                    store.RefuseTypes.Where(refuseType =>
                        (string.IsNullOrEmpty(request.Status) || refuseType.Status.Equals(request.Status, StringComparison.OrdinalIgnoreCase))
                        && StandIn.Matches(request.OrSearch,
                            (refuseType.ProductTitle, request.ProductTitleContains), (refuseType.ProductDescription, request.ProductDescriptionContains))),
                    request.Pagination, request.OrderBy, SortKeys, refuseType => ToListItem(refuseType, store))
            }));

        app.MapGet($"{Base}/getrefusetypeoptions", (Store store) =>
            StandIn.Success(new RefuseTypeOptionsModel { Icons = store.CategoryIcons, Codes = store.EuropeanWasteCatalogueCodes }));

        // Saves the description, icon and code, and records who changed it and when.
        app.MapPatch($"/{Base}/updaterefusetype", (RefuseTypeUpdateRequest request, Store store) =>
        {
            if (store.RefuseTypes.FirstOrDefault(refuseType => refuseType.DomainId == request.DomainId) is not { } refuseType)
            {
                return StandIn.Refusal(StatusCodes.Status404NotFound, ["The refuse type was not found."]);
            }

            var iconId = request.CategoryIcon?.DomainId ?? Guid.Empty;
            var codeId = request.EuropeanWasteCatalogueCode?.DomainId ?? Guid.Empty;
            var reason = string.IsNullOrWhiteSpace(request.ProductDescription) ? "A description is required."
                : request.ProductDescription.Length > MaxDescriptionLength ? $"A description can be at most {MaxDescriptionLength} characters."
                : iconId != Guid.Empty && store.CategoryIcons.All(icon => icon.DomainId != iconId) ? "The icon does not exist."
                : codeId != Guid.Empty && store.EuropeanWasteCatalogueCodes.All(code => code.DomainId != codeId) ? "The product code does not exist."
                : null;
            if (reason is not null)
            {
                return StandIn.Refusal(StatusCodes.Status400BadRequest, [reason]);
            }

            refuseType.ProductDescription = request.ProductDescription;
            refuseType.CategoryIconDomainId = iconId == Guid.Empty ? null : iconId;
            refuseType.EuropeanWasteCatalogueCodeDomainId = codeId == Guid.Empty ? null : codeId;
            refuseType.ModifiedOn = DateTime.UtcNow;
            refuseType.ModifiedByName = request.SystemUserName;
            return StandIn.Success(ToListItem(refuseType, store));
        });
    }

    private static RefuseTypeListItem ToListItem(RefuseType refuseType, Store store) => new()
    {
        DomainId = refuseType.DomainId,
        ProductTitle = refuseType.ProductTitle,
        ProductDescription = refuseType.ProductDescription,
        CategoryIconDomainId = refuseType.CategoryIconDomainId,
        CategoryIconName = store.CategoryIcons.FirstOrDefault(icon => icon.DomainId == refuseType.CategoryIconDomainId)?.IconName,
        EuropeanWasteCatalogueCodeDomainId = refuseType.EuropeanWasteCatalogueCodeDomainId,
        EuropeanWasteCatalogueCodeEWCCode = store.EuropeanWasteCatalogueCodes.FirstOrDefault(code => code.DomainId == refuseType.EuropeanWasteCatalogueCodeDomainId)?.EWCCode,
        ModifiedOn = refuseType.ModifiedOn,
        ModifiedByName = refuseType.ModifiedByName
    };
}
