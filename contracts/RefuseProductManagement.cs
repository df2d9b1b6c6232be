/*
 * Contracts for managing refuse types and supplier rate cards: the options a refuse type can
 * choose from, listing and updating refuse types, uploading rate cards, and listing current and
 * historical rate cards. List requests share the paging and ordering models. List responses wrap
 * an IndexReturnModel, which holds the total match count plus the returned page, inside
 * ResultModel with its success flag, message and errors. The option items are records, so value
 * equality lets an edited request's icon or code match an entry from the options lists.
 */
using Calrobex.Contracts.Data;
using Calrobex.Data.Repositories.Models;
using DorsaBex.Contracts.Common;
using DorsaBex.Contracts.Shared;

namespace DorsaBex.Contracts.Features.RefuseProductManagement.GetRefuseTypeOptions.V1
{
    public class RefuseTypeOptionsModel
    {
        /// <summary>
        /// Both lists are nullable, so a consumer must handle either one being absent.
        /// </summary>
        public IList<CategoryIconListItem>? Icons { get; set; }
        public IList<EuropeanWasteCatalogueCodeListItem>? Codes { get; set; }
    }

    /// <summary>
    /// A record, so that a copy equals the option it was made from and a select shows it chosen.
    /// </summary>
    public record CategoryIconListItem
    {
        public Guid DomainId { get; set; }
        public string IconName { get; set; } = "";
        /// <summary>
        /// ToString gives the icon name, so anything that turns the item into text shows that name.
        /// </summary>
        public override string ToString() => IconName;
    }

    /// <summary>
    /// A record for the same reason as CategoryIconListItem: two instances with equal DomainId and
    /// EWCCode compare equal.
    /// </summary>
    public record EuropeanWasteCatalogueCodeListItem
    {
        public Guid DomainId { get; set; }
        public string EWCCode { get; set; } = "";
        public override string ToString() => EWCCode;
    }
}

namespace DorsaBex.Contracts.Features.RefuseProductManagement.IndexRefuseTypes.V1
{
    public class RefuseTypeListItem
    {
        public Guid DomainId { get; set; }
        public string ProductTitle { get; set; } = "";
        public string ProductDescription { get; set; } = "";
        /// <summary>
        /// The icon and the waste code are flattened to an id and a text, each nullable, so either
        /// can be missing.
        /// </summary>
        public Guid? CategoryIconDomainId { get; set; }
        public string? CategoryIconName { get; set; }
        public Guid? EuropeanWasteCatalogueCodeDomainId { get; set; }
        public string? EuropeanWasteCatalogueCodeEWCCode { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string ModifiedByName { get; set; } = "";
    }

    public class IndexRefuseTypesRequest
    {
        public PaginationModel Pagination { get; set; } = new(1, 10);
        public OrderByModel OrderBy { get; set; } = new("", Direction.None, "Id");
        public bool OrSearch { get; set; }
        public string ProductTitleContains { get; set; } = "";
        public string ProductDescriptionContains { get; set; } = "";
        public string Status { get; set; } = "";
    }

    public class IndexRefuseTypesResponse : ResultModel<IndexReturnModel<RefuseTypeListItem>>;
}

namespace DorsaBex.Contracts.Features.RefuseProductManagement.UpdateRefuseTypes.V1
{
    using DorsaBex.Contracts.Features.RefuseProductManagement.GetRefuseTypeOptions.V1;

    public class RefuseTypeUpdateRequest
    {
        public Guid DomainId { get; set; }
        public string ProductTitle { get; set; } = "";
        public string ProductDescription { get; set; } = "";
        /// <summary>
        /// Both default to new, empty items whose DomainId is Guid.Empty.
        /// </summary>
        public CategoryIconListItem CategoryIcon { get; set; } = new();
        public EuropeanWasteCatalogueCodeListItem EuropeanWasteCatalogueCode { get; set; } = new();
        public string SystemUserName { get; set; } = "";
        public Guid SystemUserKey { get; set; }
    }
}

namespace DorsaBex.Contracts.Features.RefuseProductManagement.UploadRateCard.V1
{
    public class UploadRateCardResults
    {
        /// <summary>
        /// Each outcome is a count plus the items as text, reusing the list shape; the two values
        /// are set independently.
        /// </summary>
        public IndexReturnModel<string> Successful { get; set; } = new();
        public IndexReturnModel<string> Unsuccessful { get; set; } = new();
    }

    public class UploadRateCardResponse : ResultModel<UploadRateCardResults>;
}

namespace DorsaBex.Contracts.Features.RefuseProductManagement.CurrentRateCards.V1
{
    /// <summary>
    /// Inherits an int Id from BaseReadDTO alongside RateCardDomainId; the default OrderBy fallback
    /// "Id" names a field of that name.
    /// </summary>
    public class CurrentRateCardListItem : BaseReadDTO
    {
        public Guid RateCardDomainId { get; set; }
        public string SupplierName { get; set; } = "";
        public string RateCardStatus { get; set; } = "";
        public string SubmittedRateCardFileName { get; set; } = "";
        public DateTime EffectiveFrom { get; set; }
        /// <summary>
        /// Nullable: a rate card can have no end date.
        /// </summary>
        public DateTime? EffectiveTo { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string ModifiedByName { get; set; } = "";
    }

    public class CurrentRateCardsRequest
    {
        public PaginationModel Pagination { get; set; } = new(1, 10);
        public OrderByModel OrderBy { get; set; } = new("", Direction.None, "Id");
        public bool OrSearch { get; set; }
        public string SupplierNameContains { get; set; } = "";
        public string SubmittedRateCardFileNameContains { get; set; } = "";
    }

    public class CurrentRateCardsResponse : ResultModel<IndexReturnModel<CurrentRateCardListItem>>;
}

namespace DorsaBex.Contracts.Features.RefuseProductManagement.ToggleRateCardStatus.V1
{
    /// <summary>
    /// Carries only a system user's name and key and the wanted state, with no rate card identifier
    /// in the body.
    /// </summary>
    public class RateCardToggleStatusRequest
    {
        public string SystemUserName { get; set; } = "";
        public Guid SystemUserKey { get; set; }
        public bool Active { get; set; }
    }
}

namespace DorsaBex.Contracts.Features.RefuseProductManagement.HistoryRateCards.V1
{
    /// <summary>
    /// Unlike the current list item, a history row has no Id, status or effective dates.
    /// </summary>
    public class HistoryRateCardListItem
    {
        public Guid RateCardDomainId { get; set; }
        public string SupplierName { get; set; } = "";
        public string SubmittedRateCardFileName { get; set; } = "";
        public DateTime ModifiedOn { get; set; }
        public string ModifiedByName { get; set; } = "";
    }

    /// <summary>
    /// History is queried with the same filters as the current rate cards.
    /// </summary>
    public class HistoryRateCardsRequest : CurrentRateCards.V1.CurrentRateCardsRequest;

    /// <summary>
    /// Wraps the page the same way as the current rate cards response.
    /// </summary>
    public class HistoryRateCardsResponse : ResultModel<IndexReturnModel<HistoryRateCardListItem>>;
}
