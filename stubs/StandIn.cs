// Stand-in for the AdminPortalBFF API and the sign-in service: the services, the endpoints and the
// answers they share.
using Calrobex.Data.Repositories.Models;
using DorsaBex.Contracts.Common;
using DorsaBex.Contracts.Shared;

namespace DorsaBex.Stubs;

public static class StandIn
{
    public static void AddServices(IServiceCollection services, string appOrigin)
    {
        services.AddSingleton(_ => Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        services.AddCors(options => options.AddDefaultPolicy(policy =>
            policy.WithOrigins(appOrigin).AllowAnyHeader().AllowAnyMethod()));
    }

    public static void Map(WebApplication app)
    {
        app.UseCors();

        // One request at a time works on the store, so no request sees another half done.
        var storeGate = new SemaphoreSlim(1, 1);
        app.Use(async (context, next) =>
        {
            await storeGate.WaitAsync();
            try { await next(context); }
            finally { storeGate.Release(); }
        });

        SignInEndpoints.Map(app);
        UserEndpoints.Map(app);
        BrokerageEndpoints.Map(app);
        BrokerEndpoints.Map(app);
        RateCardEndpoints.Map(app);
        RefuseTypeEndpoints.Map(app);
    }

    public const int MaxNameLength = 120;

    /// <summary>
    /// Why a name is refused (missing, or longer than MaxNameLength once trimmed), or null.
    /// </summary>
    public static string? NameRefusal(string? name) =>
        string.IsNullOrWhiteSpace(name) ? "A name is required."
        : name.Trim().Length > MaxNameLength ? $"A name can be at most {MaxNameLength} characters."
        : null;

    public static IResult Success<T>(T data) => Results.Ok(new ResultModel<T> { IsSuccess = true, Data = data });

    public static IResult Refusal(int statusCode, List<string> reasons, string? message = null) =>
        Results.Json(new ResultModel<string> { IsSuccess = false, Message = message, Errors = reasons }, statusCode: statusCode);

    /// <summary>
    /// With orSearch, a row matches when any filter's text is in its value; otherwise every filter
    /// that has text must be. Matching ignores case.
    /// </summary>
    public static bool Matches(bool orSearch, params (string? Value, string? Filter)[] filters) =>
        orSearch
            ? filters.Any(filter => Contains(filter.Value, filter.Filter))
            : filters.All(filter => string.IsNullOrEmpty(filter.Filter) || Contains(filter.Value, filter.Filter));

    private static bool Contains(string? value, string? filter) =>
        !string.IsNullOrEmpty(filter) && (value ?? "").Contains(filter, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Sorts by the asked field when it is one of sortKeys and a direction is given, else by Id, and
    /// returns the asked page (counted from 1) with the number of all matches.
    /// </summary>
    public static IndexReturnModel<TItem> Page<TRow, TItem>(IEnumerable<TRow> rows, PaginationModel pagination, OrderByModel? orderBy,
        IReadOnlyDictionary<string, Func<TRow, object?>> sortKeys, Func<TRow, TItem> toItem) where TRow : Entity
    {
        var sorted = orderBy is { Direction: not Direction.None } && sortKeys.TryGetValue(orderBy.Field, out var sortKey)
            ? (orderBy.Direction == Direction.Descending ? rows.OrderByDescending(sortKey) : rows.OrderBy(sortKey)).ThenBy(row => row.Id)
            : rows.OrderBy(row => row.Id);
        var matches = sorted.ToList();
        var pageSize = Math.Max(pagination.PageSize, 1);
        return new IndexReturnModel<TItem>
        {
            TotalMatches = matches.Count,
            ReturnedItems = matches.Skip((Math.Max(pagination.Page, 1) - 1) * pageSize).Take(pageSize).Select(toItem).ToList()
        };
    }

    public static Dictionary<string, Func<TRow, object?>> SortKeys<TRow>(params (string Field, Func<TRow, object?> Key)[] keys) =>
        keys.ToDictionary(key => key.Field, key => key.Key, StringComparer.OrdinalIgnoreCase);
}
