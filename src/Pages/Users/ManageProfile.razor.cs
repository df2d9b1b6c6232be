/*
 * Renders the signed-in user's profile page and lets the user change their display name. On
 * initialization the component reads the systemUserKey claim from the cascaded authentication
 * state. If the claim parses as a Guid, it loads name, email and roles through the named HTTP
 * client. The render tree is built by hand: breadcrumbs, then a form holding the name row, a
 * read-only email field, a hidden key field and an optional roles field. An info alert appears
 * above the form after a save, and an error alert below it when the PATCH fails. Editing is a
 * toggle: Edit enables the name field, Cancel restores the last loaded or saved name, and Save
 * validates and PATCHes _model.
 */
using System.Net.Http.Json;
using System.Security.Claims;
using DorsaBex.UI.Helpers;
using DorsaBex.Contracts.Common;
using DorsaBex.Contracts.Features.UserManagement.V1.PatchName;
using DorsaBex.Contracts.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace DorsaBex.UI.Pages.Users;

[Authorize]
[Route("/users/my-profile")]
public class ManageProfile : ComponentBase
{
    public string Email { get; set; } = "";
    public string Roles { get; set; } = "";
    [Inject] public IHttpClientFactory HttpClientFactory { get; set; }
    [Inject] public ISnackbar SnackBar { get; set; }
    /// <summary>
    /// Supplied by a cascading authentication provider; OnInitializedAsync checks it for null, and
    /// when no value is cascaded the page renders with empty fields and no edit buttons.
    /// </summary>
    [CascadingParameter] private Task<AuthenticationState> AuthenticationState { get; set; }
    /// <summary>
    /// Created once in OnInitializedAsync and shared by GetProfile and Submit, so neither may run
    /// before initialization.
    /// </summary>
    private HttpClient _http { get; set; }
    public ClaimsPrincipal AuthenticatedUser { get; set; } = null ;
    #region State
    private List<BreadcrumbItem> _breadcrumbs = new()
    {
        new BreadcrumbItem("Home", "/", icon: null),
        new BreadcrumbItem("Manage my profile", "", icon: null, disabled: true)
    };

    private List<string> _errors = new();
    private bool _loading = true;

    public MudForm _form;
    private bool _success;
    private bool _updateNotification = false;
    private bool _hasErrors;
    private bool _editing = false;
    private bool _hasValidGuid = false;
    private bool _nameDisabled = true;
    /// <summary>
    /// The object bound to the form and sent as the PATCH body; SystemUserKey stays Guid.Empty
    /// unless the claim parses.
    /// </summary>
    public PatchNameRequest _model { get; set; } = new PatchNameRequest { Name = "", SystemUserKey = Guid.Empty };
    /// <summary>
    /// Holds the last name loaded from or saved to the server, so Cancel can undo unsaved typing.
    /// </summary>
    public PatchNameRequest _backupModel { get; set; } = new PatchNameRequest { Name = "", SystemUserKey = Guid.Empty };
    #endregion

    #region Layout
    /// <summary>
    /// Sequence numbers are fixed per source location so Blazor can diff renders; each conditional
    /// block uses its own number range (10s, 30s, 90s, 110s) so that toggling a branch does not
    /// confuse the diff.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudBreadcrumbs>(0);
        builder.AddComponentParameter(1, "Items", _breadcrumbs);
        builder.CloseComponent();

