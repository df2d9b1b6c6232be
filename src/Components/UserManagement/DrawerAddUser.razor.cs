/*
 * Drives a drawer for adding a user. Toggling it resets the model and form, flips the open flag,
 * and either loads the internal business roles or invokes OnStateChange. Submitting validates the
 * MudForm and posts the model through the "AdminPortalBFF" client. On success it closes the drawer
 * through the same toggle and shows a snackbar. Saving and HasErrors are flags shared by these
 * methods.
 */
#region Usings

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Collections.Generic;
using DorsaBex.Contracts.Common;
using DorsaBex.Contracts.Features.UserManagement.V1.CreateUser;
using DorsaBex.Contracts.Validators.SystemUser;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Linq;
using DorsaBex.Contracts.Shared;
using DorsaBex.UI.Helpers;
using Calrobex.DomainTypes;
using Microsoft.JSInterop;

#endregion

namespace DorsaBex.UI.Components.UserManagement;

[Authorize]
public partial class DrawerAddUser
{
    #region Component Parameters, Configuration and Reference Objects

    /// <summary>
    /// Stays empty until GetRoleOptions succeeds, and while empty, each opening of the drawer
    /// fetches the roles again.
    /// </summary>
    public IEnumerable<BusinessRoleListItemModel> Roles { get; set; } = [];
    public CreateUserRequest Model = new() { GivenName = string.Empty, Surname = string.Empty, Email = string.Empty };
    public MudForm Form { get; set; } = new();
    [Inject]
    private IHttpClientFactory httpClientFactory { get; set; }

    #endregion    

    #region  Component Parameters

    [Inject]
    public ISnackbar SnackBar { get; set; }
    [Parameter]
    public Anchor AnchorDrawer { get; set; }
    [Parameter]
    public EventCallback OnStateChange { get; set; }

    #endregion

    #region  Component Variables and Reference Objects

    private bool OpenDrawer;
    private bool Saving;
    SystemUserCreateValidator Validator = new SystemUserCreateValidator();
    private bool HasErrors = false;

    #endregion

    #region Private Methods   

    /// <summary>
    /// Open/close the drawer
    /// </summary>
    private async Task ToggleDrawer()
    {
        //Reset the state
        await Reset();

        // Reset runs before the flip, so opening and closing both leave a blank model and a reset
        // form.
        OpenDrawer = !OpenDrawer;

        // The fetch happens only when opening with no roles loaded, and that path skips
        // OnStateChange; closing, or opening with roles already loaded, invokes it.
        if (OpenDrawer && Roles.Any() == false)
            await GetRoleOptions();
        else
            await OnStateChange.InvokeAsync();

        StateHasChanged();
    }

    /// <summary>
    /// Email inline validation
    /// </summary>
    /// <param name="emailString"></param>
    /// <returns></returns>
    private string EmailValidation(EmailAddress emailString) => !((emailString ?? (EmailAddress)string.Empty)?.IsValid ?? false) ? "Invalid Email" : string.Empty;

    /// <summary>
    /// Pulls the role options from the API
    /// </summary>
    private async Task GetRoleOptions()
    {
        HasErrors = false;

        using var client = httpClientFactory.CreateClient("AdminPortalBFF");

        var result = await client.GetAsync($"api/v1/usermanagement/businessroles/type/Internal");

        if (result.IsSuccessStatusCode)
        {
            var resultModel = await result.Content.ReadFromJsonAsync<ResultModel<IndexReturnModel<BusinessRoleListItemModel>>>();

            // When the body is null or IsSuccess is not true, Roles keeps its earlier value and
            // HasErrors still ends false.
            if (resultModel != null && resultModel.IsSuccess == true)
            {
                Roles = resultModel.Data.ReturnedItems;
            }

            HasErrors = false;
        }
        else
            HasErrors = true;
    }

    /// <summary>
    /// Form Submissions
    /// </summary>
    private async Task SubmitAddUser()
    {
        Saving = true;
        // Validate must complete before IsValid is read, or the check could use the previous
        // validation result.
        await Form.Validate();

        if (Form.IsValid)
        {
            using var client = httpClientFactory.CreateClient("AdminPortalBFF");

            var result = await client.PostAsJsonAsync($"api/v1/usermanagement/createuser", Model);

            if (result.IsSuccessStatusCode)
            {
                HasErrors = false;
                // The drawer is open here, so the toggle resets the model, closes the drawer and
                // invokes OnStateChange.
                await ToggleDrawer();
                SnackBar.Add("User has been added.", Severity.Success);
            }
            else
                HasErrors = true;

            StateHasChanged();
        }
        // Reached after an invalid form, a failed post or a success alike, so the saving state is
        // cleared on each of these paths.
        Saving = false;
    }

    /// <summary>
    /// Returns the multi select text
    /// </summary>
    private string GetMultiSelectionText(List<string> selectedValues)
    {
        // Matches keys as strings, and output order follows Roles, not the selection: selecting
        // the keys of roles named Viewer and then Admin, listed Admin first, gives "Admin,
        // Viewer".
        return String.Join(", ", Roles.Where(x => selectedValues.Contains(x.BusinessRoleKey.ToString())).Select(x => x.Name).ToList());
    }

    /// <summary>
    /// Reset the component state
    /// </summary>
    private async Task Reset()
    {
        Saving = false;
        HasErrors = false;
        // Unlike the field initializer, this also sets BusinessRoleKeys to an empty list.
        Model = new() { GivenName = string.Empty, Surname = string.Empty, Email = string.Empty, BusinessRoleKeys = [] };
        await Form.ResetAsync();
    }

    #endregion            
}
