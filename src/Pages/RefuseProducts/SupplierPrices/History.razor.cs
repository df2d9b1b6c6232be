/*
 * Renders an admin-only page that lists past supplier rate card submissions in a server-paged
 * MudTable, with a search box and a download button on each row. The render tree is built by hand.
 * The table's ServerData callback calls ServerReload, which turns the table's page, size and sort
 * into a HistoryRateCardsRequest, encodes it as query parameters through ConvertToUrlWithParams
 * and fetches one page from the named HTTP client. OnSearch stores the trimmed term in
 * _searchString and sets the _search flag, then asks the captured _table to reload, so the next
 * ServerReload sends them. DownloadRateCard fetches the file payload for one row and hands it to a
 * JavaScript function, reporting failures through the snackbar.
 */
using DorsaBex.Contracts.Common;
using DorsaBex.Contracts.Features.RefuseProductManagement.HistoryRateCards.V1;
using DorsaBex.UI.Components;
using DorsaBex.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Web;
using Calrobex.Data.Repositories.Models;

namespace DorsaBex.UI.Pages.RefuseProducts.SupplierPrices
{
    /// <summary>
    /// Both attributes apply, so a user must be authenticated and also hold the "System Admin"
    /// role.
    /// </summary>
    [Authorize]
    [Authorize(Roles = "System Admin")]
    [Route("/refuseproducts/supplierprices/history")]
    public class History : ComponentBase
    {
        /// <summary>
        /// Set by the reference capture at the end of the table's frames, so it stays null until
        /// the first render completes; OnSearch relies on it to trigger reloads.
        /// </summary>
        private MudTable<HistoryRateCardListItem> _table;

        /// <summary>
        /// Written only by ServerReload with the latest page and its total, and handed straight
        /// back to the table.
        /// </summary>
        private IEnumerable<HistoryRateCardListItem> _pagedData;
        private int _totalItems;
        /// <summary>
        /// Sent as the orSearch query value; true only while a stored search term of three or more
        /// characters is active.
        /// </summary>
        private bool _search;

