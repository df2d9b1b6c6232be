/*
 * Backs a Razor page, open only to authorized users in the System Admin role, that lists active
 * refuse types in a server-paged MudTable. OnInitializedAsync creates the HTTP client before its
 * first await, then loads the icon and waste-code options. The table calls ServerReload for each
 * page, which posts paging, sorting and the current search to the API and stores the totals and
 * rows. OnSearch and ReloadTable share the _search and _searchString state with ServerReload and
 * start a reload through _table.
 */
using DorsaBex.Contracts.Common;
using DorsaBex.Contracts.Features.RefuseProductManagement.GetRefuseTypeOptions.V1;
using DorsaBex.Contracts.Features.RefuseProductManagement.IndexRefuseTypes.V1;
using MudBlazor;
using Calrobex.Contracts.Data;
using Calrobex.Data.Repositories.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using System.Net.Http.Json;
using System.Text.Encodings.Web;

namespace DorsaBex.UI.Pages.RefuseProducts;

[Authorize]
[Authorize(Roles = "System Admin")]
public partial class RefuseTypes
{
    [Inject]
    private IDialogService DialogService { get; set; } = null!;
    
    readonly List<string> _fileNames = new();

    [Inject]
    public required IHttpClientFactory HttpClientFactory { get; set; }
    /// <summary>
    /// Assigned in OnInitializedAsync; every request on the page goes through this client.
    /// </summary>
    private HttpClient _http { get; set; } = null!;
    
    [Inject]
    public required ISnackbar Snackbar { get; set; }

    List<BreadcrumbItem> _breadcrumbs = new()
    {
        new BreadcrumbItem("Home", href: "/"),
        new BreadcrumbItem("Refuse types", href: "", disabled: true)
    };

    /// <summary>
    /// Returns per-row HTML attributes that expose the display name and the row's DomainId to the
    /// markup.
    /// </summary>
    public Dictionary<string, object> GetRefuseTypeRowAttributes(RefuseTypeListItem context, string name)
    {
        return new Dictionary<string, object>()
        {
            { "data-name", name },
            { "data-guid", context.DomainId }
        };
    }

    MudTable<RefuseTypeListItem> _table = null!;
    IEnumerable<RefuseTypeListItem> _pagedData = new List<RefuseTypeListItem>();
    int _totalItems;
    string _searchString = string.Empty;
    bool _search;

    /// <summary>
    /// These start as empty lists and stay empty if GetOptions fails or the response leaves a list
    /// null.
    /// </summary>
    IList<CategoryIconListItem> icons = new List<CategoryIconListItem>();
    IList<EuropeanWasteCatalogueCodeListItem> productCodes = new List<EuropeanWasteCatalogueCodeListItem>();

    private async Task<TableData<RefuseTypeListItem>> ServerReload(TableState state)
    {
        // MudTable pages are zero-based and the request uses one-based pages, so page 0 becomes 1
        // and page 2 becomes 3; a page size of 0 falls back to 10.
        var page = state.Page > 0 ? 1 + state.Page : 1;
        var sizeOfPage = state.PageSize > 0 ? state.PageSize : 10;
        var sortingField = state.SortLabel ?? "";
        // This casts by numeric value, so the two enums must keep matching values.
        var direction = (Calrobex.Data.Repositories.Models.Direction)state.SortDirection;

        // The same term is sent for title and description, and OrSearch carries whether a search
        // is active.
        var postObject = new IndexRefuseTypesRequest
        {
            Pagination = new PaginationModel(page, sizeOfPage),
            OrderBy = new OrderByModel(sortingField, direction, "Id"),
            OrSearch = _search,
            ProductTitleContains = _searchString,
            ProductDescriptionContains = _searchString,
            Status = "Active"
        };

        try
        {
            var response = await _http.PostAsJsonAsync("api/v1/refuseproductmanagement/indexrefusetypes", postObject);

            var result = await response.Content.ReadFromJsonAsync<IndexRefuseTypesResponse>();
            if (result is null || !result.IsSuccess)
            {
                // Throwing sends a null or failed result into the same catch as transport and
                // parsing errors.
                throw new Exception();
            }

            _totalItems = result.Data.TotalMatches;
            _pagedData = result.Data.ReturnedItems;
        }
        catch
        {
            // On any failure the table shows zero rows, so a stale page is never kept beside an
            // error.
            _totalItems = 0;
            _pagedData = new List<RefuseTypeListItem>();
            Snackbar.Add("Oops, something went wrong", Severity.Error);
        }

        return new TableData<RefuseTypeListItem>()
        {
            TotalItems = _totalItems,
            Items = _pagedData
        };
    }

    void OnSearch(string searchString)
    {
        var minSearchLength = 2;

        // For example, " ab " trims to "ab", which is too short, while "abc" starts a search.
        searchString = searchString.Trim();

        // The check runs after trimming. A search needs more than 2 characters.
        if (searchString.Length > minSearchLength && !string.IsNullOrWhiteSpace(searchString))
        {
            _search = true;
            _searchString = searchString;

            _table.ReloadServerData();
        }

        // The search is cleared only when one was active and the input becomes 2 characters long or
        // fewer.
        if (_searchString.Length > minSearchLength && searchString.Length <= minSearchLength)
        {
            // Both branches cannot fire in one call, since the first needs more than 2 characters
            // and this one needs 2 or fewer.
            _search = false;
            _searchString = string.Empty;

            _table.ReloadServerData();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        _http = HttpClientFactory.CreateClient("AdminPortalBFF");
        await GetOptions();
    }
    public async Task GetOptions()
    {
        var response = await _http.GetAsync("api/v1/refuseproductmanagement/getrefusetypeoptions");
        // A non-success status gives a null result, which leads to the error snackbar.
        var result = response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ResultModel<RefuseTypeOptionsModel>>() : null;
        if (result is not null && result.IsSuccess) 
        {
            if (result.Data.Icons is not null)
            {
                icons = result.Data.Icons;
            }
            if (result.Data.Codes is not null)
            {
                productCodes = result.Data.Codes;
            }
        }
        else
        {
            Snackbar.Add("Something went wrong.", Severity.Error);
        }
        // This forces a re-render so the loaded options appear.
        StateHasChanged();
    }
    void ReloadTable()
    {
        // This re-runs ServerReload with the table's current paging, sorting and search state.
        _table.ReloadServerData();
    }
}
