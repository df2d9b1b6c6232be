/*
 * Shows a server-paged table of current supplier rate cards, where a System Admin can search, sort
 * by last update, download a card's file and activate or deactivate a card. The render tree is
 * built by hand; the table captures itself into _table and pulls each page through ServerReload.
 * ServerReload turns the table state and the search fields into a GET query on the
 * "AdminPortalBFF" client. OnSearch, the upload drawer callback and a successful status toggle all
 * go back through _table.ReloadServerData, so every change of filter or data reaches the screen by
 * refetching the page. The toggle asks for confirmation in a dialog, sends a PATCH on confirm and
 * then reloads.
 */
using DorsaBex.Contracts.Common;
using DorsaBex.Contracts.Features.RefuseProductManagement.CurrentRateCards.V1;
using DorsaBex.Contracts.Features.RefuseProductManagement.ToggleRateCardStatus.V1;
using DorsaBex.UI.Components.RefuseProducts;
using DorsaBex.UI.Services;
using Calrobex.Data.Repositories.Models;
using Calrobex.UI.Components.Components.EFConfirmationDialog;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System.Net.Http.Json;
using System.Text.Json;
using System.Web;

namespace DorsaBex.UI.Pages.RefuseProducts.SupplierPrices;

/// <summary>
/// The route is reachable only by an authenticated user who is also in the "System Admin" role.
/// </summary>
[Authorize]
[Authorize(Roles = "System Admin")]
[Route("/refuseproducts/supplierprices")]
public class Current : ComponentBase
{
    [Inject] IDialogService DialogService { get; set; }
    [Inject] private IJSRuntime JSRuntime { get; set; }
    [Inject] private IUserHelperService UserHelperService { get; set; }
    [Inject] private ISnackbar SnackbarService { get; set; }
    /// <summary>
    /// Every backend call creates the named "AdminPortalBFF" client and disposes it when the method
    /// ends.
    /// </summary>
    [Inject] private IHttpClientFactory HttpClientFactory { get; set; }
    /// <summary>
    /// One request object is shared by all toggle calls; its user name, user key and Active flag
    /// are overwritten just before each PATCH, so the initial values are never sent.
    /// </summary>
    public RateCardToggleStatusRequest _model { get; set; } = new RateCardToggleStatusRequest()
    {
        SystemUserName = string.Empty,
        SystemUserKey = Guid.Empty
    };
    /// <summary>
    /// Assigned by the component reference capture at the end of the table's render, so the reload
    /// calls that use it need the page to have rendered once.
    /// </summary>
    MudTable<CurrentRateCardListItem> _table;
    /// <summary>
    /// Cache of the last page fetched by ServerReload; nothing else writes it.
    /// </summary>
    private IEnumerable<CurrentRateCardListItem> _pagedData;
    private int _totalItems;
    /// <summary>
    /// Trimmed search text sent to the server; OnSearch sets it only to text longer than two
    /// characters, or back to empty.
    /// </summary>
    private string _searchString = string.Empty;
    /// <summary>
    /// Sent as orSearch and kept in step with _searchString: true while a search text is in force.
    /// </summary>
    private bool _search;

    /// <summary>
    /// The third constructor argument marks the current-page crumb as disabled.
    /// </summary>
    private List<BreadcrumbItem> _breadcrumbs =
        new List<BreadcrumbItem>()
        {
            new BreadcrumbItem("Home", "/"),
            new BreadcrumbItem("Refuse Product Management - Supplier Prices", "", true),
        };

    /// <summary>
    /// Blazor diffs the tree by these sequence numbers, so each call site needs a fixed literal
    /// number; renumbering or reusing them while editing can upset the diffing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");

        builder.OpenComponent<MudBreadcrumbs>(1);
        builder.AddAttribute(2, "Items", _breadcrumbs);
        builder.CloseComponent();

        // Flex row holding the History link on one side and the upload drawer on the other.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "style", "display: flex; justify-content: space-between");
        builder.AddAttribute(6, "class", "mb-4");

