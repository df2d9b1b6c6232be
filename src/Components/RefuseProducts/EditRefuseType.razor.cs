/*
 * Renders an edit form for a refuse type inside an error boundary, building the render tree by
 * hand instead of from markup. On initialization it creates a named HttpClient and, when a context
 * item is supplied, copies that item and the logged-in user's key and name into an update request
 * model. The form fields write back into that model through ValueChanged callbacks. Save sends the
 * model as a PATCH, reports the outcome in a snackbar, asks the parent to reload on success and
 * closes the cascaded drawer. Cancel resets the model, triggers the reload and closes the drawer.
 */
using DorsaBex.Contracts.Features.RefuseProductManagement.GetRefuseTypeOptions.V1;
using DorsaBex.Contracts.Features.RefuseProductManagement.IndexRefuseTypes.V1;
using DorsaBex.Contracts.Features.RefuseProductManagement.UpdateRefuseTypes.V1;
using DorsaBex.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using System.Net.Http.Json;

namespace DorsaBex.UI.Components.RefuseProducts;

[Authorize]
public class EditRefuseType : ComponentBase
{
    [Inject]
    public IHttpClientFactory? HttpClientFactory { get; set; }
    /// <summary>
    /// Stays null until OnInitializedAsync creates it, so Save relies on initialization having run
    /// first.
    /// </summary>
    private HttpClient? _http { get; set; }

    [Inject] private ISnackbar SnackbarService { get; set; } = default!;
    [Inject] public IUserHelperService UserHelperService { get; set; } = default!;

    /// <summary>
    /// Supplies the options for the icon select; an empty list renders the select with no items to
    /// choose.
    /// </summary>
    [Parameter] public IList<CategoryIconListItem> Icons { get; set; } = new List<CategoryIconListItem>();
    [Parameter] public IList<EuropeanWasteCatalogueCodeListItem> Codes { get; set; } = new List<EuropeanWasteCatalogueCodeListItem>();

    /// <summary>
    /// The item being edited. It is read only in populateModel during OnInitializedAsync, which
    /// runs once per component instance, so a later change to this parameter does not refresh the
    /// model.
    /// </summary>
    [Parameter, EditorRequired]
    public required RefuseTypeListItem context { get; set; }

    [Parameter] public EventCallback OnReloadTable { get; set; }

    /// <summary>
    /// When no drawer is cascaded, Save and Cancel skip the step that closes it.
    /// </summary>
    [CascadingParameter] protected MudDrawer? _drawer { get; set; }

    /// <summary>
    /// Replaced by the reference capture in RenderEditor once the form renders.
    /// </summary>
    private MudForm _form { get; set; } = new MudForm();
    /// <summary>
    /// Starts with a fresh DomainId and empty strings so the form has non-null values to bind
    /// before populateModel runs, or when no context is supplied.
    /// </summary>
    public RefuseTypeUpdateRequest _model { get; set; } = new RefuseTypeUpdateRequest()
    {
        DomainId = Guid.NewGuid(),
        ProductTitle = "",
        ProductDescription = "",
        CategoryIcon = new CategoryIconListItem()
        {
            DomainId = Guid.Empty,
            IconName = "",
        },
        EuropeanWasteCatalogueCode = new EuropeanWasteCatalogueCodeListItem()
        {
            DomainId = Guid.Empty,
            EWCCode = ""
        },
        SystemUserName = "",
        SystemUserKey = Guid.Empty
    };

    /// <summary>
    /// Filled in populateModel and copied into the request, so the update carries the current
    /// user's identity.
    /// </summary>
    private Guid _loggedInSystemUserKey = Guid.Empty;
    private string _loggedInSystemUserName = "";

