/*
 * Backs a drawer that collects Excel rate-card files and posts them to the admin back end.
 * File-picker changes go through OnInputFileChangedEvent into HandleInputFileChanged, which resets
 * the form and keeps only .xlsx and .xls files. Upload sends the kept files, with the signed-in
 * user's key and name, as one multipart request, then sets the flags and message fragments that
 * the markup reads. Clear resets both the form and the result state, while ClearForm resets only
 * the file lists, the picker and the drag styling, so results can stay on screen after the files
 * are dropped.
 */
using DorsaBex.Contracts.Features.RefuseProductManagement.UploadRateCard.V1;
using DorsaBex.UI.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using MudBlazor;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using static MudBlazor.Icons;

namespace DorsaBex.UI.Components.RefuseProducts;

[Authorize]
public partial class DrawerUploadRateCard
{
    /// <summary>
    /// Holds the drop zone's CSS classes: SetDragClass adds a primary border while a file is
    /// dragged over it, and ClearDragClass puts back the default.
    /// </summary>
    private string _dragClass = DefaultDragClass;
    private string _genericErrorMessage = string.Empty;

    /// <summary>
    /// Every accepted name goes into _fileNames, but _selectedFiles skips a file whose name and
    /// size match one already held, so two identical picks give two names and one upload.
    /// </summary>
    private readonly List<string> _fileNames = new();
    private List<IBrowserFile> _selectedFiles = [];

    private const string DefaultDragClass =
        "relative rounded-lg border-2 border-dashed pa-4 mt-4 mud-width-full mud-height-full z-10";

    [Inject]
    public ISnackbar SnackBar { get; set; }

    [Parameter]
    public EventCallback OnStateChange { get; set; }

    [Parameter]
    public Anchor AnchorDrawer { get; set; }

    public MudFileUpload<IReadOnlyList<IBrowserFile>> FileUpload { get; set; }

    private bool _openFileUpload = false;
    private bool _submitting = false;
    private bool _hasGenericError = false;
    private bool _hasSuccessful = false;
    private bool _hasUnsuccessful = false;
    private RenderFragment? _successfulMessage { get; set; }
    private RenderFragment? _unsuccessfulMessage { get; set; }

    /// <summary>
    /// Each change replaces the earlier selection because ClearForm runs first, and a file with any
    /// other extension is dropped without a message.
    /// </summary>
    public async void HandleInputFileChanged(IReadOnlyList<IBrowserFile> files)
    {
        ClearForm();

        foreach (var file in files)
        {
            // The extension check ignores case, so a file ending in ".XLSX" is taken like ".xlsx".
            if (file.Name.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) || file.Name.EndsWith(".xls", StringComparison.OrdinalIgnoreCase))
            {
                _fileNames.Add(file.Name);
                if (!_selectedFiles.Any(f => f.Name == file.Name && f.Size == file.Size))
                {
                    _selectedFiles.Add(file);
                }
            }
        }

        // InvokeAsync runs the re-render through the component's dispatcher, because this method
        // is started from the input event and is not awaited there.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Resets earlier results and errors before the drawer opens at the chosen anchor.
    /// </summary>
    private void OpenFileUpload(Anchor anchor)
    {
        Clear();
        _openFileUpload = true;
        AnchorDrawer = anchor;
    }

    private void Clear()
    {
        ClearForm();
        _hasGenericError = false;
        _hasSuccessful = false;
        _hasUnsuccessful = false;
        _successfulMessage = null;
        _unsuccessfulMessage = null;
        _submitting = false;
    }

    private void ClearForm()
    {
        _fileNames.Clear();
        _selectedFiles.Clear();
        // ClearAsync is started but not awaited, so the picker resets in the background while this
        // method returns at once.
        _ = FileUpload?.ClearAsync();
        ClearDragClass();
    }

    private void OnInputFileChangedEvent(InputFileChangeEventArgs e)
    {
        // GetMultipleFiles throws if more than 10 files are picked, so no handler runs for such a
        // selection.
        var files = e.GetMultipleFiles(10);
        HandleInputFileChanged(files);
    }

