/*
 * Backs a server-paged MudBlazor table of brokerages. The table calls ServerReload with its page
 * and sort state; ServerReload posts a request through the "AdminPortalBFF" client and stores the
 * total and the current page in fields. OnSearch sets the shared _search flag and _searchString
 * filter, then asks the table to reload, so every later page request carries the same filter.
 * Changing a brokerage's active status goes through a confirmation dialog whose OnConfirm callback
 * sends a PATCH and reloads the table on success. Rows for inactive brokerages are greyed out.
 */
using DorsaBex.Contracts.Features.Brokerage.DeactivateBrokerage.V1;
using DorsaBex.Contracts.Features.Brokerage.GetAllBrokerages.V1;
using Calrobex.UI.Components.Components.EFConfirmationDialog;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;
using Direction = Calrobex.Data.Repositories.Models.Direction;

namespace DorsaBex.UI.Pages.Brokerage;

[Authorize(Roles = "System Admin,Broker Development Manager")]
[Authorize]
public partial class ManageBrokerage
{
    #region Dependancy Injected Variables 

    [Microsoft.AspNetCore.Components.Inject]
    private NavigationManager navManager { get; set; }

    [Microsoft.AspNetCore.Components.Inject]
    private IDialogService DialogService { get; set; }

    [Microsoft.AspNetCore.Components.Inject]
    private ISnackbar SnackbarService { get; set; }

    [Microsoft.AspNetCore.Components.Inject]
    private IHttpClientFactory HttpClientFactory { get; set; }

    [Microsoft.AspNetCore.Components.Inject]
    public ISnackbar SnackBar { get; set; }

    #endregion

    #region Private members 

    private const string DeactivateIcon =
        "<rect fill=\"none\" height=\"24\" width=\"24\"/><g><path d=\"M8.65,5.82C9.36,4.72,10.6,4,12,4c2.21,0,4,1.79,4,4c0,1.4-0.72,2.64-1.82,3.35L8.65,5.82z M20,17.17 c-0.02-1.1-0.63-2.11-1.61-2.62c-0.54-0.28-1.13-0.54-1.77-0.76L20,17.17z M21.19,21.19L2.81,2.81L1.39,4.22l8.89,8.89 c-1.81,0.23-3.39,0.79-4.67,1.45C4.61,15.07,4,16.1,4,17.22V20h13.17l2.61,2.61L21.19,21.19z\"/></g>";

    private const string ReactivateIcon =
        "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M13,8c0-2.21-1.79-4-4-4S5,5.79,5,8s1.79,4,4,4S13,10.21,13,8z M15,10v2h3v3h2v-3h3v-2h-3V7h-2v3H15z M1,18v2h16v-2 c0-2.66-5.33-4-8-4S1,15.34,1,18z\"/></g>";

    private const string ViewBrokersIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M16 11c1.66 0 2.99-1.34 2.99-3S17.66 5 16 5c-1.66 0-3 1.34-3 3s1.34 3 3 3zm-8 0c1.66 0 2.99-1.34 2.99-3S9.66 5 8 5C6.34 5 5 6.34 5 8s1.34 3 3 3zm0 2c-2.33 0-7 1.17-7 3.5V19h14v-2.5c0-2.33-4.67-3.5-7-3.5zm8 0c-.29 0-.62.02-.97.05 1.16.84 1.97 1.97 1.97 3.45V19h6v-2.5c0-2.33-4.67-3.5-7-3.5z\"/>";

    /// <summary>
    /// The third BreadcrumbItem argument disables the last crumb, so the current page is shown but
    /// not clickable.
    /// </summary>
    private List<BreadcrumbItem> _breadcrumbs = new List<BreadcrumbItem>()
    {
        new BreadcrumbItem("Home", "/"), new BreadcrumbItem("Brokerage management", "", true)
    };


    private MudTable<GetAllBrokeragesResponse> _table = new();

    private string _searchString = string.Empty;

    #endregion

    #region Initialisation

    private IEnumerable<GetAllBrokeragesResponse> _pagedData;
    private int _totalItems;

    /// <summary>
    /// Sent as OrSearch, so the name and email filters are combined as alternatives. It is true
    /// only while a filter longer than two characters is active.
    /// </summary>
    private bool _search;

    /// <summary>
    /// The table calls this for each page, sort or reload request. Any failure still returns a
    /// valid, empty TableData rather than throwing into the table.
    /// </summary>
    private async Task<TableData<GetAllBrokeragesResponse>> ServerReload(TableState state)
    {
        try
        {
            using var client = HttpClientFactory.CreateClient("AdminPortalBFF");

            // MudTable pages are zero-based, while the request is one-based: Page 0 becomes 1 and
            // Page 2 becomes 3. A PageSize of zero falls back to 10, a null sort label is sent as
            // an empty string, and SortDirection is cast to Direction by its numeric value.
            var result = await (await client.PostAsJsonAsync(
                    $"api/v1/BrokerageManagement/GetAllBrokerages",
                    new GetAllBrokeragesRequest
                    {
                        Pagination = new Calrobex.Data.Repositories.Models.PaginationModel(
                            state.Page > 0 ? 1 + state.Page : 1,
                            state.PageSize > 0 ? state.PageSize : 10
                        ),
                        OrderBy = new Calrobex.Data.Repositories.Models.OrderByModel(
                            state.SortLabel ?? "",
                            (Direction)state.SortDirection,
                            "Id"
                        ),
                        OrSearch = _search,
                        NameContains = _searchString,
                        EmailAddressContains = _searchString
                    }))
                .Content.ReadFromJsonAsync<DorsaBex.Contracts.Common.ResultModel<DorsaBex.Contracts.Shared.IndexReturnModel<GetAllBrokeragesResponse>>>();

            // If the body deserializes to null, this line throws and the catch block runs instead.
            _totalItems = result.Data.TotalMatches;
            _pagedData = result?.Data.ReturnedItems ?? new List<GetAllBrokeragesResponse>();
        }
        catch
        {
            // Any failure, including a non-JSON response, leaves the table showing zero rows with
            // a zero total and raises an error snackbar.
            _totalItems = 0;
            _pagedData = new List<GetAllBrokeragesResponse>();
            SnackBar.Add("Oops, something went wrong", Severity.Error);
        }

        return new TableData<GetAllBrokeragesResponse>() { TotalItems = _totalItems, Items = _pagedData };
    }