        builder.OpenComponent<MudButton>(7);
        builder.AddAttribute(8, "Href", "/refuseproducts/supplierprices/history");
        builder.AddAttribute(9, "id", "btnHistory");
        // The Replace calls adjust two number strings in the path markup before it is passed on as
        // the button's start icon.
        builder.AddAttribute(10, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M13 3c-4.97 0-9 4.03-9 9H1l3.89 3.89.07.14L9 12H6c0-3.870 3.13-7 7-7s7 3.13 7 7-3.13 7-7 7c-1.93 0-3.68-.79-4.94-2.06l-1.42 1.420C8.27 19.99 10.51 21 13 21c4.97 0 9-4.03 9-9s-4.03-9-9-9zm-1 5v5l4.28 2.54.72-1.21-3.5-2.08V8H12z\"/>".Replace("3.870", "3.87").Replace("1.420C", "1.42C"));
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(content => content.AddContent(12, "History")));
        builder.CloseComponent();

        builder.OpenComponent<DrawerUploadRateCard>(14);
        builder.AddAttribute(15, "AnchorDrawer", Anchor.Bottom);
        // Whenever the drawer raises OnStateChange the table refetches its current page.
        builder.AddAttribute(16, "OnStateChange", EventCallback.Factory.Create(this, HandleUploadEvent));
        builder.CloseComponent();

        builder.CloseElement();

        builder.OpenComponent<MudTable<CurrentRateCardListItem>>(18);
        builder.AddAttribute(19, "id", "tblSupplierPrices");
        // The table's cancellation token is discarded, so a page request already sent is not
        // cancelled when the table asks again.
        builder.AddAttribute(20, "ServerData", new Func<TableState, CancellationToken, Task<TableData<CurrentRateCardListItem>>>((state, _) => ServerReload(state)));
        builder.AddAttribute(21, "Hover", true);
        builder.AddAttribute(22, "Dense", false);
        builder.AddAttribute(23, "Striped", true);
        builder.AddAttribute(24, "Bordered", false);
        // Inactive rows get the "grey-out" class from GetRowClass.
        builder.AddAttribute(25, "RowClassFunc", new Func<CurrentRateCardListItem, int, string>(GetRowClass));
        builder.AddAttribute(26, "ToolBarContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudTextField<string>>(27);
            toolbar.AddAttribute(28, "id", "txtSearchCurrentPrices");
            toolbar.AddAttribute(29, "Immediate", true);
            toolbar.AddAttribute(30, "Clearable", true);
            // Immediate makes ValueChanged fire on every keystroke, so OnSearch decides whether
            // each change starts, keeps or drops a server search.
            toolbar.AddAttribute(31, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearch));
            toolbar.AddAttribute(32, "Adornment", Adornment.Start);
            toolbar.AddAttribute(33, "AdornmentIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>");
            toolbar.AddAttribute(34, "AdornmentColor", Color.Dark);
            toolbar.AddAttribute(35, "IconSize", Size.Medium);
            toolbar.AddAttribute(36, "Class", "mt-0");
            // Search input is capped at 120 characters before trimming.
            toolbar.AddAttribute(37, "MaxLength", 120);
            toolbar.AddAttribute(38, "AutoGrow", true);
            toolbar.AddAttribute(39, "MaxLines", 2);
            toolbar.AddAttribute(40, "Placeholder", "Search");
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudSpacer>(42);
            toolbar.CloseComponent();
        }));
        builder.AddAttribute(43, "HeaderContent", (RenderFragment)(header =>
        {
            header.OpenComponent<MudTh>(44);
            header.AddAttribute(45, "id", "tblHeaderSupplierName");
            header.AddAttribute(46, "Class", "efth");
            header.AddAttribute(47, "ChildContent", (RenderFragment)(th => th.AddContent(48, "Supplier")));
            header.CloseComponent();

            header.OpenComponent<MudTh>(50);
            header.AddAttribute(51, "id", "tblHeaderSupplierRateCard");
            header.AddAttribute(52, "Class", "efth");
            header.AddAttribute(53, "ChildContent", (RenderFragment)(th => th.AddContent(54, "Rate Card")));
            header.CloseComponent();

            header.OpenComponent<MudTh>(56);
            header.AddAttribute(57, "id", "tblHeaderEffectiveFrom");
            header.AddAttribute(58, "Class", "efth");
            header.AddAttribute(59, "ChildContent", (RenderFragment)(th => th.AddContent(60, "Effective From")));
            header.CloseComponent();

            header.OpenComponent<MudTh>(62);
            header.AddAttribute(63, "id", "tblHeaderEffectiveTo");
            header.AddAttribute(64, "Class", "efth");
            header.AddAttribute(65, "ChildContent", (RenderFragment)(th => th.AddContent(66, "Effective To")));
            header.CloseComponent();

            header.OpenComponent<MudTh>(68);
            header.AddAttribute(69, "id", "tblHeaderLastUpdated");
            header.AddAttribute(70, "Class", "efth");
            header.AddAttribute(71, "ChildContent", (RenderFragment)(th =>
            {
                // The only sortable column; its label "ModifiedOn" reaches ServerReload as
                // state.SortLabel and is sent to the server as the order field, starting
                // descending.
                th.OpenComponent<MudTableSortLabel<CurrentRateCardListItem>>(72);
                th.AddAttribute(73, "id", "tblHeaderLastUpdatedSort");
                th.AddAttribute(74, "SortLabel", "ModifiedOn");
                th.AddAttribute(75, "InitialDirection", SortDirection.Descending);
                th.AddAttribute(76, "Class", "efsortlabel");
                th.AddAttribute(77, "ChildContent", (RenderFragment)(label => label.AddContent(78, "Last Updated")));
                th.CloseComponent();
            }));
            header.CloseComponent();

            header.OpenComponent<MudTh>(80);
            header.AddAttribute(81, "id", "tblHeaderUser");
            header.AddAttribute(82, "Class", "efth");
            header.AddAttribute(83, "ChildContent", (RenderFragment)(th => th.AddContent(84, "User")));
            header.CloseComponent();

            header.OpenComponent<MudTh>(86);
            header.AddAttribute(87, "id", "tblHeaderActions");
            header.AddAttribute(88, "Class", "efth");
            header.CloseComponent();
        }));
        // Each cell gets data- attributes from GetSupplierRowAttributes naming the card, its
        // active flag and the cell, so every element in a row can be found by card id and role.
        builder.AddAttribute(89, "RowTemplate", (RenderFragment<CurrentRateCardListItem>)(context => row =>
        {
            row.OpenComponent<MudTd>(90);
            row.AddAttribute(91, "UserAttributes", GetSupplierRowAttributes(context, "supplier-name"));
            row.AddAttribute(92, "DataLabel", "Supplier Name");
            row.AddAttribute(93, "ChildContent", (RenderFragment)(cell =>
            {
                cell.AddContent(94, context.SupplierName);
                cell.AddContent(95, " ");
                // Any status other than the exact string "Active", including null, adds
                // "(Deactivated)" after the supplier name.
                cell.AddContent(96, context.RateCardStatus != "Active" ? "(Deactivated)" : "");
            }));
            row.CloseComponent();

            row.OpenComponent<MudTd>(98);
            row.AddAttribute(99, "UserAttributes", GetSupplierRowAttributes(context, "rate-card"));
            row.AddAttribute(100, "DataLabel", "Rate Card");
            row.AddAttribute(101, "ChildContent", (RenderFragment)(cell => cell.AddContent(102, context.SubmittedRateCardFileName)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(104);
            row.AddAttribute(105, "UserAttributes", GetSupplierRowAttributes(context, "effective-from"));
            row.AddAttribute(106, "DataLabel", "Effective From");
            // Shown as day/month/year with two-digit day and month, taken from the date part only.
            row.AddAttribute(107, "ChildContent", (RenderFragment)(cell => cell.AddContent(108, context.EffectiveFrom.Date.ToString("dd/MM/yyyy"))));
            row.CloseComponent();

            row.OpenComponent<MudTd>(110);
            row.AddAttribute(111, "UserAttributes", GetSupplierRowAttributes(context, "effective-to"));
            row.AddAttribute(112, "DataLabel", "Effective To");
            // A null EffectiveTo gives null content, which leaves the cell empty.
            row.AddAttribute(113, "ChildContent", (RenderFragment)(cell => cell.AddContent(114, context.EffectiveTo?.Date.ToString("dd/MM/yyyy"))));
            row.CloseComponent();

            row.OpenComponent<MudTd>(116);
            row.AddAttribute(117, "UserAttributes", GetSupplierRowAttributes(context, "last-updated"));
            row.AddAttribute(118, "DataLabel", "ModifiedOn");
            // Added without a format string, so the value is shown in its default text form.
            row.AddAttribute(119, "ChildContent", (RenderFragment)(cell => cell.AddContent(120, context.ModifiedOn)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(122);
            row.AddAttribute(123, "UserAttributes", GetSupplierRowAttributes(context, "user"));
            row.AddAttribute(124, "DataLabel", "User");
            row.AddAttribute(125, "ChildContent", (RenderFragment)(cell => cell.AddContent(126, context.ModifiedByName)));
            row.CloseComponent();

            row.OpenComponent<MudTd>(128);
            row.AddAttribute(129, "UserAttributes", GetSupplierRowAttributes(context, "actions"));
            row.AddAttribute(130, "DataLabel", "Actions");
            row.AddAttribute(131, "ChildContent", (RenderFragment)(cell =>
            {
                cell.OpenComponent<MudTooltip>(132);
                cell.AddAttribute(133, "Text", "Download Rate Card");
                cell.AddAttribute(134, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(135);
                    tooltip.AddAttribute(136, "UserAttributes", GetSupplierRowAttributes(context, "download-button"));
                    tooltip.AddAttribute(137, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>");
                    // The lambda captures this row's item, so each download button fetches its own
                    // card.
                    tooltip.AddAttribute(138, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadRateCard(context)));
                    tooltip.CloseComponent();
                }));
                cell.CloseComponent();

                // Exactly one toggle button is rendered: a deactivate button for an "Active" card,
                // otherwise an activate button; both call OnToggleRateCard, which reads the status
                // again to choose the action.
                if (context.RateCardStatus == "Active")
                {
                    cell.OpenComponent<MudTooltip>(139);
                    cell.AddAttribute(140, "Text", "Deactivate rate card");
                    cell.AddAttribute(141, "ChildContent", (RenderFragment)(tooltip =>
                    {
                        tooltip.OpenComponent<MudIconButton>(142);
                        tooltip.AddAttribute(143, "UserAttributes", GetSupplierRowAttributes(context, "toggle-active"));
                        tooltip.AddAttribute(144, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g><path d=\"M20,4H6.83l8,8H20v2h-3.17l4.93,4.93C21.91,18.65,22,18.34,22,18V6C22,4.9,21.1,4,20,4z\"/><path d=\"M1.04,3.87l1.2,1.2C2.09,5.35,2,5.66,2,6v12c0,1.1,0.9,2,2,2h13.17l2.96,2.96l1.41-1.41L2.45,2.45L1.04,3.87z M8,12v2H4 v-2H8z M14,16.83V18H4v-2h9.17L14,16.83z\"/></g></g>");
                        tooltip.AddAttribute(145, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggleRateCard(context)));
                        tooltip.CloseComponent();
                    }));
                    cell.CloseComponent();
                    // Returning here keeps the activate button below from also being rendered for
                    // an active card.
                    return;
                }

                // Reached for every status other than "Active", including null or unknown values.
                cell.OpenComponent<MudTooltip>(146);
                cell.AddAttribute(147, "Text", "Activate rate card");
                cell.AddAttribute(148, "ChildContent", (RenderFragment)(tooltip =>
                {
                    tooltip.OpenComponent<MudIconButton>(149);
                    tooltip.AddAttribute(150, "UserAttributes", GetSupplierRowAttributes(context, "toggle-active"));
                    tooltip.AddAttribute(151, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 4H4c-1.1 0-2 .9-2 2v12c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V6c0-1.1-.9-2-2-2zM4 12h4v2H4v-2zm10 6H4v-2h10v2zm6 0h-4v-2h4v2zm0-4H10v-2h10v2z\"/>");
                    tooltip.AddAttribute(153, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnToggleRateCard(context)));
                    tooltip.CloseComponent();
                }));
                cell.CloseComponent();
            }));
            row.CloseComponent();
        }));
        // Shown when the server returns an empty page, for example when a search matches nothing.
        builder.AddAttribute(154, "NoRecordsContent", (RenderFragment)(empty =>
        {
            empty.OpenComponent<MudText>(155);
            empty.AddAttribute(156, "ChildContent", (RenderFragment)(text => text.AddContent(157, "No matching records found")));
            empty.CloseComponent();
        }));
        builder.AddAttribute(158, "LoadingContent", (RenderFragment)(loading =>
        {
            loading.OpenComponent<MudText>(159);
            loading.AddAttribute(160, "ChildContent", (RenderFragment)(text => text.AddContent(161, "Loading...")));
            loading.CloseComponent();
        }));
        builder.AddAttribute(162, "PagerContent", (RenderFragment)(pager =>
        {
            pager.OpenComponent<MudTablePager>(163);
            pager.CloseComponent();
        }));
        // Stores the table instance so other methods can call ReloadServerData on it.
        builder.AddComponentReferenceCapture(164, reference => _table = (MudTable<CurrentRateCardListItem>)reference);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// data-active is "1" only for the exact status "Active" and "2" for anything else; data-name
    /// labels the cell or button, for example "toggle-active" for both toggle buttons, so
    /// data-active tells them apart.
    /// </summary>
    public Dictionary<string, object> GetSupplierRowAttributes(CurrentRateCardListItem context, string name)
    {
        return new Dictionary<string, object>
        {
            { "data-ratecard-guid", context.RateCardDomainId.ToString() },
            { "data-active", context.RateCardStatus == "Active" ? "1" : "2" },
            { "data-name", name }
        };
    }
    /// <summary>
    /// Matches the same exact "Active" check the row template uses, so greyed rows are the ones
    /// labelled "(Deactivated)".
    /// </summary>
    private string GetRowClass(CurrentRateCardListItem item, int index)
    {
        if (item.RateCardStatus != "Active")
        {
            return "grey-out";
        }
        return "";
    }

    /// <summary>
    /// Called by MudTable for every page, sort or reload; it builds a CurrentRateCardsRequest,
    /// sends it as a query string, and stores and returns the total count and items for the pager.
    /// </summary>
    private async Task<TableData<CurrentRateCardListItem>> ServerReload(TableState state)
    {
        using var client = HttpClientFactory.CreateClient("AdminPortalBFF");

        // calculate pagination values
        var currentPage = state.Page > 0 ? 1 + state.Page : 1;
        // A zero-based table page becomes a one-based page number: Page 0 gives 1 and Page 2 gives
        // 3; a page size of zero or less falls back to 10.
        var pageSize = state.PageSize > 0 ? state.PageSize : 10;

        // create the request with the pagination, sort and search filters
        var sortLabel = state.SortLabel ?? "";
        // The cast keeps the enum's underlying number, so it depends on both direction enums
        // numbering their members the same way.
        var direction = (Calrobex.Data.Repositories.Models.Direction)state.SortDirection;
        // The search flag goes into the request so the server gets orSearch together with the text
        // filters.
        var request = new CurrentRateCardsRequest
        {
            OrSearch = _search
        };
        request.Pagination = new PaginationModel(currentPage, pageSize);
        // The third argument passes the name of the Id property along with the chosen sort label
        // and direction.
        request.OrderBy = new OrderByModel(sortLabel, direction, nameof(CurrentRateCardListItem.Id));

        // The same text is sent for both supplier name and file name; when empty, neither filter
        // is added to the URL.
        request.SupplierNameContains = _searchString;
        request.SubmittedRateCardFileNameContains = _searchString;

        var url =
            ConvertToUrlWithParams("api/v1/refuseproductmanagement/currentratecards",
                request);
        // The response is read without a status check; a body that does not deserialize throws to
        // the table.
        var response = await client.GetAsync(url);

        // The table's total and its items both come from the response's Data object.
        var result = await response.Content.ReadFromJsonAsync<CurrentRateCardsResponse>();

        _totalItems = result.Data.TotalMatches;
        _pagedData = result?.Data.ReturnedItems ?? new List<CurrentRateCardListItem>();
        return new TableData<CurrentRateCardListItem> { TotalItems = _totalItems, Items = _pagedData };
    }

    /// <summary>
    /// Pagination and order-by are sent as URL-encoded JSON parameters, and orSearch as the bool's
    /// text form ("True" or "False").
    /// </summary>
    private static string ConvertToUrlWithParams(string baseUrl, CurrentRateCardsRequest request)
    {
        var jsonPagination = HttpUtility.UrlEncode(JsonSerializer.Serialize(request.Pagination));
        var jsonOrderBy = HttpUtility.UrlEncode(JsonSerializer.Serialize(request.OrderBy));

        // These three parameters are always present; the two text filters are appended only when
        // non-empty, each URL-encoded.
        var url = $"{baseUrl}?pagination={jsonPagination}&orderBy={jsonOrderBy}&orSearch={request.OrSearch}";

        // With _searchString empty, for example after the search is cleared, the URL carries no
        // text filters at all.
        if (!string.IsNullOrEmpty(request.SupplierNameContains))
        {
            var supplierName = HttpUtility.UrlEncode(request.SupplierNameContains);
            url += $"&supplierNameContains={supplierName}";
        }

        if (!string.IsNullOrEmpty(request.SubmittedRateCardFileNameContains))
        {
            var fileName = HttpUtility.UrlEncode(request.SubmittedRateCardFileNameContains);
            url += $"&submittedRateCardFileNameContains={fileName}";
        }

        return url;
    }

    /// <summary>
    /// Refetches the current page; the returned task is not awaited.
    /// </summary>
    private void HandleUploadEvent()
    {
        _table.ReloadServerData();
    }

    /// <summary>
    /// Needs more than two characters after trimming to search, so "ab" alone does nothing and
    /// "abc" starts a search; each longer text refetches again.
    /// </summary>
    private void OnSearch(string searchString)
    {
        const int minSearchLength = 2;

        // Leading and trailing spaces never reach the server, and text that is only spaces trims
        // to empty.
        searchString = searchString.Trim();

        // After a successful trim, length above two already rules out whitespace-only text.
        if (searchString.Length > minSearchLength
            && !string.IsNullOrWhiteSpace(searchString))
        {
            // searching happens in supplier name, submitted ratecard name
            _search = true;
            _searchString = searchString;
            _table.ReloadServerData();
        }

        // A previous search is dropped once the box is cleared or trimmed to two characters or
        // fewer.
        if (_searchString.Length > minSearchLength)
        {
            // Example: with "abc" active, deleting to "ab" clears the search and reloads the
            // unfiltered list once; later short inputs find _searchString empty and skip this.
            if (searchString.Length <= minSearchLength)
            {
                _search = false;
                _searchString = string.Empty;
                _table.ReloadServerData();
            }
        }
    }
    /// <summary>
    /// Shows a confirmation dialog whose OnConfirm callback sends the status change; the request is
    /// made inside the dialog's confirm action, not after the dialog result is awaited.
    /// </summary>
    private async Task OnToggleRateCard(CurrentRateCardListItem context)
    {
        // True means the card is active now, so the chosen action is "deactivate"; any other
        // status leads to "activate".
        var status = context.RateCardStatus == "Active";

        var action = status ? "deactivate" : "activate";

        // ConfirmText capitalises the action, so "deactivate" becomes "Deactivate"; button ids
        // carry the card's domain id to keep them distinct per row, and deactivation uses the
        // error colour.
        var parameters = new DialogParameters
        {
            { "OnConfirm", async () => await ProcessToggleRateCardStatus(context, action) },
            { "ContentText", $"Are you sure you want to {action} the rate card {context.SubmittedRateCardFileName}?" },
            { "DetailsText", "This will " + (status ? "deactivate" : "activate") + " the rate card." },
            { "ConfirmText", action[0].ToString().ToUpper() + action[1..] },
            { "CancelText", "Cancel" },
            { "CancelButtonId", $"btnConfirmCancel-{context.RateCardDomainId}" },
            { "ConfirmButtonId", $"btnConfirmUser-{context.RateCardDomainId}" },
            { "Color", status ? Color.Error : Color.Success }
        };

        // The dialog title is the capitalised action plus " Rate Card", for example "Activate Rate
        // Card".
        var result = await (await DialogService.ShowAsync<EFConfirmationDialog>(action[0].ToString().ToUpper() + action[1..] + " Rate Card", parameters)).Result;

        if (!result!.Canceled)
        {
            context.RateCardStatus = status ? "Active" : "Inactive";
        }
    }
    /// <summary>
    /// Sends the status change for one card and reports it in a snackbar; any exception thrown on
    /// the way ends in a generic error message instead of propagating to the dialog.
    /// </summary>
    private async Task ProcessToggleRateCardStatus(CurrentRateCardListItem context, string action)
    {
        try
        {
            // The user name and key come from the user helper service on each call, so every PATCH
            // carries the current user.
            using var client = HttpClientFactory.CreateClient("AdminPortalBFF");
            string loggedUserName = await UserHelperService.GetLoggedInUserName();
            Guid systemUserKey = await UserHelperService.GetLoggedInUserSystemKey();

            _model.SystemUserName = loggedUserName;
            _model.SystemUserKey = systemUserKey;

            // Active is the inverse of the current status: an "Active" card is sent with Active
            // false, any other status with Active true.
            _model.Active = context.RateCardStatus != "Active";

            // The card is identified by its domain id in the path, and the shared _model is the
            // JSON body.
            var patchResponse = await client.PatchAsJsonAsync($"api/v1/refuseproductmanagement/toggleratecardstatus/{context.RateCardDomainId}", _model);

            if (patchResponse.IsSuccessStatusCode)
            {
                // Worded from the status read before the reload, so an "Active" card reports
                // "deactivated".
                var actionStatus = context.RateCardStatus != "Active" ? "activated" : "deactivated";
                SnackbarService.Add("Rate card " + context.SubmittedRateCardFileName + " has been " + actionStatus, Severity.Success, options => { }, "");
                // The reload is awaited so the table shows the new status from the server.
                await _table.ReloadServerData();
            }
            else
            {
                // On a failure status the raw response body is shown to the user as the error
                // text.
                SnackbarService.Add(await patchResponse.Content.ReadAsStringAsync(), Severity.Error, options => { }, "");
            }
        }
        catch (Exception ex)
        {
            // The exception detail is not shown; the user only sees a generic failure for the
            // toggle.
            SnackbarService.Add("Oops, something went wrong", Severity.Error, options => { }, "");
        }
    }
    /// <summary>
    /// Asks the backend for the card's file by domain id, then hands the returned data and the
    /// submitted file name to a page script; failures end up in an error snackbar.
    /// </summary>
    private async Task DownloadRateCard(CurrentRateCardListItem context)
    {
        try
        {
            using var client = HttpClientFactory.CreateClient("AdminPortalBFF");
            // The domain id goes in the query string; the HTTP status is not checked, only the
            // IsSuccess flag in the body.
            var response = await client.GetAsync($"api/v1/refuseproductmanagement/downloadratecard/?ratecarddomainid={context.RateCardDomainId}");

            // A body that is not a ResultModel of string throws and falls to the generic error
            // message.
            var result = await response.Content.ReadFromJsonAsync<ResultModel<string>>();

            if (result.IsSuccess)
            {
                // result.Data is passed as the link href to the page's downloadRateCardFile
                // script (wwwroot/index.html).
                await JSRuntime.InvokeVoidAsync("downloadRateCardFile", result.Data, context.SubmittedRateCardFileName);
            }
            else
            {
                // Only the first error is shown; an empty Errors list throws and falls to the
                // generic message below.
                SnackbarService.Add(result.Errors.First(), Severity.Error, options => { }, "");
            }
        }
        catch (Exception ex)
        {
            // Any exception from the request, deserialization or script call is reduced to the
            // same generic message.
            SnackbarService.Add("Oops, something went wrong", Severity.Error, options => { }, "");
        }
    }
}
