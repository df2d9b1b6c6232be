/*
 * Drawer component that collects a new brokerage's name, address, email and telephone and posts it
 * to the backend through the named "AdminPortalBFF" HttpClient. The field validators return an
 * empty string when input is valid and an error text otherwise. ToggleDrawer resets the form and
 * flips the open flag, and it notifies the parent through OnStateChange only when the drawer
 * closes. A successful submit closes the drawer and shows a snackbar, while a failure keeps it
 * open with the first server error.
 */
using System.Net.Http.Json;
using DorsaBex.Contracts.Common;
using Calrobex.DomainTypes;
using DorsaBex.Contracts.Features.Brokerage.CreateBrokerage.V1;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using MudBlazor;
namespace DorsaBex.UI.Components.BrokerageManagement;

[Authorize]
public partial class DrawerAddBrokerage
{
    [Inject] public ISnackbar SnackBar { get; set; }
    [Parameter] public Anchor AnchorDrawer { get; set; }
    [Parameter] public EventCallback OnStateChange { get; set; }
    /// <summary>
    /// Reset runs before the flip, so both opening and closing start from a cleared form with
    /// _saving and _hasErrors false.
    /// </summary>
    private async Task ToggleDrawer()
    {
        await Reset();
        _openDrawer = !_openDrawer;

        if (!_openDrawer)
        {
            await OnStateChange.InvokeAsync();
        }

        StateHasChanged();
    }

    private CreateBrokerageRequest _model = new CreateBrokerageRequest()
    {
        Address = new Address()
        {
            AddressLine1 = "",
            Postcode = new Postcode() { PostcodeValue = "" },
            PostTown = string.Empty,
        },
        Name = string.Empty,
        EmailAddress = (EmailAddress)string.Empty,
        TelephoneNumber = (TelephoneNumber)string.Empty,

    };
    public string emailAddress = string.Empty;
    public string telephoneNumber = string.Empty;

    /// <summary>
    /// Null input is replaced with an empty string before conversion, and a null converted email
    /// counts as invalid.
    /// </summary>
    private string EmailValidation(string emailString)
    {
        EmailAddress email = emailString ?? "";
        if (email?.IsValid != true)
            return "Invalid Email";

        return "";
    }

    private string PostcodeValidation(string postcodeString)
    {
        var postcode = new Postcode() { PostcodeValue = postcodeString ?? "" };
        if (postcode.Validate() == false)
            return "Invalid Postcode";

        return "";
    }

    private string TelephoneValidation(string telephoneString)
    {
        TelephoneNumber telephone = telephoneString ?? "";
        if (telephone?.IsValid != true)
            return "Invalid Telephone Number";

        return "";
    }    
    private async Task SubmitAddBrokerage()
    {
        _saving = true;
        await _form.Validate();
        if (_form.IsValid)
        {
            // Email and telephone are taken from the separate public string fields rather than
            // from _model, whose values for them are only initial placeholders.
            var orgRequest = new CreateBrokerageRequest()
            {
                Address = _model.Address,
                EmailAddress = (EmailAddress)emailAddress,
                Name = _model.Name,
                TelephoneNumber = (TelephoneNumber)telephoneNumber
            };

            using var httpClient = httpClientFactory.CreateClient("AdminPortalBFF");
            var response = await httpClient.PostAsJsonAsync<CreateBrokerageRequest>("api/v1/brokeragemanagement/createbrokerage", orgRequest);
            // The body is read even for non-success status codes, so server-supplied errors in
            // ResultModel can be shown.
            var result = await response.Content.ReadFromJsonAsync<ResultModel<string>>();
            if (response.IsSuccessStatusCode && result?.IsSuccess == true)
            {
                _hasErrors = false;
                await ToggleDrawer();
                SnackBar.Add("Brokerage has been added.", Severity.Success);
                StateHasChanged();
            }
            else
            {
                _hasErrors = true;
                _errorMessage = result?.Errors?.FirstOrDefault() ?? "There was a problem adding the brokerage.";
                // The early return skips the final reset below, so _saving is cleared here to
                // re-enable the form.
                _saving = false;
                return;
            }
        }
        // Also reached when validation fails, clearing the flag set before Validate.
        _saving = false;
    }

    public MudForm _form { get; set; } = new MudForm();

    private async Task Reset()
    {
        _saving = false;
        _hasErrors = false;
        await _form.ResetAsync();
    }

    [Inject]
    private IHttpClientFactory httpClientFactory { get; set; }

    bool _openDrawer;
    bool _saving;
    bool _hasErrors;

    string _errorMessage = string.Empty;
}
