/*
 * Form model for the edited user; Name carries a 120-character limit matching the name field, and
 * Roles holds the selected BusinessRole options.
 */
using System.ComponentModel.DataAnnotations;
using Calrobex.DomainTypes;

namespace DorsaBex.UI.Components.UserManagement.Model;

public class User
{
    public required Guid SystemUserKey { get; set; }
    public required EmailAddress EmailAddress { get; set; }
    [MaxLength(120)]
    public required string Name { get; set; }
    public required bool Active { get; set; }
    public required IEnumerable<BusinessRole> Roles { get; set; }
}
