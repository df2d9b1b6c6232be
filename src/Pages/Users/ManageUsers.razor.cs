/*
 * Backs an admin-only page that lists system users in a server-paged MudBlazor table, searches
 * them by name or email, and lets the admin deactivate or reinstate accounts. ServerReload turns
 * the table state and the stored search term into a request to the BFF index endpoint, and caches
 * the total, the page and the logged-in user's key in fields. OnSearch, the status toggle and
 * HandleUserEdit change state and then call ReloadServerData on the table. Failures show an error
 * snackbar instead of throwing.
 */
using Calrobex.Contracts.Data;
using Calrobex.Data.Repositories.Models;
using Calrobex.UI.Components.Components.EFConfirmationDialog;
using DorsaBex.Contracts.Common;
using DorsaBex.Contracts.Features.UserManagement.V2.IndexUsers;
using DorsaBex.Contracts.Shared;
using DorsaBex.UI.Components.UserManagement;
using DorsaBex.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Net.Http.Json;

namespace DorsaBex.UI.Pages.Users
{
    [Authorize]
    [Authorize(Roles = "System Admin")]
    [Route("/users/manageusers")]
    public partial class ManageUsers
    {
        [Inject] public IUserHelperService UserHelperService { get; set; } = default!;

        MudTable<SystemUserListItemModel> _table = default!;
        private string _searchString = string.Empty;
        private Guid _loggedInSystemUserKey = Guid.Empty;
        IEnumerable<SystemUserListItemModel>? _pagedData = default!;

        int _totalItems = default!;

        bool _search = default!;

        bool _disableActiveButton = default!;

        private async Task<TableData<SystemUserListItemModel>> ServerReload(TableState state)
        {
            try
            {
                // MudBlazor pages are zero-based while the request is one-based, so table page 0
                // becomes 1 and page 2 becomes 3; a negative page also falls back to 1.
                var page = state.Page > 0 ? 1 + state.Page : 1;
                // A page size of zero or less falls back to 10 rows.
                var pageSize = state.PageSize > 0 ? state.PageSize : 10;
                var sortLabel = state.SortLabel ?? "";
                // The cast maps the table's sort direction to the repository enum by underlying
                // integer value.
                var direction = (Calrobex.Data.Repositories.Models.Direction)state.SortDirection;

                using var client = HttpClientFactory.CreateClient("AdminPortalBFF");

                // The one stored term is sent as both the name and the email filter, and OrSearch
                // is true only while OnSearch has a term stored.
                var request = new IndexUserRequest
                {
                    OrSearch = _search,
                    NameContains = _searchString,
                    EmailAddressContains = _searchString,
                    Pagination = new PaginationModel(page, pageSize),
                    OrderBy = new OrderByModel(sortLabel, direction, nameof(BaseReadDTO.Id))
                };

                var response = await client.PostAsJsonAsync("api/v2/usermanagement/indexusers", request);

                var result = await response.Content.ReadFromJsonAsync<ResultModel<IndexReturnModel<SystemUserListItemModel>>>();
                // The key is re-read on every reload, so IsLoggedInSystemUser compares against the
                // most recent load.
                _loggedInSystemUserKey = await UserHelperService.GetLoggedInUserSystemKey();

                // A null deserialized result throws here, and the catch below turns that into an
                // empty table.
                _totalItems = result!.Data.TotalMatches;
                _pagedData = result?.Data.ReturnedItems ?? new List<SystemUserListItemModel>();
            }
            catch
            {
                // Any failure in the request, the deserialization or the key lookup leaves the
                // table with zero rows and shows the error snackbar.
                _totalItems = 0;
                _pagedData = new List<SystemUserListItemModel>();
                SnackbarService.Add("Oops, something went wrong", Severity.Error);
            }

            return new TableData<SystemUserListItemModel>() { TotalItems = _totalItems, Items = _pagedData };
        }

