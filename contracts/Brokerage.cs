/*
 * Request and response shapes for brokerage and broker (brokerage user) features, grouped by
 * feature and version namespace. Each is a plain settable data class. Email and telephone fields
 * use the EmailAddress and TelephoneNumber domain types, which accept their string defaults
 * through implicit conversion. List requests share the PaginationModel and OrderByModel types.
 * Nothing here checks values; validity comes from IsValid and Validate on the domain types.
 */
using Calrobex.Data.Repositories.Models;
using Calrobex.DomainTypes;

namespace DorsaBex.Contracts.Features.Brokerage.CreateBrokerage.V1
{
    public class CreateBrokerageRequest
    {
        public string Name { get; set; } = "";
        public Address Address { get; set; } = new();
        /// <summary>
        /// The empty-string defaults go through the implicit string conversions, so these
        /// properties start as non-null wrappers rather than null.
        /// </summary>
        public EmailAddress EmailAddress { get; set; } = "";
        public TelephoneNumber TelephoneNumber { get; set; } = "";
    }
}

namespace DorsaBex.Contracts.Features.Brokerage.GetBrokerage.V1
{
    public class GetBrokerageRequest
    {
        public Guid DomainId { get; set; }
    }

    public class GetBrokerageResponse
    {
        public Guid DomainId { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// Nullable, so a response can leave the active state unset instead of reporting false.
        /// </summary>
        public bool? IsActive { get; set; }
        public Address Address { get; set; } = new();
        public EmailAddress EmailAddress { get; set; } = "";
        public TelephoneNumber TelephoneNumber { get; set; } = "";
    }
}

namespace DorsaBex.Contracts.Features.Brokerage.UpdateBrokerage.V1
{
    public class UpdateBrokerageRequest
    {
        public string Name { get; set; } = "";
        public Address Address { get; set; } = new();
        public EmailAddress EmailAddress { get; set; } = "";
        public TelephoneNumber TelephoneNumber { get; set; } = "";
    }

    /// <summary>
    /// Declared with no body, so it carries no fields.
    /// </summary>
    public class UpdateBrokerageResponse;
}

namespace DorsaBex.Contracts.Features.Brokerage.GetAllBrokerages.V1
{
    public class GetAllBrokeragesRequest
    {
        /// <summary>
        /// Defaults to the first page (pages count from 1) of 10 rows.
        /// </summary>
        public PaginationModel Pagination { get; set; } = new(1, 10);
        /// <summary>
        /// The default has no sort field and Direction.None, so by OrderByModel's rule rows are
        /// ordered by the fallback field "Id".
        /// </summary>
        public OrderByModel OrderBy { get; set; } = new("", Direction.None, "Id");
        public bool OrSearch { get; set; }
        public string NameContains { get; set; } = "";
        public string EmailAddressContains { get; set; } = "";
    }

    /// <summary>
    /// A list row carries the same fields as a single brokerage.
    /// </summary>
    public class GetAllBrokeragesResponse : GetBrokerage.V1.GetBrokerageResponse;
}

namespace DorsaBex.Contracts.Features.Brokerage.DeactivateBrokerage.V1
{
    /// <summary>
    /// One request both deactivates and re-enables, chosen by IsActive, despite the
    /// DeactivateBrokerage namespace.
    /// </summary>
    public class SetIsActiveBrokerageRequest
    {
        public Guid DomainId { get; set; }
        public bool IsActive { get; set; }
    }
}

namespace DorsaBex.Contracts.Features.Brokers.CreateBrokerageUser.V1
{
    public class CreateBrokerageUserRequest
    {
        public Name Name { get; set; } = new();
        public EmailAddress EmailAddress { get; set; } = "";
        public TelephoneNumber TelephoneNumber { get; set; } = "";
        /// <summary>
        /// Identifies the brokerage the new user belongs to; unlike the brokerage contracts, the
        /// name here is the structured Name type.
        /// </summary>
        public Guid BrokerageDomainId { get; set; }
        public bool IsKeyContact { get; set; }
    }
}

namespace DorsaBex.Contracts.Features.Brokers.HasOtherKeyContacts.V1
{
    /// <summary>
    /// Set one of the two: a brokerage asks whether it has an active key contact; a broker asks
    /// whether its brokerage has another one.
    /// </summary>
    public class HasOtherKeyContactsRequest
    {
        public Guid? BrokerageDomainId { get; set; }
        public Guid? BrokerageUserDomainId { get; set; }
    }
}

namespace DorsaBex.Contracts.Features.Brokers.GetBrokerageUser.V1
{
    public class GetBrokerageUserResponse
    {
        public Guid DomainId { get; set; }
        public Name Name { get; set; } = new();
        public EmailAddress EmailAddress { get; set; } = "";
        public TelephoneNumber TelephoneNumber { get; set; } = "";
        /// <summary>
        /// Nullable: null when the user has no linked system user identifier.
        /// </summary>
        public Guid? SystemUserDomainId { get; set; }
        public bool IsKeyContact { get; set; }
    }
}

namespace DorsaBex.Contracts.Features.Brokers.UpdateBrokerageUser.V1
{
    /// <summary>
    /// The target user is named by DomainId in the body, and there is no email property, so this
    /// request cannot carry a new email address.
    /// </summary>
    public class UpdateBrokerageUserRequest
    {
        public Guid DomainId { get; set; }
        public Name Name { get; set; } = new();
        public TelephoneNumber TelephoneNumber { get; set; } = "";
        public Guid SystemUserKey { get; set; }
        public bool IsKeyContact { get; set; }
    }

    public class UpdateBrokerageUserResponse;
}

namespace DorsaBex.Contracts.Features.Brokers.GetAllBrokerageUsers.V1
{
    public class GetAllBrokerageUsersRequest
    {
        public PaginationModel Pagination { get; set; } = new(1, 10);
        public OrderByModel OrderBy { get; set; } = new("", Direction.None, "Id");
        /// <summary>
        /// A plain Guid, so a request that never sets it filters on Guid.Empty.
        /// </summary>
        public Guid BrokerageDomainIdMatches { get; set; }
        public bool OrSearch { get; set; }
        public string NameContains { get; set; } = "";
        public bool KeyContactsOnly { get; set; }
    }

    public class GetAllBrokerageUsersResponse
    {
        public Guid DomainId { get; set; }
        /// <summary>
        /// Unlike GetBrokerageUserResponse, the name arrives as one string rather than the
        /// structured Name type.
        /// </summary>
        public string Name { get; set; } = "";
        public EmailAddress EmailAddress { get; set; } = "";
        public TelephoneNumber TelephoneNumber { get; set; } = "";
        public bool? IsActive { get; set; }
        public bool IsKeyContact { get; set; }
        /// <summary>
        /// Reports only whether a system user key exists, without exposing the key itself.
        /// </summary>
        public bool HasSystemUserKey { get; set; }
    }
}

namespace DorsaBex.Contracts.Features.Brokers.SetIsActiveBrokerageUser.V1
{
    public class SetIsActiveBrokerageUserRequest
    {
        public Guid DomainId { get; set; }
        public bool IsActive { get; set; }
    }
}
