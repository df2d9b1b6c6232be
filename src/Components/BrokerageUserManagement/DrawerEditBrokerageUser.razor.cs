/*
 * Drives a drawer for editing one brokerage user, identified by DomainId, through the named
 * "AdminPortalBFF" HTTP client. Opening the drawer resets the form, then loads the user and checks
 * whether other key contacts exist. Closing it resets the form again and raises OnStateChange for
 * the parent. Saving validates the MudForm and posts an update built from _model plus the separate
 * telephoneNumber field. A successful save closes the drawer through the same toggle path.
 */
using System.Runtime.CompilerServices;
using DorsaBex.Contracts.Common;
using DorsaBex.Contracts.Features.Brokers.GetBrokerageUser.V1;
using DorsaBex.Contracts.Features.Brokers.UpdateBrokerageUser.V1;
using DorsaBex.UI.Components.BrokerageUserManagement.Models;
using DorsaBex.UI.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Calrobex.DomainTypes;
using Calrobex.Contracts;
using DorsaBex.Contracts.Features.Brokers.HasOtherKeyContacts.V1;


namespace DorsaBex.UI.Components.BrokerageUserManagement;

[Authorize]
public partial class DrawerEditBrokerageUser
{
    [Inject] public IHttpClientFactory HttpClientFactory { get; set; }
    [Inject] public ISnackbar SnackBar { get; set; }

    [Parameter] public Anchor AnchorDrawer { get; set; }
    [Parameter] public EventCallback OnStateChange { get; set; }
    
    [Parameter] public Guid DomainId { get; set; }

    /// <summary>
    /// Starts with empty name and telephone strings, so the model has non-null text before any
    /// fetch completes; PopulateForm replaces the whole object.
    /// </summary>
    private BrokerageUser _model = new BrokerageUser { Name = new Name { GivenName = string.Empty, Surname = string.Empty }, TelephoneNumber = string.Empty };
    private HttpClient _http { get; set; }

    private bool _openDrawer;
    private bool _saving;
    private bool _hasErrors;
    private bool _lastKeyContact;

    public MudForm? _form { get; set; } = new MudForm();
    private string? _errorMessage = string.Empty;
    /// <summary>
    /// Holds the telephone value sent on save, kept apart from _model.TelephoneNumber; it reads
    /// "loading" until PopulateForm succeeds.
    /// </summary>
    private string telephoneNumber = "loading";
    private string? _keyContactTooltipText = "";

    private async Task ToggleDrawer()
    {
        // Reset runs on both opening and closing, so flags and form state from one edit do not
        // carry into the next.
        await Reset();
        _openDrawer = !_openDrawer;

        if (_openDrawer)
        {
            await PopulateForm();
        }
        else
        {
            // Every close, including the one after a successful save, notifies the parent.
            await OnStateChange.InvokeAsync();
        }

        StateHasChanged();
    }

    protected override async Task OnInitializedAsync()
    {
        // PopulateForm and SubmitEditBroker both use this client, so it must exist before the
        // drawer is first toggled.
        _http = HttpClientFactory.CreateClient("AdminPortalBFF");
    }

    private async Task PopulateForm()
    {
        var response = await _http.GetAsync(
            $"api/v1/BrokerageUserManagement/Get/{DomainId}");

        // The body is read only on a success status; any other status becomes null and takes the
        // error path below.
        var responseContent = response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ResultModel<GetBrokerageUserResponse>>() : null;

        if (responseContent is null || !responseContent.IsSuccess)
        {
            SnackBar.Add("Unable to fetch account, edit unavailable.", Severity.Error);
            // Returning here leaves the previous _model and key-contact flags unchanged, while the
            // drawer still opens.
            return;
        }

        _model = new BrokerageUser
        {
            Name = responseContent.Data!.Name,
            EmailAddress = responseContent.Data!.EmailAddress,
            TelephoneNumber = responseContent.Data!.TelephoneNumber,
            DomainId = responseContent.Data!.DomainId,
            SystemUserKey = responseContent.Data!.SystemUserDomainId,
            IsKeyContact = responseContent.Data!.IsKeyContact
        };

        telephoneNumber = responseContent.Data!.TelephoneNumber;

        var request = new HasOtherKeyContactsRequest
        {
            BrokerageUserDomainId = DomainId
        };
        var hasOtherContactsResponse = await _http.PostAsJsonAsync("api/v1/BrokerageUserManagement/HasOtherKeyContacts", request);
        // The body is read without checking this second call's status code.
        var hasOtherContacts = await hasOtherContactsResponse.Content.ReadFromJsonAsync<ResultModel<bool>>();

        // A null or failed lookup counts the same as "no other key contacts", so the checkbox is
        // forced on and locked. Otherwise a lock from an earlier opening is lifted.
        _lastKeyContact = false;
        _keyContactTooltipText = "";
        if (hasOtherContacts?.Data != true)
        {
            _model.IsKeyContact = true;
            _lastKeyContact = true;
            _keyContactTooltipText = "Unable to remove the only active Key Contact";
        }
    }

    private string? TelephoneValidation(string telephoneString)
    {
        // A null input becomes an empty string before the cast to TelephoneNumber; a null result
        // or IsValid false both give the error message.
        if (((TelephoneNumber)(telephoneString ?? ""))?.IsValid ?? false)
        {
            return "";
        }
        return "Invalid Telephone Number";

    }

    private async Task SubmitEditBroker()
    {
        _saving = true;

        // _saving stays true while validation and the post are awaited.
        await _form!.Validate();

        if (_form.IsValid)
        {
            var request = new UpdateBrokerageUserRequest
            {
                Name = _model.Name,
                TelephoneNumber = telephoneNumber,
                DomainId = DomainId,
                SystemUserKey = _model.SystemUserKey ?? Guid.Empty,
                IsKeyContact = _model.IsKeyContact
            };

            var response = await _http.PostAsJsonAsync("api/v1/brokerageusermanagement/updatebrokerageuser", request);
            var responseContent = await response.Content.ReadFromJsonOrNullAsync<ResultModel<UpdateBrokerageUserResponse>>();

            if (response.IsSuccessStatusCode && responseContent?.IsSuccess == true)
            {
                _hasErrors = false;
                // The drawer is open during a save, so this toggle closes it, resetting the form
                // and raising OnStateChange before the success message appears.
                await ToggleDrawer();
                SnackBar.Add("Broker User has been updated.", Severity.Success);
                StateHasChanged();
            }
            else
            {
                _hasErrors = true;
                // Only the first server error is shown; with no errors or no readable body, the
                // fallback text is used.
                _errorMessage = responseContent?.Errors?.FirstOrDefault() ??
                                "There was a problem updating the Broker User.";
                _saving = false;
                return;
            }
        }

        // Reached when the form is invalid or after a successful save.
        _saving = false;
    }

    private async Task Reset()
    {
        _saving = false;
        _hasErrors = false;

        // Relies on _form being non-null; it starts as a new MudForm but has a public setter.
        await _form!.ResetAsync();
    }
}
