/*
 * Request shapes for creating, updating, renaming and listing system users. A FluentValidation
 * validator checks the create request, and it can also check one property at a time for a form.
 */
using Calrobex.Data.Repositories.Models;
using Calrobex.DomainTypes;

namespace DorsaBex.Contracts.Features.UserManagement.V1.CreateUser
{
    public class CreateUserRequest
    {
        public string GivenName { get; set; } = "";
        public string Surname { get; set; } = "";
        public EmailAddress Email { get; set; } = "";
        public IEnumerable<Guid> BusinessRoleKeys { get; set; } = [];
    }
}

namespace DorsaBex.Contracts.Features.UserManagement.V1.UpdateUser
{
    /// <summary>
    /// Unlike CreateUserRequest, the name is a single display name and there is no email.
    /// </summary>
    public class UpdateUserRequest
    {
        public string DisplayName { get; set; } = "";
        public List<Guid> BusinessRoleKeys { get; set; } = [];
    }
}

namespace DorsaBex.Contracts.Features.UserManagement.V1.PatchName
{
    public class PatchNameRequest
    {
        public string Name { get; set; } = "";
        public Guid SystemUserKey { get; set; }
    }
}

namespace DorsaBex.Contracts.Features.UserManagement.V2.IndexUsers
{
    public class IndexUserRequest
    {
        public bool OrSearch { get; set; }
        public string NameContains { get; set; } = "";
        public string EmailAddressContains { get; set; } = "";
        public PaginationModel Pagination { get; set; } = new(1, 10);
        public OrderByModel OrderBy { get; set; } = new("", Direction.None, "Id");
    }
}

namespace DorsaBex.Contracts.Validators.SystemUser
{
    using DorsaBex.Contracts.Features.UserManagement.V1.CreateUser;
    using FluentValidation;

    public class SystemUserCreateValidator : AbstractValidator<CreateUserRequest>
    {
        public SystemUserCreateValidator()
        {
            // The given name and the surname must each be non-empty and at most 120 characters.
            RuleFor(user => user.GivenName).NotEmpty().MaximumLength(120);
            RuleFor(user => user.Surname).NotEmpty().MaximumLength(120);
            // The null check makes a missing email fail this rule with its message instead of
            // throwing.
            RuleFor(user => user.Email).Must(email => email?.IsValid == true).WithMessage("Invalid Email");
            // An empty role list fails, since NotEmpty on a collection needs at least one item.
            RuleFor(user => user.BusinessRoleKeys).NotEmpty().WithMessage("Choose at least one role");
        }

        /// <summary>
        /// Validates one property of a CreateUserRequest, in the form MudForm's Validation takes:
        /// (model, property name) to the messages for that property.
        /// </summary>
        public Func<object, string, Task<IEnumerable<string>>> ValidateValue => async (model, propertyName) =>
        {
            // IncludeProperties limits the run to the rules for the named property; for example,
            // "Email" runs only the email rule. The cast throws if the model is not a
            // CreateUserRequest.
            var result = await ValidateAsync(ValidationContext<CreateUserRequest>.CreateWithOptions(
                (CreateUserRequest)model, options => options.IncludeProperties(propertyName)));
            // An empty sequence means the property passed.
            return result.Errors.Select(error => error.ErrorMessage);
        };
    }
}