    private bool _isSaveButtonDisabled = false;
    /// <summary>
    /// Switches the Save button's content between a spinner with "Saving" and plain "Save".
    /// </summary>
    private bool _saving = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ErrorBoundary>(0);
        // Any exception thrown while rendering the editor replaces it with this fixed message. The
        // exception itself is not shown.
        builder.AddComponentParameter(1, "ErrorContent", (RenderFragment<Exception>)(_ => error => error.AddMarkupContent(0, "An error occurred.")));
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)RenderEditor);
        builder.CloseComponent();
    }

    private void RenderEditor(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudText>(0);
        builder.AddComponentParameter(1, "Typo", Typo.h1);
        // ProductTitle has no editable field, so the heading keeps the title that was loaded.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(title => title.AddContent(0, _model.ProductTitle)));
        builder.CloseComponent();

        builder.OpenComponent<MudForm>(3);
        builder.AddComponentParameter(4, "Model", _model);
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)RenderFormFields);
        // Keeps _form pointing at the rendered MudForm instance rather than at the object created
        // by the field initializer.
        builder.AddComponentReferenceCapture(6, form => _form = (MudForm)form);
        builder.CloseComponent();
    }

    private void RenderFormFields(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudTextField<string>>(0);
        builder.AddComponentParameter(1, "id", "txtEditRefuseTypeText");
        builder.AddComponentParameter(2, "Required", true);
        builder.AddComponentParameter(3, "Label", "Description");
        builder.AddComponentParameter(4, "Immediate", true);
        builder.AddComponentParameter(5, "Clearable", true);
        builder.AddComponentParameter(6, "MaxLength", 255);
        builder.AddComponentParameter(7, "AutoGrow", true);
        builder.AddComponentParameter(8, "Lines", 2);
        builder.AddComponentParameter(9, "FullWidth", true);
        builder.AddComponentParameter(10, "Key", _model.DomainId);
        builder.AddComponentParameter(11, "Value", _model.ProductDescription);
        // With Immediate set, the description is written into the model as the user types rather
        // than on blur.
        builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.ProductDescription = value));
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<EuropeanWasteCatalogueCodeListItem>>(13);
        builder.AddComponentParameter(14, "Label", "Product code");
        // The selected value is the instance held by the model, which populateModel builds anew
        // rather than taking it from Codes.
        builder.AddComponentParameter(15, "Value", _model.EuropeanWasteCatalogueCode);
        builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<EuropeanWasteCatalogueCodeListItem>(this, value => _model.EuropeanWasteCatalogueCode = value));
        builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(options =>
        {
            foreach (var productCode in Codes)
            {
                options.OpenComponent<MudSelectItem<EuropeanWasteCatalogueCodeListItem>>(0);
                options.AddComponentParameter(1, "id", $"optProductRole-{productCode.DomainId}");
                options.AddComponentParameter(2, "Value", productCode);
                options.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, productCode.EWCCode)));
                options.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudSelect<CategoryIconListItem>>(18);
        builder.AddComponentParameter(19, "Label", "Icon");
        builder.AddComponentParameter(20, "Value", _model.CategoryIcon);
        builder.AddComponentParameter(21, "ValueChanged", EventCallback.Factory.Create<CategoryIconListItem>(this, value => _model.CategoryIcon = value));
        builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(options =>
        {
            foreach (var icon in Icons)
            {
                options.OpenComponent<MudSelectItem<CategoryIconListItem>>(0);
                // Icon options use the same id prefix as the code options, so the two sets of ids
                // differ only by DomainId.
                options.AddComponentParameter(1, "id", $"optProductRole-{icon.DomainId}");
                options.AddComponentParameter(2, "Value", icon);
                options.AddComponentParameter(3, "ChildContent", (RenderFragment)(text => text.AddContent(0, icon.IconName)));
                options.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "d-flex justify-end flex-grow-1 gap-4 mt-2");

        builder.OpenComponent<MudButton>(25);
        builder.AddComponentParameter(26, "id", "btnEditRefuseTypeSubmit");
        builder.AddComponentParameter(27, "Variant", Variant.Filled);
        builder.AddComponentParameter(28, "Color", Color.Primary);
        builder.AddComponentParameter(29, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Save));
        builder.AddComponentParameter(30, "ChildContent", (RenderFragment)(content =>
        {
            // Blazor re-renders the component when the Save handler first yields at its HTTP
            // await, so the spinner is visible while the request is pending. It re-renders again
            // when the handler completes, after _saving is cleared.
            if (_saving)
            {
                content.OpenComponent<MudProgressCircular>(0);
                content.AddComponentParameter(1, "Class", "ms-n1");
                content.AddComponentParameter(2, "Size", Size.Small);
                content.AddComponentParameter(3, "Indeterminate", true);
                content.CloseComponent();

                content.OpenComponent<MudText>(4);
                content.AddComponentParameter(5, "Class", "ms-2");
                content.AddComponentParameter(6, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Saving")));
                content.CloseComponent();
            }
            else
            {
                content.OpenComponent<MudText>(7);
                content.AddComponentParameter(8, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Save")));
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudButton>(31);
        builder.AddComponentParameter(32, "id", "btnEditRefuseTypeCancel");
        builder.AddComponentParameter(33, "Variant", Variant.Outlined);
        builder.AddComponentParameter(34, "Color", Color.Error);
        builder.AddComponentParameter(35, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        builder.AddComponentParameter(36, "Disabled", _isSaveButtonDisabled);
        builder.AddComponentParameter(37, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(0);
            content.AddComponentParameter(1, "ChildContent", (RenderFragment)(text => text.AddContent(0, "Cancel")));
            content.CloseComponent();
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    public async Task Reset()
    {
        // Builds a default model with a new random DomainId and empty user fields. Nothing in this
        // method is awaited, so it completes synchronously.
        _model = new RefuseTypeUpdateRequest()
        {
            DomainId = Guid.NewGuid(),
            ProductTitle = "",
            ProductDescription = "",
            CategoryIcon = new CategoryIconListItem()
            {
                DomainId = Guid.Empty,
                IconName = "",
            },
            EuropeanWasteCatalogueCode = new EuropeanWasteCatalogueCodeListItem()
            {
                DomainId = Guid.Empty,
                EWCCode = ""
            },            
            SystemUserName = "",
            SystemUserKey = Guid.Empty
        };
    }

    public async Task Cancel()
    {
        // The model is reset before the parent reloads and the drawer closes, so reopening this
        // instance starts from the default values.
        await Reset();

        await OnReloadTable.InvokeAsync();

        if (_drawer is not null)
        {
            // Raising OpenChanged with false tells whoever binds the drawer's open state to close
            // it.
            await _drawer.OpenChanged.InvokeAsync(false);
        }
    }

    public async Task Save()
    {
        _saving = true;

        // call the endpoint

        var response = await _http!.PatchAsJsonAsync("/api/v1/refuseproductmanagement/updaterefusetype", _model);

        // Any 2xx status counts as success. Every other status takes the error branch. The drawer
        // is closed in both cases.
        if (response.IsSuccessStatusCode)
        {
            // update successful
            SnackbarService.Add("Refuse type updated.", Severity.Success);
            // Only a successful update asks the parent to reload its table.
            await OnReloadTable.InvokeAsync();
        }
        else
        {
            // update failed
            SnackbarService.Add("An error occurred saving the refuse type.", Severity.Error);
        }

        // Cleared before the drawer closes, so the button reads "Save" again if the component
        // stays on screen.
        _saving = false;

        if (_drawer is not null)
        {
            await _drawer.OpenChanged.InvokeAsync(false);
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Creates the client registered under this name. Its base address must be configured for
        // the relative URL used in Save to work.
        _http = HttpClientFactory!.CreateClient("AdminPortalBFF");

        // Without a context the default model from the field initializer is kept and no user
        // lookup happens.
        if (context != null)
        {
            await populateModel();
        }
    }

    private async Task populateModel()
    {
        // Both lookups finish before the model is built, so the request always carries the user
        // values fetched here.
        _loggedInSystemUserKey = await UserHelperService.GetLoggedInUserSystemKey();
        _loggedInSystemUserName = await UserHelperService.GetLoggedInUserName();

        // Missing icon or code ids become Guid.Empty. The names are passed through with
        // null-forgiving, so a null name in the context remains null in the request.
        _model = new RefuseTypeUpdateRequest
        {
            DomainId = context.DomainId,
            ProductTitle = context.ProductTitle,
            ProductDescription = context.ProductDescription,
            CategoryIcon = new CategoryIconListItem
            {
                DomainId = context.CategoryIconDomainId ?? Guid.Empty,
                IconName = context.CategoryIconName!,
            },
            EuropeanWasteCatalogueCode = new EuropeanWasteCatalogueCodeListItem()
            {
                DomainId = context.EuropeanWasteCatalogueCodeDomainId ?? Guid.Empty,
                EWCCode = context.EuropeanWasteCatalogueCodeEWCCode!
            },
            SystemUserKey = _loggedInSystemUserKey,
            SystemUserName = _loggedInSystemUserName,
        };        
    }

    /// <summary>
    /// Only forwards to the base implementation, so parameters are assigned and the normal
    /// lifecycle runs unchanged.
    /// </summary>
    public async override Task SetParametersAsync(ParameterView parameters)
    {
        await base.SetParametersAsync(parameters);        
    }
}
