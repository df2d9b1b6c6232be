/*
 * Drawer component that, when opened, fetches one brokerage by DomainId through the
 * "AdminPortalBFF" HTTP client and lets the user edit its name, address, email and telephone, then
 * PATCHes the edits back. The form edits _model, except email and telephone, which live in
 * separate string fields, and backup copies keep the last loaded or saved values.
 * OnInitializedAsync must create the client before ToggleDrawer or SubmitEditBrokerage use it.
 * Each validator builds a domain type from the input and returns an error message, or an empty
 * string when the value is valid.
 */
using DorsaBex.Contracts.Common;
using DorsaBex.Contracts.Features.Brokerage.GetBrokerage.V1;
using DorsaBex.Contracts.Features.Brokerage.UpdateBrokerage.V1;
using Calrobex.DomainTypes;
using Calrobex.UI.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Net.Http.Json;
using System.Text.Json;
using DorsaBex.UI.Helpers;

namespace DorsaBex.UI.Components.BrokerageManagement;

[Authorize]
public partial class DrawerEditBrokerage : ComponentBase
{
    /// <summary>
    /// Placeholder values stay on screen until PopulateForm succeeds, and remain if the fetch
    /// fails.
    /// </summary>
    private GetBrokerageResponse _model = new()
    {
        DomainId = default,
        Name = "Loading",
        EmailAddress = "loading@loading.com",
        IsActive = false,
        Address = new Address
        {
            AddressLine1 = "loading",
            Postcode = new Postcode
            {
                PostcodeValue = "loading"
            },
            PostTown = "loading"
        },
        TelephoneNumber = "loading"
    };

    /// <summary>
    /// The submitted email and telephone come from these strings, not from _model, and are restored
    /// from the backup strings after a failed save.
    /// </summary>
    private string emailAddress = "loading";

    private string telephoneNumber = "loading";

    /// <summary>
    /// Assigned only by a successful PopulateForm.
    /// </summary>
    private GetBrokerageResponse _backupModel;

    private string backupEmailAddress = "";

    private string backupTelephoneNumber = "";

    [Inject]
    public IHttpClientFactory HttpClientFactory { get; set; }

    [Inject]
    public ISnackbar SnackBar { get; set; }

    [Parameter]
    public Anchor AnchorDrawer { get; set; }

    [Parameter]
    public required Guid DomainId { get; set; }

    [Parameter]
    public EventCallback OnStateChange { get; set; }

    private HttpClient _http { get; set; }

    private bool _openDrawer;

    private bool _saving;

    private bool _hasErrors;

    private MudForm _form { get; set; } = new();

    private string _errorMessage = "";

    protected override async Task OnInitializedAsync()
    {
        // Later calls to _http depend on this client having been created here first.
        _http = HttpClientFactory.CreateClient("AdminPortalBFF");
    }

    private async Task ToggleDrawer()
    {
        // Runs on both opening and closing, so error state and form state from an earlier session
        // never carry over.
        await Reset();
        _openDrawer = !_openDrawer;

        // Every opening fetches fresh data. Closing notifies the parent through OnStateChange.
        if (_openDrawer)
        {
            await PopulateForm();
        }
        else
        {
            await OnStateChange.InvokeAsync();
        }

        StateHasChanged();
    }

    private async Task PopulateForm()
    {
        HttpResponseMessage response = await _http.GetAsync($"api/v1/BrokerageManagement/GetBrokerage/{DomainId}");

        // A non-success status is treated like a missing body, so the content is read only on
        // success.
        ResultModel<GetBrokerageResponse>? brokerageResult = response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<ResultModel<GetBrokerageResponse>>() : null;

        if (brokerageResult is null || !brokerageResult.IsSuccess)
        {
            SnackBar.Add("Unable to fetch brokerage, edit unavailable.", Severity.Error);
        }
        else
        {
            // Address is the same object as in the response data, so form edits change it
            // directly.
            _model = new GetBrokerageResponse()
            {
                DomainId = brokerageResult.Data.DomainId,
                Name = brokerageResult.Data.Name,
                IsActive = brokerageResult.Data.IsActive,
                Address = brokerageResult.Data.Address,
                EmailAddress = brokerageResult.Data.EmailAddress,
                TelephoneNumber = brokerageResult.Data.TelephoneNumber
            };
            emailAddress = _model.EmailAddress;
            telephoneNumber = _model.TelephoneNumber;

            // Scalars are copied by value, but the address needs a JSON round trip to get a
            // separate object.
            _backupModel = new GetBrokerageResponse()
            {
                DomainId = _model.DomainId,
                Name = _model.Name,
                IsActive = _model.IsActive,
                // A copy, so that editing the form's address leaves the backup as loaded.
                Address = JsonSerializer.Deserialize<Address>(JsonSerializer.Serialize(_model.Address))!,
                EmailAddress = _model.EmailAddress,
                TelephoneNumber = _model.TelephoneNumber
            };

            backupEmailAddress = brokerageResult.Data.EmailAddress;
            backupTelephoneNumber = brokerageResult.Data.TelephoneNumber;
        }
    }

