namespace Calrobex.Data.Repositories.Models
{
    /// <summary>
    /// Sort direction; the values match MudBlazor's SortDirection, which callers cast across.
    /// </summary>
    public enum Direction
    {
        None = 0,
        Ascending = 1,
        Descending = 2
    }

    /// <summary>
    /// One page of a list; Page counts from 1.
    /// </summary>
    public record PaginationModel(int Page, int PageSize);

    /// <summary>
    /// Sort by Field in Direction; FallbackField orders rows when Field is empty and breaks ties.
    /// </summary>
    public record OrderByModel(string Field, Direction Direction, string FallbackField);
}

namespace Calrobex.Contracts.Data
{
    public class BaseReadDTO
    {
        public int Id { get; set; }
    }
}

namespace DorsaBex.Contracts.Common
{
    public class ResultModel<T>
    {
        public bool IsSuccess { get; set; }
        public T Data { get; set; } = default!;
        public string? Message { get; set; }
        public List<string>? Errors { get; set; }
    }
}

namespace DorsaBex.Contracts.Shared
{
    using Calrobex.DomainTypes;

    public class IndexReturnModel<T>
    {
        public int TotalMatches { get; set; }
        public IEnumerable<T> ReturnedItems { get; set; } = [];
    }

    public class SystemUserListItemModel
    {
        public Guid SystemUserKey { get; set; }
        public string Name { get; set; } = "";
        public EmailAddress EmailAddress { get; set; } = "";
        public bool? Active { get; set; }
        public IEnumerable<string>? Roles { get; set; }
    }

    public class BusinessRoleListItemModel
    {
        public Guid BusinessRoleKey { get; set; }
        public string Name { get; set; } = "";
    }
}