    /// <summary>
    /// Opens the broker list for one brokerage, keyed by its DomainId in the route.
    /// </summary>
    private void ViewBrokerageUsers(Guid domainId)
    {
        navManager.NavigateTo($"/brokerage/managebrokerageUsers/{domainId}");
    }

    private void OnSearch(string searchString)
    {
        const int minlen = 2;

        searchString = searchString.Trim();

        // The input is trimmed first and must be longer than two characters. For example, "ab "
        // trims to "ab" (length 2) and is ignored, while "abc" starts a search. The same text is
        // used for both the name and the email filter.
        if (searchString.Length > minlen && !string.IsNullOrWhiteSpace(searchString))
        {
            _search = true;
            _searchString = searchString;

            _table.ReloadServerData();
        }

        // A search is cleared only if one is already active and the box is now empty or two
        // characters long or fewer. Clearing resets both the OR flag and the filter text before
        // the reload.
        if (_searchString.Length > minlen)
        {
            if (searchString.Length <= minlen)
            {
                _search = false;
                _searchString = string.Empty;

                _table.ReloadServerData();
            }
        }
    }

    private async Task OpenToggleBrokerageStatusDialog(GetAllBrokeragesResponse brokerage)
    {
        // A brokerage whose IsActive is false is offered "Enable" with no warning; otherwise it is
        // offered "Deactivate" with a warning about linked brokers.
        string action = brokerage.IsActive == false ? "Enable" : "Deactivate";
        string warningText = brokerage.IsActive == false
            ? ""
            : "They will no longer be able to access their account. This will also deactivate all linked brokers.";

        // Button IDs include the action and the DomainId, for example
        // btnConfirmDeactivate-{DomainId}, so each dialog's buttons are distinct. The title
        // becomes "Enable brokerage" or "Deactivate brokerage".
        DialogParameters parameters = new DialogParameters
        {
            {
                "OnConfirm", async () =>
                {
                    await ProcessToggleBrokerageActiveStatus(brokerage);
                }
            },
            { "ContentText", $"Are you sure you want to {action} {brokerage.Name}?" },
            { "DetailsText", warningText },
            { "ConfirmText", char.ToUpper(action[0]) + action[1..] },
            { "CancelText", "Cancel" },
            { "CancelButtonId", $"btnCancel{action}-{brokerage.DomainId}" },
            { "ConfirmButtonId", $"btnConfirm{action}-{brokerage.DomainId}" },
            { "Color", brokerage.IsActive == false ? Color.Success : Color.Error }
        };

        await DialogService.ShowAsync<EFConfirmationDialog>(
            $"{char.ToUpper(action[0]) + action[1..]} brokerage", parameters);
    }

    /// <summary>
    /// The requested IsActive is the opposite of the row's current value. The row object is not
    /// updated, so the success message is still chosen from the old state.
    /// </summary>
    private async Task ProcessToggleBrokerageActiveStatus(GetAllBrokeragesResponse brokerage)
    {
        try
        {
            using var client = HttpClientFactory.CreateClient("AdminPortalBFF");
            SetIsActiveBrokerageRequest brokerageStatusRequest = new SetIsActiveBrokerageRequest
            {
                DomainId = brokerage.DomainId,
                IsActive = brokerage.IsActive == false
            };

            var response = await client.PatchAsJsonAsync(
                $"api/v1/BrokerageManagement/SetIsActiveBrokerage",
                brokerageStatusRequest);

            if (response.IsSuccessStatusCode)
            {
                string message = brokerage.IsActive == false
                    ? brokerage.Name + " has been enabled"
                    : brokerage.Name + " and all linked brokers have been deactivated.";

                SnackbarService.Add(message, Severity.Success);
                // Awaiting the reload means the refreshed row shows the new status before this
                // method returns.
                await _table.ReloadServerData();
            }
            else
            {
                // A non-success status and an exception both produce the same generic error, and
                // the table is left unchanged.
                SnackbarService.Add($"Oops, something went wrong", Severity.Error);
            }
        }
        catch (Exception)
        {
            SnackbarService.Add($"Oops, something went wrong", Severity.Error);
        }
    }

    #endregion

    #region

    /// <summary>
    /// Matches MudTable's row class callback shape. Inactive rows get the grey-out CSS class and
    /// all others get none; the row index does not affect the result.
    /// </summary>
    private string GetRowClass(GetAllBrokeragesResponse brokerage, int index)
    {
        if (brokerage.IsActive == false)
        {
            return "grey-out";
        }
        else
        {
            return "";
        }
    }

    /// <summary>
    /// Re-fetches the current page so an edited brokerage shows its new values.
    /// </summary>
    private void HandleBrokerageEdit() => _table.ReloadServerData();

    #endregion
}