    private string EmailValidation(string emailString)
    {
        // The string is converted implicitly to the EmailAddress domain type. Null input becomes
        // an empty string and is judged by the domain type's IsValid.
        EmailAddress email = emailString ?? "";

        // A null conversion result counts as invalid.
        if (!(email?.IsValid ?? false))
        {
            return "Invalid Email";
        }

        return "";
    }

    private string PostcodeValidation(string postcodeString)
    {
        // Null input becomes an empty postcode before Validate runs.
        Postcode postcode = new() { PostcodeValue = postcodeString ?? "" };

        if (!postcode.Validate())
        {
            return "Invalid Postcode";
        }

        return "";
    }

    private string TelephoneValidation(string telephoneString)
    {
        // Same pattern as email: implicit conversion, then IsValid, with null counted as invalid.
        TelephoneNumber telephone = telephoneString ?? "";

        if (!(telephone?.IsValid ?? false))
        {
            return "Invalid Telephone Number";
        }

        return "";
    }

    private async Task SubmitEditBrokerage()
    {
        _saving = true;
        // IsValid is read only after Validate has run all field validators.
        await _form.Validate();

        if (_form.IsValid)
        {
            var updateBrokerageRequest = new UpdateBrokerageRequest()
            {
                Address = _model.Address,
                EmailAddress = emailAddress, //update brokerage request holds the email address in a domain type//
                Name = _model.Name,
                TelephoneNumber = telephoneNumber //update brokerage request holds the telephone number in a domain type//
            };


            HttpResponseMessage response = await _http.PatchAsJsonAsync($"api/v1/brokeragemanagement/updatebrokerage/{DomainId}", updateBrokerageRequest);

            // The body is read whatever the status, so a failed response can still supply its
            // error messages.
            ResultModel<UpdateBrokerageResponse>? updateResult = await response.Content.ReadFromJsonOrNullAsync<ResultModel<UpdateBrokerageResponse>>();

            if (response.IsSuccessStatusCode)
            {

                if (updateResult.IsSuccess)
                {
                    // The backup now holds the saved values, so a later failed save restores
                    // these. Address is shared by reference here.
                    _backupModel.Address = _model.Address;
                    backupEmailAddress = emailAddress;
                    _backupModel.Name = _model.Name;
                    backupTelephoneNumber = telephoneNumber;
                }
                else
                {
                    // A rejected update keeps the user's edits, shows the first error or a default
                    // message, and returns so the drawer stays open.
                    _hasErrors = true;
                    _errorMessage = updateResult?.Errors?.FirstOrDefault() ?? "There was a problem editing the brokerage.";
                    _saving = false;
                    return;
                }

                // The drawer is open at this point, so ToggleDrawer closes it, resets the form and
                // notifies the parent.
                await ToggleDrawer();
                SnackBar.Add("Brokerage has been edited.", Severity.Success);
            }
            else
            {
                // On a failed status the edits are replaced with the last saved values, and the
                // reason is shown.
                _hasErrors = true;
                _errorMessage = updateResult?.Errors?.FirstOrDefault() ?? "There was a problem editing the brokerage.";
                // The restore makes a fresh copy so further edits cannot change the backup
                // address.
                _model.Address = JsonSerializer.Deserialize<Address>(JsonSerializer.Serialize(_backupModel.Address))!;
                emailAddress = backupEmailAddress;
                _model.Name = _backupModel.Name;
                telephoneNumber = backupTelephoneNumber;
            }
            StateHasChanged();
        }

        // Also reached when the form is invalid, so the saving flag clears without any request
        // being sent.
        _saving = false;
    }

    private async Task Reset()
    {
        _saving = false;
        _hasErrors = false;
        _errorMessage = "";
        // Clears the MudForm's field state and validation messages.
        await _form.ResetAsync();
    }
}