        builder.OpenComponent<MudStack>(2);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)RenderPageContent);
        builder.CloseComponent();
    }

    private void RenderPageContent(RenderTreeBuilder builder)
    {
        // Only becomes true after a successful save, and nothing in this class sets it back to
        // false, so the alert stays for the rest of the page's life.
        if (_updateNotification)
        {
            builder.OpenComponent<MudAlert>(10);
            builder.AddComponentParameter(11, "Severity", Severity.Info);
            builder.AddComponentParameter(12, "ContentAlignment", HorizontalAlignment.Start);
            builder.AddComponentParameter(13, "Class", "mt-3");
            builder.AddComponentParameter(14, "id", "txaProfileUpdateSuccessInformation");
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(16, "<p>To guarantee that your recent profile updates are correctly applied, kindly log out and then log in again.</p>");
                content.AddMarkupContent(17, "<p>This step is essential for the accurate application of your changes. </p>");
                content.AddMarkupContent(18, "<p>We appreciate your cooperation!</p>");
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<MudForm>(20);
        builder.AddComponentParameter(21, "Model", _model);
        builder.AddComponentParameter(22, "ValidationDelay", 0);
        builder.AddAttribute(23, "ChildContent", (RenderFragment)RenderFormContent);
        // The captured reference is what OnCancel and Submit call into; the buttons that trigger
        // them render inside this form, so the capture has happened before any click.
        builder.AddComponentReferenceCapture(24, value => _form = (MudForm)value);
        builder.CloseComponent();

        // Filled only by a failed PATCH in Submit; Submit and OnCancel replace the list with a new
        // empty one, which hides the alert.
        if (_errors.Count > 0)
        {
            builder.OpenComponent<MudAlert>(30);
            builder.AddComponentParameter(31, "Severity", Severity.Error);
            builder.AddComponentParameter(32, "ContentAlignment", HorizontalAlignment.Start);
            builder.AddComponentParameter(33, "Class", "mt-3");
            builder.AddComponentParameter(34, "id", "txaProfileUpdateErrors");
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(content =>
            {
                foreach (var error in _errors)
                {
                    content.OpenElement(36, "p");
                    content.AddContent(37, error);
                    content.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
    }

    private void RenderFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(40);
        builder.AddComponentParameter(41, "Row", true);
        builder.AddAttribute(42, "ChildContent", (RenderFragment)RenderNameRow);
        builder.CloseComponent();

        builder.OpenComponent<MudTextField<string>>(50);
        builder.AddComponentParameter(51, "id", "txtEmail");
        builder.AddComponentParameter(52, "Label", "Email");
        builder.AddComponentParameter(53, "Value", Email);
        builder.AddComponentParameter(54, "ReadOnly", true);
        builder.AddComponentParameter(55, "Disabled", true);
        builder.CloseComponent();

        // Carries the key inside the form but is hidden with display: none, so the user never sees
        // or edits it.
        builder.OpenComponent<MudTextField<Guid>>(60);
        builder.AddComponentParameter(61, "id", "txtGuid");
        builder.AddComponentParameter(62, "Value", _model.SystemUserKey);
        builder.AddComponentParameter(63, "ReadOnly", true);
        builder.AddComponentParameter(64, "Disabled", true);
        builder.AddComponentParameter(65, "Style", "display: none;");
        builder.CloseComponent();

        // Roles stays empty when the profile load fails or the user has no roles, because
        // string.Join over an empty list yields "", and the field is then left out.
        if (Roles != "")
        {
            builder.OpenComponent<MudTextField<string>>(70);
            builder.AddComponentParameter(71, "Label", "Roles");
            builder.AddComponentParameter(72, "id", "txtRoles");
            builder.AddComponentParameter(73, "ReadOnly", true);
            builder.AddComponentParameter(74, "Disabled", true);
            builder.AddComponentParameter(75, "Value", Roles);
            builder.CloseComponent();
        }
    }

    private void RenderNameRow(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(80);
        builder.AddComponentParameter(81, "id", "txtName");
        builder.AddComponentParameter(82, "Label", "Name");
        builder.AddComponentParameter(83, "Required", true);
        builder.AddComponentParameter(84, "Immediate", true);
        builder.AddComponentParameter(85, "Disabled", _nameDisabled);
        builder.AddComponentParameter(86, "FullWidth", true);
        builder.AddComponentParameter(87, "MaxLength", 120);
        builder.AddComponentParameter(88, "Value", _model.Name);
        // Writes each keystroke straight into _model.Name (Immediate is true); creating the
        // callback with this as receiver re-renders the component after each change.
        builder.AddComponentParameter(89, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => _model.Name = value));
        builder.CloseComponent();

        // Without a parsed key there is nothing to PATCH, so no buttons render and the name field
        // stays disabled, since _nameDisabled starts true.
        if (!_hasValidGuid)
        {
            return;
        }

        if (_editing)
        {
            builder.OpenComponent<MudButton>(90);
            builder.AddComponentParameter(91, "id", "btnEditCancel");
            builder.AddComponentParameter(92, "StartIcon", Icons.Material.Filled.Cancel);
            builder.AddComponentParameter(93, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCancel));
            builder.AddAttribute(94, "ChildContent", (RenderFragment)(content => content.AddContent(95, "Cancel")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(100);
            builder.AddComponentParameter(101, "id", "btnEditSave");
            builder.AddComponentParameter(102, "StartIcon", Icons.Material.Filled.Save);
            builder.AddComponentParameter(103, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
            builder.AddAttribute(104, "ChildContent", (RenderFragment)(content => content.AddContent(105, "Save")));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<MudButton>(110);
            builder.AddComponentParameter(111, "id", "btnEdit");
            builder.AddComponentParameter(112, "StartIcon", Icons.Material.Filled.Edit);
            builder.AddComponentParameter(113, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleEdit));
            builder.AddAttribute(114, "ChildContent", (RenderFragment)(content => content.AddContent(115, "Edit")));
            builder.CloseComponent();
        }
    }
    #endregion

    protected override async Task OnInitializedAsync()
    {
        _http = HttpClientFactory.CreateClient("AdminPortalBFF");
        if (AuthenticationState != null)
        {
            // Awaiting the cascaded task gives the current user; the claim lookup below depends on
            // it.
            var authenticationState = await AuthenticationState;
            AuthenticatedUser = authenticationState.User;
            
            // Access the SystemUser claim
            var systemUserClaim = AuthenticatedUser.FindFirst("systemUserKey");
            // For example, a missing claim or a value that is not a Guid leads to the snackbar
            // branch, leaving _hasValidGuid false and the page read-only.
            if (systemUserClaim != null
                && Guid.TryParse(systemUserClaim.Value.ToString(), out Guid guid))
            {
                _hasValidGuid = true;
               
                _model.SystemUserKey = guid;
                await GetProfile(guid);
                // Re-renders after the awaited load so the fetched name, email and roles appear.
                StateHasChanged();
            }
            else
            {
                SnackBar.Add("Unable to fetch full profile, edit unavailable.", Severity.Error);
            }
        }
    }

    /// <summary>
    /// Both flags flip together and start as false and true, so the name field is enabled exactly
    /// while editing; OnCancel and a successful Submit rely on this to leave edit mode.
    /// </summary>
    private void ToggleEdit()
    {
        _editing = !_editing;
        _nameDisabled = !_nameDisabled;
    }

    /// <summary>
    /// Leaves edit mode, drops any shown errors, and puts back the name held in _backupModel, for
    /// example the name loaded at start even if the user typed a new one.
    /// </summary>
    private void OnCancel()
    {
        ToggleEdit();
        _errors = new();
        _model.Name = _backupModel.Name;
        // Clears the Required message the field may show after being emptied, so re-entering edit
        // mode starts clean.
        _form.ResetValidation();
    }

    private async Task<bool> GetProfile(Guid systemUserKey)
    {
        // The URL uses _model.SystemUserKey, which OnInitializedAsync sets to the same Guid just
        // before calling this method.
        var url = $"api/v1/usermanagement/get/{_model.SystemUserKey}";
        var response = await _http.GetAsync(url);

        var result = response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ResultModel<SystemUserListItemModel>>() : null;

        // An error status, a null body or IsSuccess false all count as failure; on failure the
        // fields keep their empty defaults.
        bool isSuccess = result is { IsSuccess: true };

        if (!isSuccess)
        {
            SnackBar.Add("Unable to fetch account", Severity.Error);
            return false;
        }

        // Name goes to both models so that an immediate Cancel restores the loaded value.
        _model.Name = result.Data.Name;
        _backupModel.Name = result.Data.Name;
        Email = result.Data.EmailAddress;
        // For example, roles ["Admin", "Editor"] become "Admin, Editor" for the read-only roles
        // field.
        Roles = string.Join(", ", result.Data.Roles.ToArray());
        return true;
    }

    /// <summary>
    /// Clears the previous attempt's errors first so an old alert never mixes with new results.
    /// </summary>
    public async Task Submit()
    {
        _success = false;
        _hasErrors = false;
        _errors = new();

        // Runs the form's validators, here the Required rule on the name; an empty name leaves
        // IsValid false, so nothing is sent and the page stays in edit mode.
        await _form.Validate();

        
        if (_form.IsValid)
        {
            // Sends the whole model, so the server receives both the new Name and the
            // SystemUserKey read from the claim.
            var response = await _http.PatchAsJsonAsync("api/v1/usermanagement/patchname", _model);
            if (response.IsSuccessStatusCode)
            {
                _success = true;
                _updateNotification = true;
                SnackBar.Add("Profile updated sucessfully", Severity.Success);
                // Moves the backup forward so that a later Cancel restores the newly saved name
                // instead of the old one.
                _backupModel.Name = _model.Name;
                // Leaves edit mode only on success; on failure the field stays editable so the
                // user can correct the name and retry.
                ToggleEdit();
            }
            else
            {
                // The error body is expected to be a ResultModel; both its Message and its Errors
                // list feed the error alert, in that order. A body that is empty or not JSON adds
                // nothing.
                var failure = await response.Content.ReadFromJsonOrNullAsync<ResultModel<string>>();
                _hasErrors = true;
                if (!string.IsNullOrWhiteSpace(failure?.Message))
                {
                    _errors.Add(failure.Message);
                }

                if (failure?.Errors is not null)
                {
                    _errors.AddRange(failure.Errors.ToList());
                }
                SnackBar.Add("Unable to update account", Severity.Error);
            }
            // Re-renders after the awaited PATCH so the notification, the error list and the
            // button state reflect the outcome.
            StateHasChanged();
        }
    }
}
