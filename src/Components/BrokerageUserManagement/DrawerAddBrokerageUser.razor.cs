/*
 * Adds a user to the brokerage identified by DomainId from a drawer form. Opening the drawer
 * resets the form and asks the backend whether the brokerage already has key contacts; if it has
 * none, the new user is preset as a key contact. Submitting validates the form, then posts a
 * create request built from the model's name and key-contact flag plus the separate email and
 * telephone fields. On success the drawer closes and a snackbar appears; otherwise the first
 * server error is shown. Closing the drawer through the toggle notifies the parent via
 * OnStateChange.
 */
using DorsaBex.Contracts.Common;
using DorsaBex.Contracts.Features.Brokers.CreateBrokerageUser.V1;
using DorsaBex.Contracts.Features.Brokers.HasOtherKeyContacts.V1;
using Calrobex.DomainTypes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System.Net.Http.Json;

namespace DorsaBex.UI.Components.BrokerageUserManagement;

[Authorize]
public partial class DrawerAddBrokerageUser : ComponentBase
{
    [Inject] public IHttpClientFactory HttpClientFactory { get; set; } = null!;
    [Inject] public ISnackbar SnackBar { get; set; } = null!;

    [Parameter] public Anchor AnchorDrawer { get; set; }
    [Parameter] public EventCallback OnStateChange { get; set; }
    [Parameter] public Guid DomainId { get; set; }
    private HttpClient _http { get; set; } = null!;

    private bool _openDrawer;
    private bool _saving;
    private bool _hasErrors;

    private CreateBrokerageUserRequest _model = new()
    {

        Name = new Name { GivenName = string.Empty, Surname = string.Empty },
        EmailAddress = string.Empty,
        TelephoneNumber = string.Empty,
    };
    /// <summary>
    /// These two fields, not _model.EmailAddress or _model.TelephoneNumber, are what
    /// SubmitAddBroker sends.
    /// </summary>
    public string emailAddress = string.Empty;
    public string telephoneNumber = string.Empty;

    public MudForm _form { get; set; } = new MudForm();

    string _errorMessage = string.Empty;
    string _keyContactTooltipText = "";

    // Used for determining whether the Key Contact checkbox should be checked or not
    // Also used for determining whether the key contact checkbox should be disabled or not
    bool _firstBrokerageUser;

    protected override async Task OnInitializedAsync()
    {
        // Both backend calls go through this named client, so it must be created before the drawer
        // can open.
        _http = HttpClientFactory.CreateClient("AdminPortalBFF");
    }

    async Task ToggleDrawer()
    {
        // Reset runs on opening and on closing, so a reopened drawer never shows stale errors, a
        // stuck saving flag or old form state.
        await Reset();
        _openDrawer = !_openDrawer;

        if (_openDrawer)
            await FirstBrokerageUserChecks();
        else
            await OnStateChange.InvokeAsync();

        StateHasChanged();
    }

    string EmailValidation(string emailString)
    {
        // A null input is treated as an empty string; a null conversion result counts as invalid,
        // and the empty return string signals a valid value.
        if (!(((Calrobex.DomainTypes.EmailAddress)(emailString ?? ""))?.IsValid ?? false))
        {
            return "Invalid Email";
        }

        return "";
    }

    string TelephoneValidation(string telephoneString)
    {
        if (!(((Calrobex.DomainTypes.TelephoneNumber)(telephoneString ?? ""))?.IsValid ?? false))
            return "Invalid Telephone Number";

        return "";
    }

    async Task FirstBrokerageUserChecks()
    {
        HasOtherKeyContactsRequest request = new HasOtherKeyContactsRequest
        {
            BrokerageDomainId = DomainId,
        };

        var response = await _http.PostAsJsonAsync("api/v1/BrokerageUserManagement/HasOtherKeyContacts", request);
        var resultModel = await response.Content.ReadFromJsonAsync<ResultModel<bool>>();

        // If there are no other brokerage users
        _firstBrokerageUser = !resultModel.Data;

        if (_firstBrokerageUser)
        {
            _model.IsKeyContact = true;
            _keyContactTooltipText = "First Broker must be a Key Contact";
        }
        else
        {
            _model.IsKeyContact = false;
            _keyContactTooltipText = "";
        }

        StateHasChanged();
    }

    async Task SubmitAddBroker()
    {
        _saving = true;
        await _form.Validate();

        if (_form.IsValid)
        {
            CreateBrokerageUserRequest request = new CreateBrokerageUserRequest
            {
                EmailAddress = emailAddress,
                Name = _model.Name,
                TelephoneNumber = telephoneNumber,
                BrokerageDomainId = DomainId,
                IsKeyContact = _model.IsKeyContact
            };

            var response = await _http.PostAsJsonAsync("api/v1/brokerageusermanagement/createbrokerageuser", request);
            var resultModel = await response.Content.ReadFromJsonAsync<ResultModel<string>>();

            // Both the HTTP status and the result's own IsSuccess flag must be true for the add to
            // count as done.
            if (response?.IsSuccessStatusCode == true && resultModel?.IsSuccess == true)
            {
                _hasErrors = false;
                // The drawer is open at this point, so the toggle closes it, resets the form and
                // notifies the parent.
                await ToggleDrawer();
                SnackBar.Add("Broker has been added.", Severity.Success);
                StateHasChanged();
                _saving = false;
            }
            else
            {
                _hasErrors = true;
                // With no server error text, a generic message is shown instead.
                _errorMessage = resultModel?.Errors?.FirstOrDefault() ?? "There was a problem adding the broker.";
                _saving = false;
            }
        }
        else
            _saving = false;
    }

    async Task Reset()
    {
        _saving = false;
        _hasErrors = false;

        await _form.ResetAsync();
    }
}
