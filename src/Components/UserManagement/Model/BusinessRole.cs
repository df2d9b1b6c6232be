/*
 * A selectable role whose equality and hash depend only on Name, so same-named roles with
 * different keys count as equal.
 */
namespace DorsaBex.UI.Components.UserManagement.Model;

public class BusinessRole
{
    public required Guid BusinessRoleKey { get; set; }
    public required string Name { get; set; }

    public override int GetHashCode() => Name?.GetHashCode() ?? 0;
    public override string? ToString() => Name;
    public override bool Equals(object? o) => (o as BusinessRole)?.Name == Name;
}