    /// <summary>
    /// Every kept file goes under the repeated field name "rateCards[]", next to the text fields
    /// systemUserKey and userName. A response with a non-success status leaves the flags as they
    /// were and only ends the submitting state.
    /// </summary>
    private async Task Upload()
    {
        _submitting = true;
        var client = httpClientFactory.CreateClient("AdminPortalBFF");

        try
        {
            var systemUserKey = (await UserHelperService.GetLoggedInUserSystemKey()).ToString();
            var userName = await UserHelperService.GetLoggedInUserName();

            using var formData = new MultipartFormDataContent();

            foreach (var file in _selectedFiles)
            {
                // OpenReadStream throws if a file is larger than 512,000 bytes (500 KiB), so a
                // larger spreadsheet fails the whole upload and its reason is shown.
                var content = new StreamContent(file.OpenReadStream(512000));
                content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
                formData.Add(content, "rateCards[]", file.Name);
            }

            formData.Add(new StringContent(systemUserKey), "systemUserKey");
            formData.Add(new StringContent(userName), "userName");

            var response = await client.PostAsync("/api/v1/refuseproductmanagement/uploadratecard", formData);

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<UploadRateCardResponse>();
                if (result.IsSuccess)
                {
                    _hasGenericError = false;
                    // The drawer closes only when no file failed and at least one succeeded. For
                    // example, 3 successful and 0 unsuccessful closes it with a snackbar, while 2
                    // and 1 keeps it open and shows both lists.
                    if (result.Data.Successful.TotalMatches > 0 && result.Data.Unsuccessful.TotalMatches == 0)
                    {
                        Clear();
                        _openFileUpload = false;
                        SnackBar.Add("Files uploaded successfully", Severity.Success);
                    }
                    else
                    {
                        if (result.Data.Successful.TotalMatches > 0)
                        {
                            _hasSuccessful = true;
                            _successfulMessage = BuildUploadMessageContent(result.Data.Successful.ReturnedItems);
                        }

                        if (result.Data.Unsuccessful.TotalMatches > 0)
                        {
                            // The file list is cleared after any failure so that the user picks
                            // again, while the list of successes stays visible.
                            ClearForm();
                            _hasUnsuccessful = true;
                            _unsuccessfulMessage = BuildUploadMessageContent(result.Data.Unsuccessful.ReturnedItems);
                        }
                    }                      
                }
                else
                {
                    _hasSuccessful = false;
                    _hasUnsuccessful = false;
                    _hasGenericError = true;
                    // The first error from the API is shown, or the fixed text when the result has
                    // no errors.
                    _genericErrorMessage = result?.Errors?.FirstOrDefault() ?? "There was a problem uploading the file(s).";
                }
            }

            _submitting = false;
            StateHasChanged();
            await OnStateChange.InvokeAsync();
        }
        catch (IOException ex)
        {
            _hasGenericError = true;
            _genericErrorMessage = ex.Message;
            _submitting = false;
        }
        finally
        {
            client?.Dispose();
        }
    }

    /// <summary>
    /// Builds a ul with one li per message. The sequence numbers 1 and 2 repeat on each pass of the
    /// loop, because they mark positions in the code, not items.
    /// </summary>
    private RenderFragment BuildUploadMessageContent(IEnumerable<string> messages)
    {
        return builder =>
        {
            builder.OpenElement(0, "ul");
            foreach (var message in messages)
            {
                builder.OpenElement(1, "li");
                builder.AddContent(2, message);
                builder.CloseElement();
            }
            builder.CloseElement();
        };

    }

    private void ClearDragClass()
    {
        _dragClass = DefaultDragClass;
    }

    private void SetDragClass()
    {
        // For example, this gives the default classes followed by " mud-border-primary".
        _dragClass = $"{DefaultDragClass} mud-border-primary";
    }
}