        /// <summary>
        /// Sequence numbers are fixed literals that Blazor's diff uses to match frames between
        /// renders, so keep each one constant and unique within its builder. Gaps in the numbering
        /// are harmless.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<MudBreadcrumbs>(1);
            builder.AddComponentParameter(2, "Items", _breadcrumbs);
            builder.CloseComponent();
            // An exception thrown while rendering the child content below swaps it for the
            // ErrorContent fragment.
            builder.OpenComponent<ErrorBoundary>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(6, "div");
                content.AddAttribute(7, "style", "display: flex; justify-content: space-between");
                content.AddAttribute(8, "class", "mb-4");
                content.OpenComponent<MudButton>(9);
                content.AddComponentParameter(10, "Href", "/refuseproducts/supplierprices");
                content.AddComponentParameter(11, "id", "btnCurrent");
                // The icon is passed as inline SVG markup, not an icon name.
                content.AddComponentParameter(12, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>");
                content.AddAttribute(13, "ChildContent", (RenderFragment)(button =>
                {
                    button.AddContent(14, "Current Prices");
                }));
                content.CloseComponent();
                content.CloseElement();
                content.OpenComponent<MudTable<HistoryRateCardListItem>>(16);
                content.AddAttribute(17, "id", "tblSupplierPrices");
                // The table's cancellation token is discarded, and ServerReload receives only the
                // page, size and sort state.
                content.AddComponentParameter(18, "ServerData", new Func<TableState, CancellationToken, Task<TableData<HistoryRateCardListItem>>>((state, _) => ServerReload(state)));
                content.AddComponentParameter(19, "Hover", true);
                content.AddComponentParameter(20, "Dense", false);
                content.AddComponentParameter(21, "Striped", true);
                content.AddComponentParameter(22, "Bordered", false);
                content.AddComponentParameter(23, "ToolBarContent", (RenderFragment)(toolbar =>
                {
                    toolbar.OpenComponent<MudTextField<string>>(24);
                    toolbar.AddComponentParameter(25, "id", "txtSearchPricesHistory");
                    // Immediate makes ValueChanged fire on every keystroke, so OnSearch runs per
                    // keystroke rather than on blur.
                    toolbar.AddComponentParameter(26, "Immediate", true);
                    toolbar.AddComponentParameter(27, "Clearable", true);
                    toolbar.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, OnSearch));
                    toolbar.AddComponentParameter(29, "Adornment", Adornment.Start);
                    toolbar.AddComponentParameter(30, "AdornmentIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>");
                    toolbar.AddComponentParameter(31, "AdornmentColor", Color.Dark);
                    toolbar.AddComponentParameter(32, "IconSize", Size.Medium);
                    toolbar.AddComponentParameter(33, "Class", "mt-0");
                    // 120 is the limit on the text sent to the backend.
                    toolbar.AddComponentParameter(34, "MaxLength", 120);
                    toolbar.AddComponentParameter(35, "AutoGrow", true);
                    // With AutoGrow the field grows as text wraps, but only up to two lines.
                    toolbar.AddComponentParameter(36, "MaxLines", 2);
                    toolbar.AddComponentParameter(37, "Placeholder", "Search");
                    toolbar.CloseComponent();
                    toolbar.OpenComponent<MudSpacer>(39);
                    toolbar.CloseComponent();
                }));
                content.AddComponentParameter(40, "HeaderContent", (RenderFragment)(header =>
                {
                    header.OpenComponent<MudTh>(41);
                    header.AddComponentParameter(42, "id", "tblHeaderSupplierName");
                    header.AddComponentParameter(43, "Class", "efth");
                    header.AddAttribute(44, "ChildContent", (RenderFragment)(th =>
                    {
                        th.OpenComponent<MudTableSortLabel<HistoryRateCardListItem>>(45);
                        th.AddComponentParameter(46, "id", "tblHeaderSupplierNameSort");
                        // Supplier.Name is the only sortable column, so it is the only label
                        // ServerReload can receive besides an empty one.
                        th.AddComponentParameter(47, "SortLabel", "Supplier.Name");
                        th.AddComponentParameter(48, "InitialDirection", SortDirection.Ascending);
                        th.AddComponentParameter(49, "Class", "efsortlabel");
                        th.AddAttribute(50, "ChildContent", (RenderFragment)(label =>
                        {
                            label.AddContent(51, "Supplier Name");
                        }));
                        th.CloseComponent();
                    }));
                    header.CloseComponent();
                    header.OpenComponent<MudTh>(53);
                    header.AddComponentParameter(54, "id", "tblHeaderSupplierRateCard");
                    header.AddComponentParameter(55, "Class", "efth");
                    header.AddAttribute(56, "ChildContent", (RenderFragment)(th =>
                    {
                        th.AddContent(57, "Rate Card");
                    }));
                    header.CloseComponent();
                    header.OpenComponent<MudTh>(59);
                    header.AddComponentParameter(60, "id", "tblHeaderLastUpdated");
                    header.AddComponentParameter(61, "Class", "efth");
                    header.AddAttribute(62, "ChildContent", (RenderFragment)(th =>
                    {
                        th.AddContent(63, "Last Updated");
                    }));
                    header.CloseComponent();
                    header.OpenComponent<MudTh>(65);
                    header.AddComponentParameter(66, "id", "tblHeaderUser");
                    header.AddComponentParameter(67, "Class", "efth");
                    header.AddAttribute(68, "ChildContent", (RenderFragment)(th =>
                    {
                        th.AddContent(69, "User");
                    }));
                    header.CloseComponent();
                    header.OpenComponent<MudTh>(71);
                    header.AddComponentParameter(72, "id", "tblHeaderActions");
                    header.AddComponentParameter(73, "Class", "efth");
                    header.CloseComponent();
                }));
                // The row item is captured by every cell and by the download click below, so each
                // row's button acts on its own rate card.
                content.AddComponentParameter(74, "RowTemplate", (RenderFragment<HistoryRateCardListItem>)(context => row =>
                {
                    row.OpenComponent<MudTd>(75);
                    // Every cell gets the row's rate card id plus its own name, so a single cell
                    // can be found in the DOM by combining the two attributes.
                    row.AddComponentParameter(76, "UserAttributes", GetSupplierRowAttributes(context, "supplier-name"));
                    row.AddComponentParameter(77, "DataLabel", "Supplier Name");
                    row.AddAttribute(78, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.AddContent(79, context.SupplierName);
                    }));
                    row.CloseComponent();
                    row.OpenComponent<MudTd>(81);
                    row.AddComponentParameter(82, "UserAttributes", GetSupplierRowAttributes(context, "rate-card"));
                    row.AddComponentParameter(83, "DataLabel", "Rate Card");
                    row.AddAttribute(84, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.AddContent(85, context.SubmittedRateCardFileName);
                    }));
                    row.CloseComponent();
                    row.OpenComponent<MudTd>(87);
                    row.AddComponentParameter(88, "UserAttributes", GetSupplierRowAttributes(context, "last-updated"));
                    row.AddComponentParameter(89, "DataLabel", "Last Updated");
                    row.AddAttribute(90, "ChildContent", (RenderFragment)(cell =>
                    {
                        // No format is applied, so the value shows in its default string form.
                        cell.AddContent(91, context.ModifiedOn);
                    }));
                    row.CloseComponent();
                    row.OpenComponent<MudTd>(93);
                    row.AddComponentParameter(94, "UserAttributes", GetSupplierRowAttributes(context, "user"));
                    row.AddComponentParameter(95, "DataLabel", "User");
                    row.AddAttribute(96, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.AddContent(97, context.ModifiedByName);
                    }));
                    row.CloseComponent();
                    row.OpenComponent<MudTd>(99);
                    row.AddComponentParameter(100, "UserAttributes", GetSupplierRowAttributes(context, "actions"));
                    row.AddComponentParameter(101, "DataLabel", "Actions");
                    row.AddAttribute(102, "ChildContent", (RenderFragment)(cell =>
                    {
                        cell.OpenComponent<MudTooltip>(103);
                        cell.AddComponentParameter(104, "Text", "Download");
                        cell.AddAttribute(105, "ChildContent", (RenderFragment)(tooltip =>
                        {
                            tooltip.OpenComponent<MudIconButton>(106);
                            tooltip.AddComponentParameter(107, "UserAttributes", GetSupplierRowAttributes(context, "download-button"));
                            tooltip.AddComponentParameter(108, "Icon", "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>");
                            tooltip.AddComponentParameter(109, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadRateCard(context)));
                            tooltip.CloseComponent();
                        }));
                        cell.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                // Shown when ServerReload returns zero items, which includes the case where the
                // response body deserialises to null.
                content.AddComponentParameter(110, "NoRecordsContent", (RenderFragment)(empty =>
                {
                    empty.OpenComponent<MudText>(111);
                    empty.AddAttribute(112, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(113, "No matching records found");
                    }));
                    empty.CloseComponent();
                }));
                content.AddComponentParameter(114, "LoadingContent", (RenderFragment)(loading =>
                {
                    loading.OpenComponent<MudText>(115);
                    loading.AddAttribute(116, "ChildContent", (RenderFragment)(text =>
                    {
                        text.AddContent(117, "Loading...");
                    }));
                    loading.CloseComponent();
                }));
                // The pager changes the page and page size in the table state, and this triggers
                // ServerReload again.
                content.AddComponentParameter(118, "PagerContent", (RenderFragment)(pager =>
                {
                    pager.OpenComponent<MudTablePager>(119);
                    pager.CloseComponent();
                }));
                content.AddComponentReferenceCapture(120, reference => _table = (MudTable<HistoryRateCardListItem>)reference);
                content.CloseComponent();
            }));
            // The caught exception is ignored, and every render error shows the same GenericError
            // component.
            builder.AddAttribute(121, "ErrorContent", (RenderFragment<Exception>)(_ => error =>
            {
                error.OpenComponent<GenericError>(122);
                error.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The injected services are assigned by Blazor before the component first renders.
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; }

        [Inject] private ISnackbar SnackbarService { get; set; }

        [Inject] private IHttpClientFactory HttpClientFactory { get; set; }

        /// <summary>
        /// Builds a new dictionary on each call, holding the row's rate card id as a string and the
        /// caller's element name.
        /// </summary>
        public Dictionary<string, object> GetSupplierRowAttributes(HistoryRateCardListItem context, string name)
        {
            return new Dictionary<string, object>
            {
                { "data-ratecard-guid", context.RateCardDomainId.ToString() },
                { "data-name", name }
            };
        }

        /// <summary>
        /// The result comes from the body's TotalMatches and ReturnedItems. It is also cached in
        /// _totalItems and _pagedData before being returned.
        /// </summary>
        private async Task<TableData<HistoryRateCardListItem>> ServerReload(TableState state)
        {
            // The URIs below are relative, so they resolve against this named client's
            // BaseAddress.
            using var httpClient = HttpClientFactory.CreateClient("AdminPortalBFF");

            // Worked example: page index 0 maps to offset 1 and index 2 maps to 3. A negative
            // index would also map to 1.
            int offset = state.Page > 0 ? (1 + state.Page) : 1; // Add one page as BE is 1 based and state.Page is zero based i.e on initial page 0 thus + 1
            // A page size of zero or less falls back to 10 items.
            int pageSize = state.PageSize > 0 ? state.PageSize : 10;
            // With no active sort the label is empty, and the request then relies on the "Id"
            // fallback passed to OrderByModel.
            string sortLabel = state.SortLabel ?? string.Empty;
            // The cast converts by underlying numeric value, so the two enums' members must line
            // up for the sort direction to survive.
            var direction = (Calrobex.Data.Repositories.Models.Direction)state.SortDirection;

            // The same search term is sent for both the supplier name and the file name filters,
            // with _search passed as the orSearch flag.
            var queryObject = new HistoryRateCardsRequest
            {
                Pagination = new PaginationModel(offset, pageSize),
                OrderBy = new OrderByModel(sortLabel, direction, "Id"),  // Default if not set | sorting does not work without this here. We can however set it to "" if we want the records to be sorted on the creation date
                OrSearch = _search,
                SupplierNameContains = _searchString,
                SubmittedRateCardFileNameContains = _searchString,
            };

            var uri = ConvertToUrlWithParams("api/v1/refuseproductmanagement/historyratecards", queryObject);
            // There is no status check or try block here, so an error body that is not valid JSON
            // makes the read throw out of ServerReload.
            var response = await httpClient.GetAsync(uri); 
            var data = await response.Content.ReadFromJsonAsync<HistoryRateCardsResponse>(); 

            // A null body yields a total of 0 and an empty list rather than an exception.
            _totalItems = data?.Data.TotalMatches ?? 0;
            _pagedData = data?.Data.ReturnedItems ?? Enumerable.Empty<HistoryRateCardListItem>();

            return new TableData<HistoryRateCardListItem>
            {
                TotalItems = _totalItems,
                Items = _pagedData

            };

        }

        /// <summary>
        /// Pagination and OrderBy are serialised to JSON and then URL-encoded as single query
        /// values. orSearch is interpolated as the bool's text, "True" or "False".
        /// </summary>
        private static string ConvertToUrlWithParams(string baseUrl, HistoryRateCardsRequest request)
        {
            var serializedPaginationModel = HttpUtility.UrlEncode(JsonSerializer.Serialize(request.Pagination));
            var serializedOrderByModel = HttpUtility.UrlEncode(JsonSerializer.Serialize(request.OrderBy));
            var orSearch = request.OrSearch;

            string uri = $"{baseUrl}?pagination={serializedPaginationModel}&orderBy={serializedOrderByModel}&orSearch={orSearch}";


            // The contains parameters are appended only when they are non-empty. With no search,
            // the URI ends at orSearch=False.
            if (!string.IsNullOrEmpty(request.SupplierNameContains)) 
            {
                var supplierNameContains = HttpUtility.UrlEncode(request.SupplierNameContains);
                uri += $"&supplierNameContains=" + supplierNameContains;
            }
            
            if(!string.IsNullOrEmpty(request.SubmittedRateCardFileNameContains))
            {
                var submittedRateCardFileNameContains = HttpUtility.UrlEncode(request.SubmittedRateCardFileNameContains);
                uri += $"&submittedRateCardFileNameContains=" + submittedRateCardFileNameContains; 
            }

            return uri;
        }

        /// <summary>
        /// Any failure, whether a bad body, a null result, an empty Errors list or a JavaScript
        /// error, lands in the catch block and shows the generic message.
        /// </summary>
        private async Task DownloadRateCard(HistoryRateCardListItem context)
        {
            try
            {
                using var httpClient = HttpClientFactory.CreateClient("AdminPortalBFF"); 

                // The id goes into the query unencoded, using the default string form of
                // RateCardDomainId.
                var response = await httpClient.GetAsync($"api/v1/refuseproductmanagement/downloadratecard/?ratecarddomainid={context.RateCardDomainId}");
                var data = await response.Content.ReadFromJsonAsync<ResultModel<string>>();

                // A null deserialised result throws here and is handled by the catch block below.
                if (data.IsSuccess)
                {
                    // The string payload and the row's original file name are passed to the
                    // page-level JavaScript function downloadRateCardFile, which must exist in the
                    // host page.
                    await JSRuntime.InvokeVoidAsync("downloadRateCardFile", data.Data, context.SubmittedRateCardFileName);
                }
                else
                {
                    // Only the first error is shown. An empty Errors list throws and falls through
                    // to the generic message.
                    SnackbarService.Add(data.Errors.First(), Severity.Error);
                }

            }
            catch (Exception)
            {
                SnackbarService.Add("Oops, something went wrong", Severity.Error);
            }
        }

        /// <summary>
        /// Starts empty, so the first load sends no contains filters.
        /// </summary>
        private string _searchString = string.Empty;

        /// <summary>
        /// The last crumb is disabled with an empty href, which marks the current page.
        /// </summary>
        List<BreadcrumbItem> _breadcrumbs = new List<BreadcrumbItem>
        {
            new BreadcrumbItem("Home", href:"/", icon: null, disabled:false),
            new BreadcrumbItem("Supplier prices", href:"/refuseproducts/supplierprices", icon: null, disabled:false),
            new BreadcrumbItem("History", href:"", icon: null, disabled:true),
        };

        /// <summary>
        /// Applies a search only when the trimmed term is longer than minSearchLength, which means
        /// 3 or more characters. It drops an active search when the box is cleared or cut back to
        /// 2 characters or fewer.
        /// </summary>
        private void OnSearch(string searchString)
        {
            // Worked example: typing "a" and then "ab" does nothing, "abc" stores the term and
            // reloads, and "abcd" reloads again.
            int minSearchLength = 2;

            // A whitespace-only input trims to empty and so never qualifies as a search.
            searchString = searchString.Trim();

            if (searchString.Length > minSearchLength && !string.IsNullOrWhiteSpace(searchString))
            {
                _search = true;
                _searchString = searchString;
                _table.ReloadServerData();
            }

            // When the first block has just stored a term of three or more characters, the inner
            // check fails, so a single keystroke never triggers two reloads. Deleting from "abc"
            // to "ab" resets the search, and a later "a" finds the stored term empty and does
            // nothing.
            if (_searchString.Length > minSearchLength)
            {
                // The check uses the new term, while the guard above uses the stored one. Clearing
                // the box, or cutting it to two characters or fewer, resets the filters and reloads
                // everything.
                if (searchString.Length <= minSearchLength)
                {
                    _search = false;
                    _searchString = string.Empty;
                    _table.ReloadServerData();
                }
            }
        }

    }
}