        private void OnSearch(string searchString)
        {
            // A term must be longer than two characters after trimming to be searched, so "  ab "
            // trims to "ab" and is ignored. A null argument throws at Trim.
            int characterThreshold = 2;
            searchString = searchString.Trim();
            if (searchString.Length > characterThreshold && !string.IsNullOrWhiteSpace(searchString))
            {
                _search = true;
                _searchString = searchString;
                // The reload is not awaited, so the handler returns before the new page arrives.
                _table.ReloadServerData();
            }
            // This checks the stored term, not the new one, so clearing happens only when an
            // active search exists and the input drops to two characters or fewer.
            if (_searchString.Length > characterThreshold)
            {
                if (searchString.Length <= characterThreshold)
                {
                    _search = false;
                    _searchString = string.Empty;
                    _table.ReloadServerData();
                }
            }       
        }

        [Inject] private IDialogService DialogService { get; set; } = default!;
        [Inject] private ISnackbar SnackbarService { get; set; } = default!;
        [Inject] private IHttpClientFactory HttpClientFactory { get; set; } = default!;

        private async Task OpenToggleUserStatusDialog(SystemUserListItemModel user)
        {
            // Inactive users get "reinstate" with a success color and active users get
            // "deactivate" with an error color; the same check picks every text in the dialog.
            var action = user.Active == false ? "reinstate" : "deactivate";

            var parameters = new DialogParameters
            {
                {"OnConfirm", new Func<Task>(async () => await ProcessToggleUserActiveStatus(user))},
                {"ContentText", $"Are you sure you want to {action} the user {user.Name}?"},
                {"DetailsText", $"This will {(user.Active == false ? "reactivate" : "deactivate")} the user's account."},
                {"ConfirmText", $"{char.ToUpper(action[0])}{action.Substring(1)}"},
                {"CancelText", "Cancel"},
                {"CancelButtonId", $"btnConfirmCancel-{user.SystemUserKey}"},
                {"ConfirmButtonId", $"btnConfirmUser-{user.SystemUserKey}"},
                {"Color", user.Active == false ? Color.Success : Color.Error}
            };

            await DialogService.ShowAsync<EFConfirmationDialog>($"{char.ToUpper(action[0])}{action.Substring(1)} User", parameters);
        }

        List<BreadcrumbItem> _breadcrumbs = new List<BreadcrumbItem>()
        {
            new BreadcrumbItem("Home", "/", false),
            new BreadcrumbItem("User management", "", true),
        };

        string GetRowClass(SystemUserListItemModel user, int index)
        {
            if (user.Active == false)
            {
                // Inactive rows get the grey-out CSS class; every other row gets no class.
                return "grey-out";
            }
            return "";
        }

        async Task ProcessToggleUserActiveStatus(SystemUserListItemModel user)
        {
            try {
                using (var client = HttpClientFactory.CreateClient("AdminPortalBFF"))
                {
                    // The user key goes in the route and the whole list item is sent as the body.
                    var response = await client.PatchAsJsonAsync($"api/v1/usermanagement/toggleactivestatus/{user.SystemUserKey}", user);
                    if (response.IsSuccessStatusCode)
                    {
                        // The wording comes from the list item as it was before the toggle, so a
                        // user who was active is reported as "deactivated".
                        var status = user.Active == false ? "reinstated" : "deactivated";
                        SnackbarService.Add("User " + user.Name + " has been " + status, Severity.Success);
                        await _table.ReloadServerData();
                    }
                    else
                    {
                        SnackbarService.Add($"Oops, something went wrong", Severity.Error);
                    }
                }
            }
            catch(Exception)
            {
                SnackbarService.Add($"Oops, something went wrong", Severity.Error);
            }
        }

        string GetRoles(SystemUserListItemModel listItem)
        {
            // A null or empty role list shows "-"; otherwise roles are joined, so ["Admin",
            // "Editor"] becomes "Admin, Editor".
            var roles = listItem.Roles?.ToList();

            string rolesList = string.Empty;

            if (roles != null && roles.Any())
            {
                rolesList = string.Join(", ", listItem.Roles!);
            }
            else
            {
                rolesList = "-";
            }
            return rolesList;
        }

        private void HandleUserEdit()
        {
            // An edit only triggers a table reload and is not awaited.
            _table.ReloadServerData();
        }
        private bool IsLoggedInSystemUser(Guid systemUserKey)
        {
            // Before the first successful load the cached key is Guid.Empty, so no real user key
            // matches.
            if(_loggedInSystemUserKey == systemUserKey)
            {
                return true;
            }
            return false;
        }
    }
}
