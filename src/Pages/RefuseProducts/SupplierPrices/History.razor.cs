using DorsaBex.Contracts.Common;
using DorsaBex.Contracts.Features.RefuseProductManagement.HistoryRateCards.V1;
using DorsaBex.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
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
    /// Both attributes apply, so the user must be signed in and also hold the "System Admin" role
    /// to open this page.
    /// </summary>
    [Authorize]
    [Authorize(Roles = "System Admin")]
    [Route("/refuseproducts/supplierprices/history")]
    public class History : ComponentBase
    {
        /// <summary>
        /// Set by the table's reference callback during the first render. OnSearch calls
        /// ReloadServerData on it, so it is null until the table has rendered.
        /// </summary>
        private MudTable<HistoryRateCardListItem> _table;

        /// <summary>
        /// Holds the last page returned by ServerReload, which is also what the table shows.
        /// </summary>
        private IEnumerable<HistoryRateCardListItem> _pagedData;
        private int _totalItems;
        /// <summary>
        /// Sent to the backend as orSearch. While true, the single search term is matched against
        /// both the supplier name and the rate card file name.
        /// </summary>
        private bool _search;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.OpenComponent<global::MudBlazor.MudBreadcrumbs>(1);
            __builder.AddComponentParameter(2, "Items", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<MudBlazor.BreadcrumbItem>>(_breadcrumbs));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n\r\n    ");
            // Any exception thrown while rendering the table or its rows replaces the whole
            // content with GenericError, set as ErrorContent below.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.ErrorBoundary>(4);
            __builder.AddAttribute(5, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(6, "div");
                __builder2.AddAttribute(7, "style", "display: flex; justify-content: space-between");
                __builder2.AddAttribute(8, "class", "mb-4");
                __builder2.OpenComponent<global::MudBlazor.MudButton>(9);
                __builder2.AddComponentParameter(10, "Href", "/refuseproducts/supplierprices");
                __builder2.AddComponentParameter(11, "id", "btnCurrent");
                __builder2.AddComponentParameter(12, "StartIcon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 11H7.83l5.59-5.59L12 4l-8 8 8 8 1.41-1.41L7.83 13H20v-2z\"/>"));
                __builder2.AddAttribute(13, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.AddContent(14, "Current Prices");
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(15, "\r\n\r\n            ");
                // The table loads its rows through ServerReload, which runs on every page, sort or
                // page-size change. Search reloads go through _table instead.
                global::__Blazor.DorsaBex.UI.Pages.RefuseProducts.SupplierPrices.History.TypeInference.CreateMudTable_0(__builder2, 16, 17, "tblSupplierPrices", 18, (state, _) => ServerReload(state), 19, true, 20, false, 21, true, 22, false, 23, (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<global::MudBlazor.MudTextField<string>>(24);
                    __builder3.AddComponentParameter(25, "id", "txtSearchPricesHistory");
                    __builder3.AddComponentParameter(26, "Immediate", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddComponentParameter(27, "Clearable", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    // Each keystroke reaches OnSearch, because Immediate is true. That method
                    // decides whether to reload the table.
                    __builder3.AddComponentParameter(28, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, new System.Action<System.String>((s) => OnSearch(s)))));
                    __builder3.AddComponentParameter(29, "Adornment", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Adornment>(global::MudBlazor.Adornment.Start));
                    __builder3.AddComponentParameter(30, "AdornmentIcon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M15.5 14h-.79l-.28-.27C15.41 12.59 16 11.11 16 9.5 16 5.91 13.09 3 9.5 3S3 5.91 3 9.5 5.91 16 9.5 16c1.61 0 3.09-.59 4.23-1.57l.27.28v.79l5 4.99L20.49 19l-4.99-5zm-6 0C7.01 14 5 11.99 5 9.5S7.01 5 9.5 5 14 7.01 14 9.5 11.99 14 9.5 14z\"/>"));
                    __builder3.AddComponentParameter(31, "AdornmentColor", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Color>(global::MudBlazor.Color.Dark));
                    __builder3.AddComponentParameter(32, "IconSize", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.Size>(global::MudBlazor.Size.Medium));
                    __builder3.AddComponentParameter(33, "Class", "mt-0");
                    // 120 is the limit on the text sent to the backend.
                    __builder3.AddComponentParameter(34, "MaxLength", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(120));
                    __builder3.AddComponentParameter(35, "AutoGrow", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddComponentParameter(36, "MaxLines", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(2));
                    __builder3.AddComponentParameter(37, "Placeholder", "Search");
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(38, "\r\n                    ");
                    __builder3.OpenComponent<global::MudBlazor.MudSpacer>(39);
                    __builder3.CloseComponent();
                }
                ), 40, (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<global::MudBlazor.MudTh>(41);
                    __builder3.AddComponentParameter(42, "id", "tblHeaderSupplierName");
                    __builder3.AddComponentParameter(43, "Class", "efth");
                    __builder3.AddAttribute(44, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<global::MudBlazor.MudTableSortLabel<HistoryRateCardListItem>>(45);
                        __builder4.AddComponentParameter(46, "id", "tblHeaderSupplierNameSort");
                        // This label goes to the backend as the OrderBy field name. It has to
                        // match a name the backend can sort on, not the property shown in the
                        // cell.
                        __builder4.AddComponentParameter(47, "SortLabel", "Supplier.Name");
                        __builder4.AddComponentParameter(48, "InitialDirection", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::MudBlazor.SortDirection>(global::MudBlazor.SortDirection.Ascending));
                        __builder4.AddComponentParameter(49, "Class", "efsortlabel");
                        __builder4.AddAttribute(50, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                        {
                            __builder5.AddContent(51, "Supplier Name");
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(52, "\r\n                    ");
                    __builder3.OpenComponent<global::MudBlazor.MudTh>(53);
                    __builder3.AddComponentParameter(54, "id", "tblHeaderSupplierRateCard");
                    __builder3.AddComponentParameter(55, "Class", "efth");
                    __builder3.AddAttribute(56, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(57, "Rate Card");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(58, "\r\n                    ");
                    __builder3.OpenComponent<global::MudBlazor.MudTh>(59);
                    __builder3.AddComponentParameter(60, "id", "tblHeaderLastUpdated");
                    __builder3.AddComponentParameter(61, "Class", "efth");
                    __builder3.AddAttribute(62, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(63, "Last Updated");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(64, "\r\n                    ");
                    __builder3.OpenComponent<global::MudBlazor.MudTh>(65);
                    __builder3.AddComponentParameter(66, "id", "tblHeaderUser");
                    __builder3.AddComponentParameter(67, "Class", "efth");
                    __builder3.AddAttribute(68, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(69, "User");
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(70, "\r\n                    ");
                    __builder3.OpenComponent<global::MudBlazor.MudTh>(71);
                    __builder3.AddComponentParameter(72, "id", "tblHeaderActions");
                    __builder3.AddComponentParameter(73, "Class", "efth");
                    __builder3.CloseComponent();
                }
                ), 74, (Microsoft.AspNetCore.Components.RenderFragment<DorsaBex.Contracts.Features.RefuseProductManagement.HistoryRateCards.V1.HistoryRateCardListItem>)((context) => (__builder3) =>
                {
                    __builder3.OpenComponent<global::MudBlazor.MudTd>(75);
                    // Every cell carries the rate card id and a per-column name as data
                    // attributes, so a single cell can be picked out by column and row.
                    __builder3.AddComponentParameter(76, "UserAttributes", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.Dictionary<string, object>>(GetSupplierRowAttributes(context, "supplier-name")));
                    __builder3.AddComponentParameter(77, "DataLabel", "Supplier Name");
                    __builder3.AddAttribute(78, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(79, context.SupplierName);
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(80, "\r\n                    ");
                    __builder3.OpenComponent<global::MudBlazor.MudTd>(81);
                    __builder3.AddComponentParameter(82, "UserAttributes", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.Dictionary<string, object>>(GetSupplierRowAttributes(context, "rate-card")));
                    __builder3.AddComponentParameter(83, "DataLabel", "Rate Card");
                    __builder3.AddAttribute(84, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(85, context.SubmittedRateCardFileName);
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(86, "\r\n                    ");
                    __builder3.OpenComponent<global::MudBlazor.MudTd>(87);
                    __builder3.AddComponentParameter(88, "UserAttributes", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.Dictionary<string, object>>(GetSupplierRowAttributes(context, "last-updated")));
                    __builder3.AddComponentParameter(89, "DataLabel", "Last Updated");
                    __builder3.AddAttribute(90, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(91, context.ModifiedOn);
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(92, "\r\n                    ");
                    __builder3.OpenComponent<global::MudBlazor.MudTd>(93);
                    __builder3.AddComponentParameter(94, "UserAttributes", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.Dictionary<string, object>>(GetSupplierRowAttributes(context, "user")));
                    __builder3.AddComponentParameter(95, "DataLabel", "User");
                    __builder3.AddAttribute(96, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(97, context.ModifiedByName);
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(98, "\r\n                    ");
                    __builder3.OpenComponent<global::MudBlazor.MudTd>(99);
                    __builder3.AddComponentParameter(100, "UserAttributes", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.Dictionary<string, object>>(GetSupplierRowAttributes(context, "actions")));
                    __builder3.AddComponentParameter(101, "DataLabel", "Actions");
                    __builder3.AddAttribute(102, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.OpenComponent<global::MudBlazor.MudTooltip>(103);
                        __builder4.AddComponentParameter(104, "Text", "Download");
                        __builder4.AddAttribute(105, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) =>
                        {
                            __builder5.OpenComponent<global::MudBlazor.MudIconButton>(106);
                            __builder5.AddComponentParameter(107, "UserAttributes", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.Dictionary<string, object>>(GetSupplierRowAttributes(context, "download-button")));
                            __builder5.AddComponentParameter(108, "Icon", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M5,20h14v-2H5V20z M19,9h-4V3H9v6H5l7,7L19,9z\"/></g>"));
                            // The click captures the row's item, so the download uses that row's
                            // id and file name.
                            __builder5.AddComponentParameter(109, "OnClick", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new System.Func<System.Threading.Tasks.Task>(() => DownloadRateCard(context)))));
                            __builder5.CloseComponent();
                        }
                        ));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ), 110, (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<global::MudBlazor.MudText>(111);
                    __builder3.AddAttribute(112, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(113, "No matching records found");
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ), 114, (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<global::MudBlazor.MudText>(115);
                    __builder3.AddAttribute(116, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(117, "Loading...");
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ), 118, (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) =>
                {
                    __builder3.OpenComponent<global::MudBlazor.MudTablePager>(119);
                    __builder3.CloseComponent();
                }
                ), 120, (System.Action<global::MudBlazor.MudTable<HistoryRateCardListItem>>)((__value) => _table = __value));
            }
            ));
            __builder.AddAttribute(121, "ErrorContent", (Microsoft.AspNetCore.Components.RenderFragment<System.Exception>)((context) => (__builder2) =>
            {
                __builder2.OpenComponent<global::DorsaBex.UI.Components.GenericError>(122);
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        [Inject] private IJSRuntime JSRuntime { get; set; }

        [Inject] private ISnackbar SnackbarService { get; set; }

        [Inject] private IHttpClientFactory HttpClientFactory { get; set; }

        /// <summary>
        /// Returns a new dictionary on each call, so cells never share one attribute set.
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
        /// Builds the backend query from the table state and the current search, fetches one page,
        /// and returns it with the total match count so the pager can work out how many pages there
        /// are.
        /// </summary>
        private async Task<TableData<HistoryRateCardListItem>> ServerReload(TableState state)
        {
            // Uses the named "AdminPortalBFF" client. The relative paths below depend on that
            // client's base address.
            using var httpClient = HttpClientFactory.CreateClient("AdminPortalBFF");
            
            var tableState = state;

            // The table counts pages from zero and the backend counts from one. Page 0 gives
            // offset 1 and page 2 gives offset 3. A negative page also maps to 1.
            int offset = tableState.Page > 0 ? (1 + tableState.Page) : 1; // Add one page as BE is 1 based and tableState.Page is zero based i.e on initial page 0 thus + 1
            // Falls back to 10 rows when the table reports no page size.
            int pageSize = tableState.PageSize > 0 ? tableState.PageSize : 10;
            // With no sort chosen, an empty label is sent, and "Id" is passed to OrderByModel as
            // the fallback column.
            string sortLabel = tableState.SortLabel ?? string.Empty;
            var direction = (Calrobex.Data.Repositories.Models.Direction)tableState.SortDirection;

            var queryObject = new HistoryRateCardsRequest
            {
                Pagination = new PaginationModel(offset, pageSize),
                OrderBy = new OrderByModel(sortLabel, direction, "Id"),  // Default if not set | sorting does not work without this here. We can however set it to "" if we want the records to be sorted on the creation date
                OrSearch = _search,
                SupplierNameContains = _searchString,
                SubmittedRateCardFileNameContains = _searchString,
            };

            var uri = ConvertToUrlWithParams("api/v1/refuseproductmanagement/historyratecards", queryObject);
            var response = await httpClient.GetAsync(uri); 
            // The status code is not checked here. A body that does not deserialize to
            // HistoryRateCardsResponse throws out of this method.
            var data = await response.Content.ReadFromJsonAsync<HistoryRateCardsResponse>(); 

            // A null body gives zero matches and an empty list, so the table shows its no-records
            // text instead of failing.
            _totalItems = data?.Data.TotalMatches ?? 0;
            _pagedData = data?.Data.ReturnedItems ?? Enumerable.Empty<HistoryRateCardListItem>();

            return new TableData<HistoryRateCardListItem>
            {
                TotalItems = _totalItems,
                Items = _pagedData

            };

        }

        /// <summary>
        /// Pagination and OrderBy are each serialized to JSON and then URL-encoded into a single
        /// query value. The backend must read them as JSON. orSearch is written with bool.ToString,
        /// so it appears as "True" or "False".
        /// </summary>
        private static string ConvertToUrlWithParams(string baseUrl, HistoryRateCardsRequest request)
        {
            var serializedPaginationModel = HttpUtility.UrlEncode(JsonSerializer.Serialize(request.Pagination));
            var serializedOrderByModel = HttpUtility.UrlEncode(JsonSerializer.Serialize(request.OrderBy));
            var orSearch = request.OrSearch;

            string uri = $"{baseUrl}?pagination={serializedPaginationModel}&orderBy={serializedOrderByModel}&orSearch={orSearch}";


            // Empty filters are left out of the query string completely rather than sent as empty
            // values.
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
        /// Asks the backend for a download URL for the row, then passes it to the page script
        /// together with the file name shown in the row.
        /// </summary>
        private async Task DownloadRateCard(HistoryRateCardListItem context)
        {
            try
            {
                using var httpClient = HttpClientFactory.CreateClient("AdminPortalBFF"); 

                // The id is put into the query without URL encoding. It is interpolated from
                // RateCardDomainId as it stands.
                var oResponse = await httpClient.GetAsync($"api/v1/refuseproductmanagement/downloadratecard/?ratecarddomainid={context.RateCardDomainId}");
                var data = await oResponse.Content.ReadFromJsonAsync<ResultModel<string>>();

                // On success, Data is taken to be the URL the browser will download from.
                if (data.IsSuccess)
                {
                    await JSRuntime.InvokeVoidAsync("downloadRateCardFile", data.Data, context.SubmittedRateCardFileName);
                }
                else
                {
                    // Only the first backend error is shown. An empty Errors list throws here, and
                    // the catch below handles it.
                    SnackbarService.Add(data.Errors.First(), Severity.Error);
                }

            }
            catch (Exception)
            {
                SnackbarService.Add("Oops, something went wrong", Severity.Error);
            }
        }

        /// <summary>
        /// Starts empty, so the first load sends no name or file filters.
        /// </summary>
        private string _searchString = string.Empty;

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
            int minSearchLength = 2;

            // Trim is called on the value directly, so a null value from the field would throw
            // here.
            searchString = searchString.Trim();

            // Storing the term and reloading the table makes ServerReload pick up the new filters
            // and go back through the backend.
            if (searchString.Length > minSearchLength && !string.IsNullOrWhiteSpace(searchString))
            {
                _search = true;
                _searchString = searchString;
                _table.ReloadServerData();
            }

            // This step only runs when a search is already active, so typing a short term from an
            // empty box never causes a reload.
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
