/*
 * Renders an edit icon button that opens a temporary side drawer holding a form for one user's
 * name and business roles, built in code as a render tree. Opening the drawer resets the flags,
 * loads the internal role list and then loads the user. The user's role names are matched against
 * that list, so the roles must load first. Saving validates the form and sends a PATCH with the
 * display name and role keys; if it fails, the name and roles are restored from a copy taken at
 * load. Closing through the cancel button or after a successful save raises OnStateChange, while
 * closing through the drawer's own OpenChanged only clears the open flag.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using DorsaBex.Contracts.Common;
using DorsaBex.Contracts.Shared;
using DorsaBex.UI.Helpers;
using System.Net.Http.Json;
using DorsaBex.UI.Authentication;
using DorsaBex.Contracts.Features.UserManagement.V1.UpdateUser;
using DorsaBex.UI.Components.UserManagement.Model;
using MudBlazor;
using DorsaBex.UI.Services;
using Calrobex.DomainTypes;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace DorsaBex.UI.Components.UserManagement;

[Authorize]
public class DrawerEditUser : ComponentBase
{
    [Inject]
    public IHttpClientFactory HttpClientFactory { get; set; }
    [Inject]
    public ISnackbar SnackBar { get; set; }
    [Parameter]
    public Anchor AnchorDrawer { get; set; }
    [Parameter]
    public required Guid UserKey { get; set; }
    [Parameter]
    public EventCallback OnStateChange { get; set; }
    [Inject]
    public IUserHelperService UserHelperService { get; set; }

    private HttpClient _http { get; set; } = null!;
    /// <summary>
    /// Placeholder values let the form render before PopulateForm replaces the whole object; if
    /// loading the user fails, these values (or the previous user's) stay in place.
    /// </summary>
    private User _model = new()
    {
        SystemUserKey = Guid.Empty,
        Name = "Loading",
        EmailAddress = (EmailAddress)"loading@loading.com",
        Active = false,
        Roles = [new () {
            BusinessRoleKey = Guid.Empty,
            Name = "Loading"
        }]
    };
    /// <summary>
    /// Overwritten by the component reference captured when the form renders; the initial instance
    /// only gives Reset and SubmitEditUser a non-null target before then.
    /// </summary>
    private MudForm _form { get; set; } = new MudForm();
    
    /// <summary>
    /// Holds the name and roles as loaded, so a failed PATCH can roll back _model. Roles starts as
    /// the same sequence as _model.Roles. The select's callback assigns a new sequence to
    /// _model.Roles rather than changing that list, so the copy keeps the loaded roles.
    /// </summary>
    private User? _backupModel;
    private bool _openDrawer;
    private bool _saving;
    /// <summary>
    /// Roles offered in the select, cleared and refilled each time the drawer opens.
    /// </summary>
    private List<BusinessRole> _options = new List<BusinessRole>();
    private bool _hasErrors;
    /// <summary>
    /// True when the edited user is the logged-in user; it disables only the roles select, not the
    /// name field or Save.
    /// </summary>
    private bool _isDisabled;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTooltip>(0);
        builder.AddComponentParameter(1, "Text", "Edit");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(tooltip =>
        {
            tooltip.OpenComponent<MudIconButton>(3);
            tooltip.AddComponentParameter(4, "id", $"btnEditUserEnabled-{UserKey}");
            // Both this button and Cancel route through ToggleDrawer, so every open and close they
            // trigger resets the flags first.
            tooltip.AddComponentParameter(5, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(ToggleDrawer)));
            tooltip.AddComponentParameter(6, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
            tooltip.AddComponentParameter(7, "aria-label", "edit-user");
            tooltip.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudDrawer>(9);
        builder.AddComponentParameter(10, "id", $"pnlEditUser-{UserKey}");
        builder.AddComponentParameter(11, "Anchor", AnchorDrawer);
        builder.AddComponentParameter(12, "Elevation", 1);
        builder.AddComponentParameter(13, "Variant", DrawerVariant.Temporary);
        builder.AddComponentParameter(14, "Open", _openDrawer);
        // Keeps _openDrawer in sync when the drawer closes itself; unlike ToggleDrawer, this path
        // neither resets nor notifies the parent.
        builder.AddComponentParameter(15, "OpenChanged", EventCallback.Factory.Create<bool>(this, value => { _openDrawer = value; }));
        builder.AddAttribute(16, "ChildContent", (RenderFragment)(drawer =>
        {
            drawer.OpenComponent<MudDrawerHeader>(17);
            drawer.AddAttribute(18, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<MudText>(19);
                header.AddComponentParameter(20, "Typo", Typo.h2);
                header.AddAttribute(21, "ChildContent", (RenderFragment)(text => text.AddContent(22, "Edit User")));
                header.CloseComponent();
            }));
            drawer.CloseComponent();

            drawer.OpenComponent<MudElement>(24);
            drawer.AddComponentParameter(25, "HtmlTag", "div");
            drawer.AddComponentParameter(26, "Style", "padding:12px 24px 12px 24px;");
            drawer.AddAttribute(27, "ChildContent", (RenderFragment)(content =>
            {
                // Set only by a failed PATCH in SubmitEditUser and cleared by Reset or a
                // successful save.
                if (_hasErrors)
                {
                    content.OpenComponent<MudAlert>(28);
                    content.AddComponentParameter(29, "id", "staEditUserError");
                    content.AddComponentParameter(30, "Severity", Severity.Error);
                    content.AddAttribute(31, "ChildContent", (RenderFragment)(alert =>
                    {
                        alert.OpenComponent<MudText>(32);
                        alert.AddComponentParameter(33, "Typo", Typo.body1);
                        alert.AddAttribute(34, "ChildContent", (RenderFragment)(text => text.AddContent(35, "There was a problem editing the user.")));
                        alert.CloseComponent();
                    }));
                    content.CloseComponent();
                }

                content.OpenComponent<MudForm>(36);
                content.AddComponentParameter(37, "Model", _model);
                content.AddComponentParameter(39, "ValidationDelay", 0);
                content.AddAttribute(40, "ChildContent", (RenderFragment)(form =>
                {
                    form.OpenComponent<MudTextField<string>>(41);
                    form.AddComponentParameter(42, "id", "txtEditUserName");
                    // Ties the field to User.Name so the form's validation covers that property as
                    // well as Required and MaxLength here.
                    form.AddComponentParameter(43, "For", (Expression<Func<string>>)(() => _model.Name));
                    form.AddComponentParameter(44, "ShrinkLabel", true);
                    form.AddComponentParameter(45, "Label", "Name");
                    form.AddComponentParameter(46, "OnlyValidateIfDirty", true);
                    form.AddComponentParameter(47, "Required", true);
                    form.AddComponentParameter(48, "MaxLength", 120);
                    form.AddComponentParameter(49, "AutoGrow", true);
                    form.AddComponentParameter(50, "MaxLines", 2);
                    form.AddComponentParameter(51, "Immediate", true);
                    form.AddComponentParameter(52, "OnBlur", EventCallback.Factory.Create<FocusEventArgs>(this, () =>
                    {
                        // Trimming runs on blur, after Immediate has already pushed each keystroke
                        // into _model.Name, so the stored name loses leading and trailing spaces
                        // once focus leaves.
                        StringUtils.TrimInput(() => _model.Name, value => _model.Name = value);
                    }));
                    form.AddComponentParameter(53, "Value", _model.Name);
                    form.AddComponentParameter(54, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { _model.Name = value; }));
                    form.CloseComponent();

                    form.OpenComponent<MudTextField<EmailAddress>>(56);
                    form.AddComponentParameter(57, "id", "txtEditUserEmail");
                    form.AddComponentParameter(58, "For", (Expression<Func<EmailAddress>>)(() => _model.EmailAddress));
                    form.AddComponentParameter(59, "ShrinkLabel", true);
                    form.AddComponentParameter(60, "Label", "Email Address");
                    form.AddComponentParameter(61, "OnlyValidateIfDirty", true);
                    form.AddComponentParameter(62, "Required", true);
                    // Shown read-only; the PATCH request carries no email, so edits here could not
                    // be saved anyway.
                    form.AddComponentParameter(63, "Disabled", true);
                    form.AddComponentParameter(64, "Value", _model.EmailAddress);
                    form.AddComponentParameter(65, "ValueChanged", EventCallback.Factory.Create<EmailAddress>(this, value => { _model.EmailAddress = value; }));
                    form.CloseComponent();

                    form.OpenComponent<MudSelect<BusinessRole>>(67);
                    form.AddComponentParameter(68, "id", "ddlEditUserRoles");
                    form.AddComponentParameter(69, "MultiSelectionTextFunc", new Func<List<string>, string>(GetMultiSelectionText));
                    form.AddComponentParameter(70, "ShrinkLabel", true);
                    form.AddComponentParameter(71, "Label", "Roles");
                    form.AddComponentParameter(72, "OnlyValidateIfDirty", true);
                    form.AddComponentParameter(73, "MultiSelection", true);
                    form.AddComponentParameter(74, "Required", true);
                    form.AddComponentParameter(75, "AnchorOrigin", Origin.BottomLeft);
                    form.AddComponentParameter(76, "TransformOrigin", Origin.TopLeft);
                    form.AddComponentParameter(77, "Disabled", _isDisabled);
                    // Selection matching goes through BusinessRole.Equals, which compares Name
                    // only, so a loaded role shows as selected if an option has the same name.
                    form.AddComponentParameter(78, "SelectedValues", _model.Roles);
                    form.AddComponentParameter(79, "SelectedValuesChanged", EventCallback.Factory.Create<IEnumerable<BusinessRole>>(this, value => { _model.Roles = value; }));
                    form.AddAttribute(80, "ChildContent", (RenderFragment)(select =>
                    {
                        foreach (var option in _options)
                        {
                            select.OpenComponent<MudSelectItem<BusinessRole>>(81);
                            select.AddComponentParameter(82, "id", $"optEditUserRole-{option.BusinessRoleKey}");
                            select.AddComponentParameter(83, "Value", option);
                            select.AddAttribute(84, "ChildContent", (RenderFragment)(item => item.AddContent(85, option.Name)));
                            select.CloseComponent();
                        }
                    }));
                    form.CloseComponent();

                    form.OpenElement(87, "div");
                    form.AddAttribute(88, "class", "d-flex justify-end flex-grow-1 gap-4 mt-2");

                    form.OpenComponent<MudButton>(89);
                    form.AddComponentParameter(90, "id", "btnEditUserSubmit");
                    form.AddComponentParameter(91, "Variant", Variant.Filled);
                    form.AddComponentParameter(92, "Color", Color.Primary);
                    form.AddComponentParameter(93, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(SubmitEditUser)));
                    form.AddAttribute(94, "ChildContent", (RenderFragment)(button =>
                    {
                        // While a save is in flight the button shows a spinner and "Saving"; the
                        // return skips the "Save" label.
                        if (_saving)
                        {
                            button.OpenComponent<MudProgressCircular>(95);
                            button.AddComponentParameter(96, "Class", "ms-n1");
                            button.AddComponentParameter(97, "Size", Size.Small);
                            button.AddComponentParameter(98, "Indeterminate", true);
                            button.CloseComponent();

                            button.OpenComponent<MudText>(100);
                            button.AddComponentParameter(101, "Class", "ms-2");
                            button.AddAttribute(102, "ChildContent", (RenderFragment)(text => text.AddContent(103, "Saving")));
                            button.CloseComponent();
                            return;
                        }

                        button.OpenComponent<MudText>(104);
                        button.AddAttribute(105, "ChildContent", (RenderFragment)(text => text.AddContent(106, "Save")));
                        button.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.OpenComponent<MudButton>(108);
                    form.AddComponentParameter(109, "id", "btnEditUserCancel");
                    form.AddComponentParameter(110, "Variant", Variant.Outlined);
                    form.AddComponentParameter(111, "Color", Color.Error);
                    form.AddComponentParameter(112, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(ToggleDrawer)));
                    // Cancel is blocked during a save so the drawer can't reset and close
                    // mid-request.
                    form.AddComponentParameter(113, "Disabled", _saving);
                    form.AddAttribute(114, "ChildContent", (RenderFragment)(button =>
                    {
                        button.OpenComponent<MudText>(115);
                        button.AddAttribute(116, "ChildContent", (RenderFragment)(text => text.AddContent(117, "Cancel")));
                        button.CloseComponent();
                    }));
                    form.CloseComponent();

                    form.CloseElement();
                }));
                // Replaces _form with the rendered MudForm so SubmitEditUser validates the form
                // that is actually on screen.
                content.AddComponentReferenceCapture(118, value => _form = (MudForm)value);
                content.CloseComponent();
            }));
            drawer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync() 
    {
        // Every request below uses this named client, so nothing can fetch before initialization.
        _http = HttpClientFactory.CreateClient("AdminPortalBFF");
    }

    /// <summary>
    /// Clearing first stops reopening the drawer from duplicating options. If the call fails,
    /// _options stays empty, so PopulateForm matches no roles and the select offers none.
    /// </summary>
    private async Task GetRoles()
    {
        _options.Clear();

        var businessRolesResponse = await _http.GetAsync($"api/v1/usermanagement/businessroles/type/Internal");
        var results = await businessRolesResponse.Content.ReadFromJsonAsync<
            ResultModel<
                IndexReturnModel<BusinessRoleListItemModel>>>();

        if (results is null || !results.IsSuccess)
        {
            SnackBar.Add("Something went wrong.", Severity.Error);
            return;
        }

        foreach (var role in results.Data.ReturnedItems)
        {
            _options.Add(new BusinessRole
            {
                BusinessRoleKey = role.BusinessRoleKey,
                Name = role.Name,
            });
        }
    }

    /// <summary>
    /// Flips the open state after Reset. Going from closed to open loads the roles, then the user,
    /// then re-renders. Going from open to closed invokes OnStateChange so the parent can refresh,
    /// then re-renders.
    /// </summary>
    private async Task ToggleDrawer() 
    {
        Reset();
        _openDrawer = !_openDrawer;
        if (_openDrawer)
        {
            await GetRoles();
            await PopulateForm();
        }
        else
        {
            await OnStateChange.InvokeAsync();
        }

        StateHasChanged();
    }

    /// <summary>
    /// The user's roles arrive as names and are mapped to loaded options by Name; any name with no
    /// option is dropped. For example, if the user has ["Admin", "Viewer"] and _options holds only
    /// Admin, the result is [Admin], and saving would send Admin's key alone.
    /// </summary>
    private async Task PopulateForm()
    {
        var getUserResponse = await _http.GetAsync($"api/v1/usermanagement/get/{UserKey}");
        var response = await getUserResponse.Content.ReadFromJsonAsync<ResultModel<SystemUserListItemModel>>();

        if (response is null || !response.IsSuccess)
        {
            SnackBar.Add("Unable to fetch account, edit unavailable.", Severity.Error);
            return;
        }

        var roles = new List<BusinessRole>();
        foreach (var role in response.Data.Roles)
        {
            var option = _options.FirstOrDefault(x => x.Name == role);
            if (option != null) 
                roles.Add(option);
        }

        _model = new User
        {
            SystemUserKey = response.Data.SystemUserKey,
            Name = response.Data.Name,
            EmailAddress = response.Data.EmailAddress,
            Active = response.Data.Active!.Value,
            Roles = roles,
        };

        // The new object copies the scalar values, while Roles points at the same list, so a later
        // in-place edit would affect both.
        _backupModel = new User
        {
            SystemUserKey = _model.SystemUserKey,
            Name = _model.Name,
            EmailAddress = _model.EmailAddress,
            Active = _model.Active,
            Roles = _model.Roles
        };

        // Runs last, so the select's disabled state reflects the user just loaded.
        _isDisabled = await UserHelperService.IsLoggedInUserSystemKey(_model.SystemUserKey);
    }

    /// <summary>
    /// _saving is raised before validation so the spinner shows while the awaits below are pending.
    /// </summary>
    private async Task SubmitEditUser()
    {
        _saving = true;
        await _form.Validate();

        // An invalid form sends nothing; only _saving is cleared, and the fields show their own
        // messages.
        if (_form.IsValid)
        {
            // Only the display name and role keys are sent, so the email and Active flag are never
            // changed here.
            var request = new UpdateUserRequest
            {
                DisplayName = _model.Name,
                BusinessRoleKeys = _model.Roles.Select(x => x.BusinessRoleKey).ToList()
            };

            var editUserResponse = await _http.PatchAsJsonAsync($"api/v1/usermanagement/updateuser/{UserKey}", request);

            if (!editUserResponse.IsSuccessStatusCode)
            {
                // On a non-success status the form reverts to the loaded name and roles and shows
                // the error alert. The drawer stays open so the user can retry.
                _model.Name = _backupModel!.Name;
                _model.Roles = _backupModel.Roles;
                _hasErrors = true;
            }
            else
            {
                // On success the backup is updated to the saved values. ToggleDrawer then closes
                // the drawer, because it is open, which resets the flags and notifies the parent.
                _backupModel!.Name = _model.Name;
                _backupModel.Roles = _model.Roles;
                _hasErrors = false;
                await ToggleDrawer();
                SnackBar.Add("User has been edited.", Severity.Success);
            }
            StateHasChanged();
        }

        _saving = false;
    }

    #region HelperMethods
    /// <summary>
    /// Names are joined in _options order, not in the order they were selected. For example,
    /// options [Admin, Editor, Viewer] with "Viewer" and "Admin" selected give "Admin, Viewer".
    /// </summary>
    private string GetMultiSelectionText(List<string> selectedOptions)
    {
        return string.Join(", ", _options.Where(x => selectedOptions.Contains(x.Name)).Select(x => x.Name).ToList());
    }

    /// <summary>
    /// Resets the flags and gives the form object a fresh model; _model itself is untouched until
    /// PopulateForm replaces it.
    /// </summary>
    private void Reset()
    {
        _saving = false;
        _hasErrors = false;
        _form.Model = new();
    }
    #endregion
}
